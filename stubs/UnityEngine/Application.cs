// Stand-in for UnityEngine.Application (Unity engine): an Android player with network, English, and Quit as a request to the host.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static string streamingAssetsPath { get { return System.IO.Path.Combine(Host.ResourcesFolder ?? ".", "StreamingAssets"); } }
        public static int targetFrameRate { get; set; }

        public static void Quit() { Host.QuitRequested = true; }

        /// <summary>
        /// OpenURL only logs the address in this stub, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        public static void ExternalEval(string script) { }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
