// Stand-in for the native side of the service SDKs (Kongregate, Prime31, Supersonic): their answers arrive on a later frame, through a hidden object.
using System;
using System.Collections.Generic;
using UnityEngine;

sealed class NativeCallbacks : MonoBehaviour
{
    static NativeCallbacks runner;
    readonly Queue<Action> due = new Queue<Action>();

    internal static void Post(Action answer)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("NativeCallbacks");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            runner = go.AddComponent<NativeCallbacks>();
        }
        runner.due.Enqueue(answer);
    }

    void Update()
    {
        for (int n = due.Count; n > 0; n--) due.Dequeue()();
    }
}
