// Stand-in for 2D Toolkit's tk2dUIScrollableArea: keeps content and visible lengths; setting Value moves the content along the axis and raises OnScroll.
using System;
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes { XAxis, YAxis }

	public Axes scrollAxes = Axes.YAxis;
	public GameObject contentContainer;
	public float ContentLength { get; set; }
	public float VisibleAreaLength { get; set; }
	[SerializeField] float value;

	public event Action<tk2dUIScrollableArea> OnScroll;

	public float Value
	{
		get { return value; }
		set
		{
			this.value = Mathf.Clamp01(value);
			if (contentContainer != null)
			{
				float offset = this.value * Mathf.Max(0f, ContentLength - VisibleAreaLength);
				Vector3 p = contentContainer.transform.localPosition;
				contentContainer.transform.localPosition = scrollAxes == Axes.XAxis ? new Vector3(-offset, p.y, p.z) : new Vector3(p.x, offset, p.z);
			}
			if (OnScroll != null) OnScroll(this);
		}
	}

	public float MeasureContentLength()
	{
		if (contentContainer == null) return 0f;
		Transform content = contentContainer.transform;
		float min = float.MaxValue, max = float.MinValue;
		foreach (Transform t in contentContainer.GetComponentsInChildren<Transform>())
		{
			if (t == content) continue;
			tk2dUILayout layout = t.GetComponent<tk2dUILayout>();
			Vector3[] points = layout != null ? new[] { layout.bMin, layout.bMax } : new[] { Vector3.zero };
			foreach (Vector3 point in points)
			{
				Vector3 local = content.InverseTransformPoint(t.TransformPoint(point));
				float along = scrollAxes == Axes.XAxis ? local.x : local.y;
				min = Mathf.Min(min, along);
				max = Mathf.Max(max, along);
			}
		}
		return max >= min ? max - min : 0f;
	}
}
