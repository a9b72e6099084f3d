// Stand-in for UnityEngine's rendering types (Unity engine): nothing is drawn; the state callers set is kept and read back.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC2_RGB = 45, ETC2_RGBA8 = 47 }

    public class Camera : Behaviour
    {
    }

    public class Renderer : Component
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class Material : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class TextMesh : Component
    {
    }

    public class ParticleSystem : Component
    {
    }

    public class CanvasGroup : Behaviour
    {
    }

    public class CanvasRenderer : Component
    {
    }

    public static class SortingLayer
    {
    }
}
