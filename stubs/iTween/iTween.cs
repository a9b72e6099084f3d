// Stand-in for iTween: ValueTo runs on the target as a component, from "from" to "to" over "time" after "delay", sending "onupdate" with each value and "oncomplete" at the end; StopByName ends the target's tweens of that "name".
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	Hashtable args;
	float elapsed;

	public static void ValueTo(GameObject target, Hashtable args)
	{
		target.AddComponent<iTween>().args = args;
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			if (Equals(tween.args["name"], name)) DestroyImmediate(tween);
	}

	static float Get(Hashtable args, string key) { return args.ContainsKey(key) ? System.Convert.ToSingle(args[key]) : 0f; }

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = elapsed - Get(args, "delay");
		if (t < 0) return;
		float time = Get(args, "time"), from = Get(args, "from"), to = Get(args, "to");
		float fraction = time > 0 ? Mathf.Clamp01(t / time) : 1f;
		if (args["onupdate"] is string onUpdate) SendMessage(onUpdate, from + (to - from) * fraction, SendMessageOptions.DontRequireReceiver);
		if (fraction < 1f) return;
		Destroy(this);
		if (args["oncomplete"] is string onComplete) SendMessage(onComplete, null, SendMessageOptions.DontRequireReceiver);
	}
}
