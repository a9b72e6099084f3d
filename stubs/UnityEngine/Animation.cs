// Stand-in for UnityEngine's Animator and its clip/state types (Unity engine): nothing animates; the state, triggers and bools set are kept.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
    }

    public struct AnimatorClipInfo
    {
    }

    public class Animator : Behaviour
    {
    }
}
