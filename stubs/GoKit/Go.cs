// Stand-in for GoKit's Go: keeps the playing tweens and runs them each frame from a hidden behaviour that survives scene loads.
using System.Collections.Generic;
using UnityEngine;

public static class Go
{
	static GoDriver driver;

	static List<AbstractGoTween> tweens
	{
		get
		{
			if (driver == null)
			{
				GameObject host = new GameObject("GoKit");
				host.hideFlags = HideFlags.HideAndDontSave;
				Object.DontDestroyOnLoad(host);
				driver = host.AddComponent<GoDriver>();
			}
			return driver.tweens;
		}
	}

	public static void addTween(AbstractGoTween tween)
	{
		if (!tweens.Contains(tween)) tweens.Add(tween);
		tween.state = GoTweenState.Running;
	}

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static List<AbstractGoTween> tweensWithId(int id) { return tweens.FindAll(t => t.id == id); }

	public static List<AbstractGoTween> tweensWithTarget(object target) { return tweens.FindAll(t => t.targets(target)); }

	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween t in tweensWithTarget(target)) t.destroy();
		tweens.RemoveAll(t => t.state == GoTweenState.Destroyed);
	}

	public static void killAllTweens()
	{
		foreach (AbstractGoTween t in tweens) t.destroy();
		tweens.Clear();
	}

	class GoDriver : MonoBehaviour
	{
		internal readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();

		void Update()
		{
			foreach (AbstractGoTween t in tweens.ToArray())
			{
				if (t.state != GoTweenState.Running) continue;
				// Only Update with scaled deltaTime drives tweens here; GoKit also offers
				// LateUpdate, FixedUpdate and time-scale-independent updates.
				t.elapsed += Time.deltaTime * t.timeScale;
				t.goTo(t.elapsed);
			}
			tweens.RemoveAll(t => t.state == GoTweenState.Destroyed || t.state == GoTweenState.Complete && t.autoRemoveOnComplete);
		}
	}
}
