// The start: does the Unity player's part, loading the BootLoader scene and running the frame loop.
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Boot
{
    public static class Program
    {
        /// <summary>Usage: Boot [seconds to run, default 600].</summary>
        public static int Main(string[] args)
        {
            double seconds = args.Length > 0 ? double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 600;
            BootLoader.Register(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
            Messenger.AddListener(EngineEvents.MANAGERS_BECAME_READY, () => UnityEngine.Debug.Log(EngineEvents.MANAGERS_BECAME_READY));
            SceneManager.LoadScene("BootLoader");
            Stopwatch clock = Stopwatch.StartNew();
            Host.RunUntil(() => Host.QuitRequested || clock.Elapsed.TotalSeconds > seconds, int.MaxValue);
            UnityEngine.Debug.Log(Host.QuitRequested ? "Application.Quit" : "Time limit reached");
            return 0;
        }
    }
}
