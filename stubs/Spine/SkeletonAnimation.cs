// Stand-in for Spine-Unity's SkeletonAnimation, its SkeletonRenderer base (namespace Spine.Unity, which callers import) and WaitForSpineAnimationComplete: the state advances each frame.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
	}
}

public class SkeletonAnimation : Spine.Unity.SkeletonRenderer
{
	public string AnimationName;
	public readonly Spine.AnimationState state = new Spine.AnimationState();

	void Update() { state.Update(); }
}

namespace Spine
{
	public class WaitForSpineAnimationComplete : CustomYieldInstruction
	{
		readonly TrackEntry entry;

		public WaitForSpineAnimationComplete(TrackEntry trackEntry) { entry = trackEntry; }

		public override bool keepWaiting { get { return entry != null && !entry.complete; } }
	}
}
