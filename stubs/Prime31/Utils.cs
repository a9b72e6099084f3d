// Stand-in for Prime31's logging helpers (P31Debug, Prime31.Utils): they write to the Unity log.
using UnityEngine;

public static class P31Debug
{
    public static void Log(string message) { Debug.Log(message); }
}

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj) { Debug.Log(obj); }
    }
}
