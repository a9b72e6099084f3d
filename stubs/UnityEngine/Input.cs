// Stand-in for UnityEngine's Input, touches and on-screen keyboard (Unity engine): no input device; nothing is pressed, no touch is down and nothing is typed.
namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; }
        public Vector2 position { get; }
        public TouchPhase phase { get; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    /// <summary>An open keyboard keeps its text; nobody types, so it stays open.</summary>
    public class TouchScreenKeyboard
    {
        public static Rect area { get { return new Rect(); } }

        public string text { get; set; }
        public bool active { get; set; } = true;
        public bool done { get { return false; } }
        public bool wasCanceled { get { return false; } }

        public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard { text = text }; }
    }
}
