// Stand-in for UnityEngine's Input, touches and on-screen keyboard (Unity engine): no input device; nothing is pressed and no touch is down.
namespace UnityEngine
{
    public enum KeyCode { None = 0 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
    }

    public static class Input
    {
    }

    public class TouchScreenKeyboard
    {
    }
}
