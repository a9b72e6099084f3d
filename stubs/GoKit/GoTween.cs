// Stand-in for GoKit's GoTween and GoTweenConfig: a tween of a target's properties to their end values, eased.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTween : AbstractGoTween
{
	public object target { get; }
	readonly List<AbstractTweenProperty> properties;
	readonly GoEaseType easeType;

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		this.duration = duration;
		properties = config.properties;
		easeType = config.easeType;
		iterations = config.iterations;
		loopType = config.loopType;
		onBegin = config.beginHandler;
		this.onComplete = onComplete ?? config.completeHandler;
	}

	internal override bool isValid() { return !(target is UnityEngine.Object o) || o != null; }
	internal override bool targets(object target) { return this.target == target; }

	protected override void begin()
	{
		foreach (AbstractTweenProperty p in properties) p.prepare(target);
	}

	protected override void setTime(float time)
	{
		float t = duration > 0 ? GoEase.Ease.apply(easeType, time / duration) : 1f;
		foreach (AbstractTweenProperty p in properties) p.apply(target, t);
	}
}

/// <summary>
/// GoKit's config also has setDelay and setUpdateType; this stub has neither, so each tween starts
/// without delay and runs in Update.
/// </summary>
public class GoTweenConfig
{
	internal readonly List<AbstractTweenProperty> properties = new List<AbstractTweenProperty>();
	internal GoEaseType easeType = GoEaseType.Linear;
	internal int iterations = 1;
	internal GoLoopType loopType;
	internal Action<AbstractGoTween> beginHandler, completeHandler;

	GoTweenConfig prop(string name, object value, bool isRelative) { return addTweenProperty(new ValueTweenProperty(name, value, isRelative)); }

	public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return prop("position", endValue, isRelative); }
	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return prop("localPosition", endValue, isRelative); }
	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return prop("localScale", endValue, isRelative); }
	public GoTweenConfig scale(float endValue, bool isRelative = false) { return scale(Vector3.one * endValue, isRelative); }
	public GoTweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false) { return prop("localEulerAngles", endValue, isRelative); }
	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false) { return localEulerAngles(endValue, isRelative); }
	public GoTweenConfig eulerAngles(Vector3 endValue, bool isRelative = false) { return prop("eulerAngles", endValue, isRelative); }
	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return prop(propertyName, endValue, isRelative); }
	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return prop(propertyName, endValue, isRelative); }
	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return prop(propertyName, endValue, isRelative); }
	public GoTweenConfig positionPath(GoSpline path, bool isRelative = false) { return addTweenProperty(new PositionPathTweenProperty(path, isRelative)); }

	public GoTweenConfig addTweenProperty(AbstractTweenProperty property)
	{
		properties.Add(property);
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType) { this.easeType = easeType; return this; }
	public GoTweenConfig setIterations(int iterations, GoLoopType loopType) { this.iterations = iterations; this.loopType = loopType; return this; }
	public GoTweenConfig onBegin(Action<AbstractGoTween> handler) { beginHandler = handler; return this; }
	public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { completeHandler = handler; return this; }
}
