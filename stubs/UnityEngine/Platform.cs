// Stand-in for UnityEngine's Screen, SleepTimeout, SystemInfo, QualitySettings, Caching and Profiler (Unity engine): a fixed 1280x720 screen and plain device facts.
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>A 1280x720 display; SetResolution sets the size the player reports.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static Resolution currentResolution { get { return new Resolution { width = 1280, height = 720 }; } }
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Host"; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsMemorySize { get { return 0; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>The per-process cache that WWW.LoadFromCacheOrDownload fills.</summary>
    public static class Caching
    {
        public static bool IsVersionCached(string url, int version) { return WWW.IsCached(url, version); }
    }

    public static class Profiler
    {
        public static bool enabled { get { return false; } }
        public static int GetRuntimeMemorySize(Object o) { return 0; }
    }
}
