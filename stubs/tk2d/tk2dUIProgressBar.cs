// Stand-in for 2D Toolkit's tk2dUIProgressBar: keeps the value (clamped to its range) and percent, writes the progress text, and runs ValueTo/PercentTo on the frame loop to their end value.
using System.Collections;
using TMPro;
using UnityEngine;

public class tk2dUIProgressBar : MonoBehaviour
{
	public float MinValue;
	public float MaxValue = 1f;
	public TextMeshPro progressText;
	public string progressTextFormat = "{0}/{1}";
	[SerializeField] float value;

	public float Value
	{
		get { return value; }
		set
		{
			this.value = MaxValue > MinValue ? Mathf.Clamp(value, MinValue, MaxValue) : value;
			if (progressText != null) progressText.text = string.Format(progressTextFormat, this.value, MaxValue);
		}
	}

	public float Percent
	{
		get { return MaxValue > MinValue ? (value - MinValue) / (MaxValue - MinValue) : 1f; }
		set { Value = MinValue + Mathf.Clamp01(value) * (MaxValue - MinValue); }
	}

	public IEnumerator ValueTo(float target, float duration = 1f, float delay = 0f)
	{
		if (delay > 0f) yield return new WaitForSeconds(delay);
		float start = Value;
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			Value = Mathf.Lerp(start, target, t / duration);
			yield return null;
		}
		Value = target;
	}

	public IEnumerator PercentTo(float target, float duration = 1f, float delay = 0f)
	{
		return ValueTo(MinValue + Mathf.Clamp01(target) * (MaxValue - MinValue), duration, delay);
	}
}
