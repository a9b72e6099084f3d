/*
 * Shows a prefixed number in a TextMeshPro label. The count setter redraws the rounded value, and
 * AnimateCount tweens count by property name so each tween step passes through that setter.
 */
using UnityEngine;

public class Counter : MonoBehaviour
{
	public TMPro.TextMeshPro CountText;
	public string Prefix = string.Empty;

	private float _count;
	public float count
	{
		get { return _count; }
		set { updateCount(value); }
	}

	void Awake()
	{
		CountText.text = Prefix + "0";
	}

	public float AnimateCount(float newCount, float minDuration = 0.1f, float maxDuration = 1f)
	{
		// The duration is one second per 50 units of change, clamped to the given range: 0→30
		// gives 0.6 s, 0→200 gives 1 s and 0→2 gives 0.1 s.
		float duration = Mathf.Max(minDuration, Mathf.Min(maxDuration, Mathf.Abs(newCount - count) / 50f));
		Go.killAllTweensWithTarget (this);
		Go.addTween(new GoTween ( this, duration, new GoTweenConfig().floatProp("count", newCount ).setEaseType(GoEaseType.QuadInOut)));
		return duration;
	}

	private void updateCount(float newCount)
	{
		_count = newCount;
		CountText.text = Prefix + Mathf.RoundToInt(_count);
	}
}
