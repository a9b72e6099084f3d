// Stand-in for UnityEngine.SceneManagement (Unity engine): loading a scene clears the old one, runs the host's builder for the new, then sends OnLevelWasLoaded.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "" };

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in Host.RootObjects().Where(g => !g.dontDestroyOnLoad))
                go.DestroyNow();
            active = new Scene { name = sceneName };
            if (!Host.BuildScene(sceneName))
            {
                Debug.Log("Scene '" + sceneName + "' has no builder here; it opens with a main camera only.");
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            }
            Host.SendToAll("OnLevelWasLoaded");
        }
    }
}
