// Stand-in for GoKit's GoEaseType and the GoEase functions: each ease maps the time fraction (0 to 1) to the value fraction.
using System;

/// <summary>
/// Only these eases exist here; GoKit's enum also has Cubic, Quart, Expo and Elastic eases, so
/// these ordinals differ from GoKit's.
/// </summary>
public enum GoEaseType
{
	Linear,
	SineIn, SineOut, SineInOut,
	QuadIn, QuadOut, QuadInOut,
	QuintIn, QuintOut,
	CircOut,
	BackIn, BackOut,
	BounceOut, BounceInOut
}

namespace GoEase
{
	public static class Ease
	{
		const float Back = 1.70158f;

		public static float apply(GoEaseType type, float t)
		{
			switch (type)
			{
				case GoEaseType.SineIn: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case GoEaseType.SineOut: return (float)Math.Sin(t * Math.PI / 2);
				case GoEaseType.SineInOut: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
				case GoEaseType.QuadIn: return t * t;
				case GoEaseType.QuadOut: return 1f - (1f - t) * (1f - t);
				case GoEaseType.QuadInOut: return inOut(GoEaseType.QuadIn, t);
				case GoEaseType.QuintIn: return t * t * t * t * t;
				case GoEaseType.QuintOut: return 1f - apply(GoEaseType.QuintIn, 1f - t);
				case GoEaseType.CircOut: return (float)Math.Sqrt(1f - (1f - t) * (1f - t));
				case GoEaseType.BackIn: return t * t * ((Back + 1f) * t - Back);
				case GoEaseType.BackOut: return 1f - apply(GoEaseType.BackIn, 1f - t);
				case GoEaseType.BounceOut: return bounceOut(t);
				case GoEaseType.BounceInOut: return t < 0.5f ? (1f - bounceOut(1f - 2f * t)) / 2f : (1f + bounceOut(2f * t - 1f)) / 2f;
				default: return t;
			}
		}

		static float inOut(GoEaseType easeIn, float t)
		{
			return t < 0.5f ? apply(easeIn, 2f * t) / 2f : 1f - apply(easeIn, 2f - 2f * t) / 2f;
		}

		static float bounceOut(float t)
		{
			const float n = 7.5625f, d = 2.75f;
			if (t < 1f / d) return n * t * t;
			if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
			if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
			return n * (t -= 2.625f / d) * t + 0.984375f;
		}
	}
}
