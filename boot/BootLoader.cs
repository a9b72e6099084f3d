// The start: builds the BootLoader scene from the settings file with the game's real classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace Boot
{
    /// <summary>
    /// The settings file describes the scene: each object with its components and their serialized
    /// fields (filled as Unity fills them), the prefabs its fields name, the prefabs Resources.Load
    /// gives (a path with its components; their sprites have an empty collection, as no art is loaded),
    /// and the AppInfo asset. A reference field left empty gets
    /// the scene's component of that type, or a blank child object.
    /// </summary>
    public static class BootLoader
    {
        static readonly Assembly game = typeof(Managers).Assembly;

        public static void Register(string settingsJson)
        {
            Host.RegisterScene("BootLoader", () => Build(settingsJson));
        }

        static void Build(string settingsJson)
        {
            using (JsonDocument doc = JsonDocument.Parse(settingsJson))
            {
                JsonElement settings = doc.RootElement;
                if (settings.TryGetProperty("PlayerPrefsFolder", out JsonElement prefs))
                    Host.PlayerPrefsFolder = Path.GetFullPath(prefs.GetString());
                if (settings.TryGetProperty("ResourcesFolder", out JsonElement resources))
                    Host.ResourcesFolder = Path.GetFullPath(resources.GetString());
                AppInfo appInfo = ScriptableObject.CreateInstance<AppInfo>();
                JsonUtility.FromJsonOverwrite(settings.GetProperty("AppInfo").GetRawText(), appInfo);
                foreach (FieldInfo f in typeof(AppInfo).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.FieldType == typeof(string) && f.GetValue(appInfo) == null) f.SetValue(appInfo, "");

                List<Component> scene = new List<Component>();
                List<GameObject> roots = new List<GameObject>();
                foreach (JsonProperty obj in settings.GetProperty("Objects").EnumerateObject())
                {
                    GameObject go = new GameObject(obj.Name);
                    go.SetActive(false);
                    roots.Add(go);
                    if (obj.Value.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
                    foreach (JsonProperty component in obj.Value.GetProperty("components").EnumerateObject())
                    {
                        Component c = go.AddComponent(game.GetType(component.Name, true));
                        JsonUtility.FromJsonOverwrite(component.Value.GetRawText(), c);
                        scene.Add(c);
                    }
                }
                Dictionary<string, string> prefabs = settings.GetProperty("Prefabs").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString());
                foreach (Component c in scene.ToArray()) FillReferences(c, scene, prefabs, 0);
                if (settings.TryGetProperty("Resources", out JsonElement assets))
                {
                    foreach (JsonProperty asset in assets.EnumerateObject())
                    {
                        GameObject prefab = new GameObject(Path.GetFileName(asset.Name));
                        prefab.SetActive(false);
                        foreach (JsonElement component in asset.Value.EnumerateArray())
                        {
                            string name = component.GetString();
                            Type type = game.GetType(name) ?? typeof(GameObject).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name, true);
                            FillReferences(prefab.GetComponent(type) ?? prefab.AddComponent(type), scene, prefabs, 1);
                        }
                        foreach (tk2dBaseSprite sprite in prefab.GetComponentsInChildren<tk2dBaseSprite>(true))
                            if (sprite.Collection == null) sprite.SetSprite(new tk2dSpriteCollectionData(), -1);
                        Host.RegisterPrefab(asset.Name, prefab);
                    }
                }
                foreach (GameObject go in roots) go.SetActive(true);
            }
        }

        static void FillReferences(Component component, List<Component> scene, Dictionary<string, string> prefabs, int depth)
        {
            if (depth > 2) return;
            for (Type t = component.GetType(); t != null && t.Namespace != "UnityEngine"; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || f.GetValue(component) as UnityEngine.Object != null) continue;
                    if (f.FieldType == typeof(string))
                    {
                        if (f.GetValue(component) == null) f.SetValue(component, "");
                        continue;
                    }
                    if (prefabs.TryGetValue(t.Name + "." + f.Name, out string prefabType))
                    {
                        GameObject prefab = new GameObject(prefabType);
                        prefab.SetActive(false);
                        prefab.transform.SetParent(component.transform, false);
                        FillReferences(prefab.AddComponent(game.GetType(prefabType, true)), scene, prefabs, depth + 1);
                        f.SetValue(component, prefab);
                    }
                    else if (f.FieldType == typeof(GameObject))
                    {
                        f.SetValue(component, Child(component, f.Name));
                    }
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                    {
                        Component existing = scene.FirstOrDefault(c => f.FieldType.IsInstanceOfType(c));
                        if (existing == null)
                        {
                            GameObject child = Child(component, f.Name);
                            existing = child.GetComponent(f.FieldType) ?? child.AddComponent(f.FieldType);
                            FillReferences(existing, scene, prefabs, depth + 1);
                        }
                        f.SetValue(component, existing);
                    }
                }
            }
        }

        /// <summary>A blank object in a blank panel of its own, so that its parent is not the owner's object.</summary>
        static GameObject Child(Component owner, string name)
        {
            GameObject panel = new GameObject(name + "Panel");
            panel.SetActive(false);
            panel.transform.SetParent(owner.transform, false);
            panel.SetActive(true);
            GameObject child = new GameObject(name);
            child.SetActive(false);
            child.transform.SetParent(panel.transform, false);
            child.SetActive(true);
            return child;
        }
    }
}
