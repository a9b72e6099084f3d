// Stand-in for UnityEngine's rendering types (Unity engine): nothing is drawn; the state callers set is kept and read back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGBA32 = 4, ARGB32 = 5, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC2_RGB = 45, ETC2_RGBA8 = 47 }

    /// <summary>An orthographic camera 5 units high at half height, filling the screen.</summary>
    public class Camera : Behaviour
    {
        const float HalfHeight = 5f;

        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); } }

        public int cullingMask { get; set; } = -1;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 offset = new Vector3((position.x / pixelWidth - 0.5f) * 2 * HalfHeight * aspect, (position.y / pixelHeight - 0.5f) * 2 * HalfHeight, position.z);
            return transform.position + transform.rotation * offset;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), transform.rotation * Vector3.forward);
        }
    }

    public class Renderer : Component
    {
        bool ownMaterial;

        public Material sharedMaterial { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        /// <summary>This renderer's own copy of its material, made on first use or when one is assigned.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null) { sharedMaterial = Instantiate(sharedMaterial); ownMaterial = true; }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value == null ? null : Instantiate(value);
                ownMaterial = value != null;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureOffset { get; set; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader, made on first request, while Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader)) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>A blank texture: only its size and format.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public TextureFormat format { get { return TextureFormat.RGBA32; } }

        internal void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class TextMesh : Component
    {
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        public struct ShapeModule
        {
            internal ParticleSystem system;
            public Vector3 box { get { return system.shapeBox; } set { system.shapeBox = value; } }
        }

        Vector3 shapeBox = Vector3.one;

        public float playbackSpeed { get; set; } = 1f;
        public float startSize { get; set; } = 1f;
        public int maxParticles { get; set; } = 1000;
        public ShapeModule shape { get { return new ShapeModule { system = this }; } }

        /// <summary>
        /// Play and Stop do nothing, so no particle is emitted or simulated, unlike Unity.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }

    public class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
    }

    /// <summary>Sorting layers by name; a name not yet known is added, as if the project defined it.</summary>
    public static class SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }

        public static string IDToName(int id) { return id >= 0 && id < names.Count ? names[id] : ""; }
    }
}
