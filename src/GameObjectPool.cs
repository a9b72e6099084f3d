/*
 * Recycles GameObjects through a first-in, first-out queue. Initialize must run first to set the
 * factory and prefill size objects. Get reuses a parked object or creates one when the queue is
 * empty, Put detaches and deactivates an object, and Clear destroys only parked objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool : ScriptableObject
{
	private Queue<GameObject> pool;
	private Func<GameObject> onInstantiate;

	public void Initialize(int size, Func<GameObject> func)
	{
		pool = new Queue<GameObject> ();
		onInstantiate = func;
		for (int i = 0; i < size; i++)
		{
			Put(onInstantiate.Invoke());
		}
	}

	public GameObject Get()
	{
		GameObject obj;
		if (pool.Count > 0)
		{
			obj = pool.Dequeue ();
		}
		else
		{
			obj = onInstantiate.Invoke ();
		}
		obj.SetActive (true);
		return obj;
	}

	public void Put(GameObject obj)
	{
		obj.transform.SetParent (null);
		obj.SetActive (false);
		pool.Enqueue (obj);
	}

	public void Clear()
	{
		while (pool.Count > 0)
		{
			GameObject obj = pool.Dequeue ();
			UnityEngine.Object.Destroy (obj);
		}
	}
}
