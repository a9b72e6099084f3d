// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject (Unity engine): text assets are read from the folder Host.ResourcesFolder names, prefabs are those the host registered; other assets have no files here.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.Call(o, "Awake");
            Host.Call(o, "OnEnable");
            return o;
        }
    }

    public static class Resources
    {
        static string FindFile(string path)
        {
            if (Host.ResourcesFolder == null) return null;
            string full = Path.Combine(Host.ResourcesFolder, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full));
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            GameObject prefab = Host.Prefab(path);
            if (prefab != null && type.IsInstanceOfType(prefab)) return prefab;
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = FindFile(path);
            if (file == null) return null;
            // Each call reads the file again and makes a new TextAsset, whereas Unity returns the
            // same loaded asset for repeated loads of one path.
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Host.ResourcesFolder == null ? null : Path.Combine(Host.ResourcesFolder, path);
            if (dir == null || !Directory.Exists(dir) || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return new T[0];
            return Directory.GetFiles(dir).Select(f => (T)(Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) }).ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        /// <summary>
        /// Skips inactive objects and assets, since it only forwards to FindObjectsOfType, while
        /// Unity's FindObjectsOfTypeAll includes both.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.FindObjectsOfType<T>(); }
    }
}
