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
    /// fields (filled as Unity fills them), the prefabs Resources.Load gives (a path with its
    /// components), the prefabs fields name ("Type.Field" with its components, kept apart as prefab
    /// assets are), and the AppInfo asset. A component written "Scale/Text/TMPro.TextMeshPro" goes on
    /// that child; a prefab's sprites have an empty collection, as no art is loaded. A reference field
    /// left empty gets the scene's component of that type, the child named as the field, or a blank
    /// child object; "Type.Field": null leaves it empty; an array of references is empty, or holds as
    /// many blank objects as "Type.Field" gives.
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
                        Component c = go.AddComponent(TypeNamed(component.Name));
                        JsonUtility.FromJsonOverwrite(component.Value.GetRawText(), c);
                        scene.Add(c);
                    }
                }
                Dictionary<string, JsonElement> prefabs = settings.GetProperty("Prefabs").EnumerateObject().ToDictionary(p => p.Name, p => p.Value);
                foreach (Component c in scene.ToArray()) FillReferences(c, scene, prefabs, 0);
                if (settings.TryGetProperty("Resources", out JsonElement assets))
                {
                    foreach (JsonProperty asset in assets.EnumerateObject())
                    {
                        GameObject prefab = new GameObject(Path.GetFileName(asset.Name));
                        prefab.SetActive(false);
                        AddComponents(prefab, asset.Value, scene, prefabs, 1);
                        Host.RegisterPrefab(asset.Name, prefab);
                    }
                }
                foreach (GameObject go in roots) go.SetActive(true);
            }
        }

        static void FillReferences(Component component, List<Component> scene, Dictionary<string, JsonElement> prefabs, int depth)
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
                    bool listed = prefabs.TryGetValue(t.Name + "." + f.Name, out JsonElement entry);
                    if (listed && entry.ValueKind == JsonValueKind.Null) continue;
                    if (f.FieldType.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        if (f.GetValue(component) != null) continue;
                        Array array = Array.CreateInstance(f.FieldType.GetElementType(), listed ? entry.GetInt32() : 0);
                        for (int i = 0; i < array.Length; i++) array.SetValue(Blank(component, f.Name, f.FieldType.GetElementType(), scene, prefabs, depth), i);
                        f.SetValue(component, array);
                    }
                    else if (listed)
                    {
                        GameObject prefab = new GameObject(f.Name);
                        prefab.SetActive(false);
                        AddComponents(prefab, entry, scene, prefabs, depth);
                        Host.RegisterPrefab(t.Name + "." + f.Name + "#" + prefab.GetHashCode(), prefab);
                        f.SetValue(component, prefab);
                    }
                    else if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))
                    {
                        f.SetValue(component, Blank(component, f.Name, f.FieldType, scene, prefabs, depth));
                    }
                }
            }
        }

        /// <summary>An object for an empty field of this type (GameObject or component); null for other types.</summary>
        static object Blank(Component owner, string name, Type type, List<Component> scene, Dictionary<string, JsonElement> prefabs, int depth)
        {
            Transform named = owner.transform.Find(name);
            if (type == typeof(GameObject)) return named != null ? named.gameObject : Child(owner, name);
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            Component existing = named != null ? named.GetComponent(type) : scene.FirstOrDefault(c => type.IsInstanceOfType(c));
            if (existing != null) return existing;
            GameObject child = Child(owner, name);
            existing = child.GetComponent(type) ?? child.AddComponent(type);
            FillReferences(existing, scene, prefabs, depth + 1);
            return existing;
        }

        /// <summary>Adds the components an entry names (one name or a list), then fills them.</summary>
        static void AddComponents(GameObject prefab, JsonElement entry, List<Component> scene, Dictionary<string, JsonElement> prefabs, int depth)
        {
            List<Component> added = new List<Component>();
            foreach (JsonElement component in entry.ValueKind == JsonValueKind.Array ? entry.EnumerateArray().ToArray() : new[] { entry })
            {
                string[] path = component.GetString().Split('/');
                Transform parent = prefab.transform;
                foreach (string part in path.Take(path.Length - 1))
                {
                    parent = parent.Find(part) ?? Under(parent, part).transform;
                }
                string name = path.Last();
                Type type = TypeNamed(name);
                added.Add(parent.GetComponent(type) ?? parent.gameObject.AddComponent(type));
            }
            foreach (Component c in added) FillReferences(c, scene, prefabs, depth);
            foreach (tk2dBaseSprite sprite in prefab.GetComponentsInChildren<tk2dBaseSprite>(true))
                if (sprite.Collection == null) sprite.SetSprite(new tk2dSpriteCollectionData(), -1);
        }

        /// <summary>A type of the game's, else of the stand-ins' (a bare name means UnityEngine's).</summary>
        static Type TypeNamed(string name)
        {
            return game.GetType(name) ?? typeof(GameObject).Assembly.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name, true);
        }

        /// <summary>A blank object in a blank panel of its own, so that its parent is not the owner's object.</summary>
        static GameObject Child(Component owner, string name)
        {
            return Under(Under(owner.transform, name + "Panel").transform, name);
        }

        /// <summary>A new object under the parent, woken only when its hierarchy becomes active.</summary>
        static GameObject Under(Transform parent, string name)
        {
            GameObject child = new GameObject(name);
            child.SetActive(false);
            child.transform.SetParent(parent, false);
            child.SetActive(true);
            return child;
        }
    }
}
