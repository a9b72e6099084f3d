// Stand-in for Spine's AnimationState, TrackEntry and Event: tracks play named animations; no skeleton data is loaded here, so each is empty and ends on the next update.
using System.Collections.Generic;

namespace Spine
{
	public delegate void AnimationStateEventDelegate(AnimationState state, int trackIndex, Event e);

	public class AnimationState
	{
		readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

		public event AnimationStateEventDelegate Event;

		public bool HasAnimation(string animationName) { return false; }

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			return tracks[trackIndex] = new TrackEntry(loop);
		}

		public TrackEntry GetCurrent(int trackIndex)
		{
			tracks.TryGetValue(trackIndex, out TrackEntry entry);
			return entry;
		}

		public void ClearTrack(int trackIndex) { tracks.Remove(trackIndex); }

		internal void Update()
		{
			foreach (TrackEntry entry in tracks.Values)
				if (!entry.loop) entry.complete = true;
		}
	}

	public class TrackEntry
	{
		internal readonly bool loop;
		internal bool complete;

		internal TrackEntry(bool loop) { this.loop = loop; }
	}

	public class Event
	{
		public EventData Data { get; }
	}

	public class EventData
	{
		public string Name { get; }
	}
}
