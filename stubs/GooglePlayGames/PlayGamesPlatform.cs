// Stand-in for Google Play Games' PlayGamesPlatform: activation does nothing and sign-in is refused.
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool DebugLogEnabled { get; set; }
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static void Activate() { }

        public bool IsAuthenticated() { return false; }
        public void Authenticate(Action<bool> callback) { callback(false); }
        public void SignOut() { }
        public string GetUserDisplayName() { return string.Empty; }
    }
}
