// Stand-in for UnityEngine.Social (Unity engine): no social platform here, so the local user's sign-in is refused and reports fail.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public sealed class LocalUser
        {
            public bool authenticated { get { return false; } }
            public string id { get { return "0"; } }
            public void Authenticate(Action<bool> callback) { callback(false); }
        }

        public static LocalUser localUser { get; } = new LocalUser();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }
        public static void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
        public static void ShowAchievementsUI() { }
        public static void ShowLeaderboardUI() { }
    }
}
