// Stand-in for GoKit's GoTweenChain and GoTweenFlow: tweens run one after another, or each from its own start time.
using System.Collections.Generic;

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
	readonly List<KeyValuePair<float, AbstractGoTween>> items = new List<KeyValuePair<float, AbstractGoTween>>();

	protected void add(float startTime, AbstractGoTween tween)
	{
		int index = items.FindLastIndex(i => i.Key <= startTime) + 1;
		items.Insert(index, new KeyValuePair<float, AbstractGoTween>(startTime, tween));
		duration = System.Math.Max(duration, startTime + tween.totalDuration);
	}

	internal override bool targets(object target) { return items.Exists(i => i.Value.targets(target)); }

	protected override void setTime(float time)
	{
		foreach (KeyValuePair<float, AbstractGoTween> item in items) item.Value.goTo(time >= duration ? float.MaxValue : time - item.Key);
	}
}

public class GoTweenChain : AbstractGoTweenCollection
{
	public GoTweenChain append(AbstractGoTween tween)
	{
		add(duration, tween);
		return this;
	}

	public GoTweenChain appendDelay(float seconds)
	{
		duration += seconds;
		return this;
	}
}

public class GoTweenFlow : AbstractGoTweenCollection
{
	public GoTweenFlow insert(float startTime, AbstractGoTween tween)
	{
		add(startTime, tween);
		return this;
	}
}
