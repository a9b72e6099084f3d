/*
 * Shows a frame rate on a TextMeshPro label in dev mode; outside dev mode the GameObject turns
 * itself off. Each frame, Update adds the frame time and a frame count. Once more than
 * MinUpdateTime seconds have gathered, it writes frames per elapsed second and restarts both
 * totals. When the debug_textureinfo player preference exists, the same refresh also appends the
 * bundle count, texture totals, device memory and a list of the largest uncompressed textures,
 * rebuilt from scratch each time.
 */
using System;
using UnityEngine;
using TMPro;

public class FPSCounter : MonoBehaviour
{
    public float MinUpdateTime = 0.5f; //How often we should update the counter

    public TextMeshPro Text;

    private float lastUpdateDelta;
    private int framesSinceLastUpdate;

    // Use this for initialization
    void Start()
    {
        if (!AppInfo.DevMode)
        {
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (gameObject.activeSelf)
        {
            lastUpdateDelta += Time.deltaTime;
            framesSinceLastUpdate++;

            if (lastUpdateDelta > MinUpdateTime) //Time to update the counter
            {
                // Floors the average rate, so 30 frames over 0.52 s gives 57.69, shown as 57. The
                // label is replaced here, so any texture info below is appended to a fresh value.
                Text.text = Mathf.FloorToInt(framesSinceLastUpdate / lastUpdateDelta).ToString();
                lastUpdateDelta = 0;
                framesSinceLastUpdate = 0;

                if (PlayerPrefs.HasKey("debug_textureinfo"))
                {
                    Texture2D[] array = Resources.FindObjectsOfTypeAll<Texture2D>();
                    int totalSize = 0;
                    int textureCount = 0;
                    int cachedContent = 0;
                    HideFlags noBrowseHide = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
                    HideFlags noBrowseHide2 = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontUnloadUnusedAsset;
                    string textureList = "\n" + "<size=-0.5>";
                    // Orders textures by pixel area, largest first; only the sign of the
                    // difference is used, so equal areas compare as equal.
                    Array.Sort(array, (Texture2D x, Texture2D y) =>
                    {
                        return((int) Mathf.Sign((y.width * y.height) - (x.width * x.height)));
                    });

                    foreach (Texture2D tex in array)
                    {
                        // Skips textures whose hide flags exactly equal any of these three sets,
                        // and any texture under 128 pixels on either side; only the rest are
                        // counted and summed.
                        if (tex.hideFlags == HideFlags.HideAndDontSave || tex.hideFlags == noBrowseHide || tex.hideFlags == noBrowseHide2)
                            continue;
                        else if (tex.width < 128 || tex.height < 128)
                            continue;

                        textureCount++;
                        int averageSize;
                        if (Profiler.enabled)
                        {
                            averageSize = Profiler.GetRuntimeMemorySize(tex);   // in bytes
                        }
                        else
                        {
                            // Without the profiler, the size is width times height times a
                            // per-format factor, with a default of 4, so a 1024x1024 RGBA32
                            // texture counts as 4194304 bytes, or 4 MB. The asterisk after the
                            // total marks such estimates.
                            float bpp;
                            switch (tex.format)
                            {
                                case TextureFormat.Alpha8: bpp = 1f; break;
                                case TextureFormat.ETC2_RGBA8: bpp = 2.5f; break;
                                case TextureFormat.ETC2_RGB: bpp = 2f; break;
                                case TextureFormat.PVRTC_RGBA4: bpp = 2.5f; break;
                                case TextureFormat.PVRTC_RGB4: bpp = 2f; break;
                                default: bpp = 4f; break;
                            }
                            averageSize = Mathf.RoundToInt(tex.height * tex.width * bpp);
                        }
                        if (tex.format == TextureFormat.ARGB32 || tex.format == TextureFormat.RGBA32)
                        {
                            // Only ARGB32 and RGBA32 textures are listed, and sizes use integer
                            // division, so anything under 1 MB shows as 0.
                            textureList += tex.name + " " + tex.format.ToString().ToLower() + " " + (averageSize / 1024 / 1024).ToString() + "\n";
                        }
                        totalSize += averageSize;
                    }

                    textureList += "</size>";

                    // Reports zero bundles until the managers are ready, so Managers.Assets is not
                    // read before then.
                    Text.text += "\n\n Asset Bundles: " + (DorvaDex.AbstractManagers.IsReady ? Managers.Assets.loadedBundlesCount : 0);
                    Text.text += "\n Textures: " + textureCount + " / " + (totalSize / 1024 / 1024) + "MB" + (Profiler.enabled ? string.Empty : "*");
                    Text.text += "\n Memory: " + UnityEngine.SystemInfo.graphicsMemorySize + "MB / " + UnityEngine.SystemInfo.systemMemorySize + "MB";
                    Text.text += textureList;
                }
            }
        }
    }
}
