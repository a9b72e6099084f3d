// Stand-in for UnityEngine's Screen, SleepTimeout, SystemInfo, QualitySettings, Caching and Profiler (Unity engine): a fixed 1280x720 screen and plain device facts.
namespace UnityEngine
{
    public struct Resolution
    {
    }

    public static class Screen
    {
    }

    public static class SleepTimeout
    {
    }

    public static class SystemInfo
    {
    }

    public static class QualitySettings
    {
    }

    public static class Caching
    {
    }

    public static class Profiler
    {
    }
}
