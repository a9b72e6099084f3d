// Stand-in for GoKit's AbstractGoTween and its enums: the timeline (duration, iterations, time scale, state) and the begin/update/complete handlers.
using System;

public enum GoTweenState { Running, Paused, Complete, Destroyed }

/// <summary>
/// GoKit also has RestartFromBeginning, which is its default; here PingPong is the default, so
/// repeated tweens reverse.
/// </summary>
public enum GoLoopType { PingPong }

public enum GoLookAtType { None, NextNode, NextPathNode }

public abstract class AbstractGoTween
{
	public int id;
	public float timeScale = 1f;
	public bool autoRemoveOnComplete = true;
	public GoTweenState state { get; internal set; } = GoTweenState.Paused;
	public float duration { get; protected set; }
	public float totalDuration { get { return duration * iterations; } }

	internal int iterations = 1;
	internal GoLoopType loopType;
	internal float elapsed;
	bool begun;
	internal Action<AbstractGoTween> onBegin, onUpdate, onComplete;

	public void setOnBeginHandler(Action<AbstractGoTween> handler) { onBegin = handler; }
	public void setOnUpdateHandler(Action<AbstractGoTween> handler) { onUpdate = handler; }
	public void setOnCompleteHandler(Action<AbstractGoTween> handler) { onComplete = handler; }

	public void play() { Go.addTween(this); }
	public void destroy() { state = GoTweenState.Destroyed; }

	internal virtual bool isValid() { return true; }
	internal virtual bool targets(object target) { return false; }
	protected virtual void begin() { }
	protected abstract void setTime(float time);

	/// <summary>Moves to a time since the tween was started: begins it, applies its values, completes it at its end.</summary>
	internal void goTo(float time)
	{
		if (time < 0 || state == GoTweenState.Complete || state == GoTweenState.Destroyed) return;
		if (!isValid()) { state = GoTweenState.Destroyed; return; }
		if (!begun)
		{
			begun = true;
			onBegin?.Invoke(this);
			begin();
		}
		// Iterations of -1 complete at the first step here, while GoKit loops them forever.
		bool done = time >= totalDuration;
		int iteration = done ? iterations - 1 : duration > 0 ? (int)(time / duration) : 0;
		float local = done ? duration : time - iteration * duration;
		if (loopType == GoLoopType.PingPong && iteration % 2 == 1) local = duration - local;
		setTime(local);
		onUpdate?.Invoke(this);
		if (!done) return;
		state = GoTweenState.Complete;
		onComplete?.Invoke(this);
	}
}
