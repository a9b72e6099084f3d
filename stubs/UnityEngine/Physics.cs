// Stand-in for UnityEngine's physics types (Unity engine): no physics runs; raycasts hit nothing.
namespace UnityEngine
{
    public struct Bounds
    {
    }

    public struct Ray
    {
    }

    public struct RaycastHit
    {
    }

    public struct LayerMask
    {
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
    }

    public static class Physics
    {
    }
}
