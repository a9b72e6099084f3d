// Stand-in for UnityEngine's Animator and its clip/state types (Unity engine): nothing animates; a state played has no clip, so it is current only in the frame it was played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get { return 0f; } }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;

        internal AnimatorStateInfo(string state) { this.state = state; }

        /// <summary>Matches the state's name alone or with its layer ("Base.Name").</summary>
        public bool IsName(string name) { return state != null && (name == state || name.EndsWith("." + state)); }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get { return null; } }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        string state;
        int stateFrame = -1;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name) { return name.GetHashCode(); }

        /// <summary>No controller holds states here.</summary>
        public bool HasState(int layerIndex, int stateID) { return false; }

        public void Play(string stateName)
        {
            state = stateName;
            stateFrame = Time.frameCount;
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetTrigger(string name) { parameters[name] = true; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateFrame == Time.frameCount ? state : null);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
    }
}
