/*
 * Caches objects loaded from Resources by path, so repeated loads and instantiations reuse one
 * loaded object until Flush clears the table.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LanviMex.Utils {
    public static class ResourceCache {

        static private Dictionary<string, Object> _objects;

        public static T Load<T>(string path) where T : Object {

            if (_objects == null)
                _objects = new Dictionary<string, Object>();

            Object obj = null;
            if(!_objects.TryGetValue(path, out obj)) {
                obj = Resources.Load<T>(path);
                // Only objects that were found are cached, so a missing path is loaded again on
                // every call.
                if (obj != null)
                    _objects[path] = obj;
            }

            // The cache key ignores T, so an object cached under another type comes back as null
            // when it is not a T.
            return obj as T;
        }

        public static T Instantiate<T>(string path) where T : Object {
            T obj = Load<T>(path);
            if (obj == null)
                return default(T);

            return Object.Instantiate(obj) as T;
        }

        /// <summary>
        /// Clears the cached objects.
        /// </summary>
        public static void Flush() {
            if (_objects != null)
                _objects.Clear();
        }
    }
}
