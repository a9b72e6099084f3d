// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): the message lifecycle and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;

        internal void Attach(GameObject go) { owner = go; }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner?.transform; } }
        public override string name { get { return owner?.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public bool CompareTag(string tag) { return owner.tag == tag; }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject, while Unity refuses with
            // an error and keeps both.
            if (this is Transform) { owner.DestroyNow(); return; }
            if (this is Behaviour b) b.OnDestroyed(owner.activeInHierarchy);
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, onEnableRan;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (destroyed || gameObject == null || !gameObject.activeInHierarchy) return;
                if (value && awoken) RunEnable();
                else if (!value && onEnableRan) { onEnableRan = false; Host.Call(this, "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && !destroyed && gameObject.activeInHierarchy; } }

        internal void ResetLifecycle() { awoken = started = onEnableRan = false; }

        void RunEnable()
        {
            onEnableRan = true;
            Host.Call(this, "OnEnable");
        }

        internal void OnBecameActive()
        {
            if (!awoken)
            {
                awoken = true;
                Host.Call(this, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (isEnabled && !onEnableRan) RunEnable();
        }

        internal virtual void OnBecameInactive()
        {
            if (onEnableRan)
            {
                onEnableRan = false;
                Host.Call(this, "OnDisable");
            }
        }

        internal void OnDestroyed(bool wasActive)
        {
            if (destroyed) return;
            OnBecameInactive();
            if (awoken) Host.Call(this, "OnDestroy");
            destroyed = true;
            if (this is MonoBehaviour mb) Host.StopCoroutines(mb);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void OnBecameInactive()
        {
            base.OnBecameInactive();
            Host.StopCoroutines(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException("routine");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Host.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Host.CallReturning(this, methodName, value) as IEnumerator;
            if (routine == null) return null;
            return Host.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Host.StopCoroutine(this, c => c.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Host.StopCoroutine(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Host.StopCoroutine(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Host.StopCoroutines(this); }

        /// <summary>
        /// Invoke runs as a coroutine here, so StopAllCoroutines also cancels it, which it does not
        /// do in Unity.
        /// </summary>
        public void Invoke(string methodName, float time) { Host.StartCoroutine(this, InvokeRoutine(methodName, time), null); }

        IEnumerator InvokeRoutine(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Host.Call(this, methodName);
        }

    }
}
