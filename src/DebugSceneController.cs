/*
 * Stress-tests rendering by filling the scene with large numbers of moving objects. Each Test
 * method first calls Cleanup to empty both parents. It then spawns 1000 objects: UI Images under
 * MainCanvas, SpriteRenderers under Main3D, or copies of a loaded card prefab under Main3D. Every
 * frame, Update pushes each child of both parents in a fixed direction at a speed taken from its
 * index. Escape, or a call to GoBack, navigates to the Home screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 2D Game Scene
/// 
/// Controller of DebugScene.
/// </summary>
public class DebugSceneController : MonoBehaviour
{
    public GameObject Main3D;
    public GameObject MainCanvas;
    public GameObject TestObject3D;
    public GameObject TestObjectUI;

    /// <summary>
    /// The four directions are up, down, right and left. Child i moves along directions[i % 4].
    /// </summary>
    private Vector3[] directions = { new Vector3(0,1,0), new Vector3(0,-1,0), new Vector3(1,0,0), new Vector3(-1,0,0) };

    private void Update()
    {
        int i = 0;
        foreach (Transform t in Main3D.transform)
        {
            // Speed is (i % 17) / 30 units per second. For example, child 5 moves down at 5/30 ≈
            // 0.167 units per second, while children 0, 17, 34 and so on stay still.
            t.localPosition = t.localPosition + directions[i % directions.Length] * Time.deltaTime * (i % 17 / 30f);
            i++;
        }

        i = 0;
        foreach (Transform t in MainCanvas.transform)
        {
            // This uses the same pattern scaled by 100 for canvas units, so child 5 moves down
            // about 16.7 units per second.
            t.localPosition = t.localPosition + directions[i % directions.Length] * Time.deltaTime * (i % 17 / 30f) * 100f;
            i++;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GoBack();
        }
    }
    
    public void GoBack()
    {
        Managers.Screen.NavigateTo(TScreen.Home);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so calling it while iterating the transforms
    /// skips no child.
    /// </summary>
    public void Cleanup()
    {
        foreach (Transform t in Main3D.transform)
        {
            Destroy(t.gameObject);
        }
        foreach (Transform t in MainCanvas.transform)
        {
            Destroy(t.gameObject);
        }
    }

    public void TestCanvas()
    {
        Cleanup();

        GameObject go;

        // Only the first sprite loaded from that path is used. First throws an exception if
        // nothing loads.
        Sprite sprite = Resources.LoadAll<Sprite>("Sprites/StarCards1").First();
        Material mat = Resources.Load<Material>("Materials/UI-Default");
        Color color = new Color(1, 1, 1, 0.5f);

        for (int j = 0; j < 1000; j++)
        {
            go = new GameObject();
            go.AddComponent<CanvasRenderer>();
            go.AddComponent<Image>().sprite = sprite;
            go.transform.SetParent(MainCanvas.transform, false);
            // Images spread over ±800 by ±450 local units with a uniform scale from 0.2 to 2.
            go.transform.localPosition = new Vector3(Random.Range(-800f,800f), Random.Range(-450f,450f), 0);
            go.transform.localScale = Random.Range(0.2f, 2f) * Vector3.one;
            // Every image gets a 220 by 332 size before its random scale multiplies it.
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(220, 332);
        }
    }

    public void TestSprite()
    {
        Cleanup();

        GameObject go;

        Color color = new Color(1, 1, 1, 0.5f);
        Sprite sprite = Resources.LoadAll<Sprite>("Sprites/StarCards1").First();
        
        for (int j = 0; j < 1000; j++)
        {
            go = new GameObject();
            go.AddComponent<SpriteRenderer>().sprite = sprite;
            go.transform.SetParent(Main3D.transform, false);
            // Sprites spread over ±5, ±3 and ±1 local units on x, y and z.
            go.transform.localPosition = new Vector3(Random.Range(-5f,5f), Random.Range(-3f,3f), Random.Range(-1f,1f));
            go.transform.localScale = Random.Range(0.2f, 2f) * Vector3.one;
        }
    }

    public void Test3D()
    {
        Cleanup();

        GameObject card = Resources.Load<GameObject>("Meshes/card-demo");

        for (int i = 0; i < 1000; i++)
        {
            GameObject go = Instantiate(card);

            go.transform.SetParent(Main3D.transform, false);
            go.transform.localPosition = new Vector3(Random.Range(-5f, 5f), Random.Range(-3f, 3f), Random.Range(-1f, 1f));
            // The *= keeps the prefab's own scale and multiplies it by 0.1 to 1, whereas the
            // sprite tests overwrite the scale.
            go.transform.localScale *= Random.Range(0.1f, 1f);
        }
    }
}
