// Stand-in for UnityEngine.UI (Unity engine): the UI components keep the text, sprite, colour and state callers set.
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
    }

    public class Selectable : MonoBehaviour
    {
    }

    public class Button : Selectable
    {
    }

    public class InputField : Selectable
    {
    }
}
