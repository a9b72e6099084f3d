// Stand-in for GoKit's tween properties and GoSpline: a named property of the target (float, Vector2, Vector3, Color) or a position along a path.
using System.Reflection;
using UnityEngine;

public abstract class AbstractTweenProperty
{
	internal abstract void prepare(object target);
	internal abstract void apply(object target, float t);
}

class ValueTweenProperty : AbstractTweenProperty
{
	readonly string name;
	readonly object value;
	readonly bool isRelative;
	object start, end;

	internal ValueTweenProperty(string name, object value, bool isRelative)
	{
		this.name = name;
		this.value = value;
		this.isRelative = isRelative;
	}

	internal override void prepare(object target)
	{
		start = get(target);
		end = isRelative ? lerp(start, value, 1f, true) : value;
	}

	internal override void apply(object target, float t)
	{
		PropertyInfo p = target.GetType().GetProperty(name);
		object v = lerp(start, end, t, false);
		if (p != null) p.SetValue(target, v);
		else target.GetType().GetField(name).SetValue(target, v);
	}

	object get(object target)
	{
		PropertyInfo p = target.GetType().GetProperty(name);
		return p != null ? p.GetValue(target) : target.GetType().GetField(name).GetValue(target);
	}

	/// <summary>a + (b - a) * t, or a + b * t when add is set.</summary>
	static object lerp(object a, object b, float t, bool add)
	{
		switch (a)
		{
			case float f: return f + ((float)b - (add ? 0 : f)) * t;
			case Vector2 v: return v + ((Vector2)b - (add ? Vector2.zero : v)) * t;
			case Vector3 v: return v + ((Vector3)b - (add ? Vector3.zero : v)) * t;
			default:
				Color c = (Color)a, d = (Color)b;
				float k = add ? 0 : 1;
				return new Color(c.r + (d.r - k * c.r) * t, c.g + (d.g - k * c.g) * t, c.b + (d.b - k * c.b) * t, c.a + (d.a - k * c.a) * t);
		}
	}
}

public class PositionPathTweenProperty : AbstractTweenProperty
{
	readonly GoSpline path;
	readonly bool isRelative, useLocalPosition;
	Vector3 offset;

	/// <summary>
	/// lookAtType and lookTarget are ignored in this stub, so the transform is never turned to face
	/// along the path or toward a target, unlike GoKit, which can rotate it as it moves.
	/// </summary>
	public PositionPathTweenProperty(GoSpline path, bool isRelative = false, bool useLocalPosition = false, GoLookAtType lookAtType = GoLookAtType.None, Transform lookTarget = null)
	{
		this.path = path;
		this.isRelative = isRelative;
		this.useLocalPosition = useLocalPosition;
	}

	internal override void prepare(object target)
	{
		Transform transform = (Transform)target;
		offset = isRelative ? (useLocalPosition ? transform.localPosition : transform.position) : Vector3.zero;
	}

	internal override void apply(object target, float t)
	{
		Transform transform = (Transform)target;
		Vector3 point = offset + path.getPointOnPath(t);
		if (useLocalPosition) transform.localPosition = point;
		else transform.position = point;
	}
}

public class GoSpline
{
	readonly Vector3[] nodes;
	readonly bool useStraightLines;

	public GoSpline(Vector3[] nodes, bool useStraightLines = false)
	{
		this.nodes = nodes;
		this.useStraightLines = useStraightLines;
	}

	/// <summary>The point at t (0 to 1) along the path: a Catmull-Rom curve through the nodes, or straight lines between them.</summary>
	public Vector3 getPointOnPath(float t)
	{
		int segments = nodes.Length - 1;
		if (segments < 1) return nodes[0];
		float s = Mathf.Clamp01(t) * segments;
		int i = Mathf.Min((int)s, segments - 1);
		float u = s - i;
		Vector3 p1 = nodes[i], p2 = nodes[i + 1];
		if (useStraightLines) return p1 + (p2 - p1) * u;
		Vector3 p0 = i > 0 ? nodes[i - 1] : p1, p3 = i + 2 < nodes.Length ? nodes[i + 2] : p2;
		return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
	}
}
