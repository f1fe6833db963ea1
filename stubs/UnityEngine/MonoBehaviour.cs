// Stand-in for UnityEngine.MonoBehaviour: script components with coroutines and Invoke by name.
// The engine calls their Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy
// (see EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<InvokeCall> invokes = new List<InvokeCall>();

        /// <summary>
        /// Nothing checks whether the object is active: Unity logs an error and starts no coroutine
        /// when the GameObject is inactive, but here the routine runs its first step at once
        /// regardless.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step(Coroutine.Phase.Start);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
                coroutine.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new InvokeCall(methodName, Time.time + time, -1f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new InvokeCall(methodName, Time.time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            invokes.RemoveAll(i => i.methodName == methodName);
        }

        public bool IsInvoking()
        {
            return invokes.Count > 0;
        }

        public bool IsInvoking(string methodName)
        {
            return invokes.Exists(i => i.methodName == methodName);
        }

        internal sealed class InvokeCall
        {
            public readonly string methodName;
            public readonly float repeatRate;
            public float dueTime;

            public InvokeCall(string methodName, float dueTime, float repeatRate)
            {
                this.methodName = methodName;
                this.dueTime = dueTime;
                this.repeatRate = repeatRate;
            }
        }
    }
}
