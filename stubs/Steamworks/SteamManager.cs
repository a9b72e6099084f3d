// Stand-in for Steamworks.NET's SteamManager: Steam is not running here, so it is never initialised.
public static class SteamManager
{
    public static bool Initialized { get { return false; } }
}
