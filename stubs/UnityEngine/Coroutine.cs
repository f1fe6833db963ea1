// Stand-in for UnityEngine.Coroutine and the yield instructions a coroutine can wait on. As in
// Unity, an exception ends the coroutine it is thrown in, and a coroutine waiting on that one is
// never resumed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Start,
            Fixed,
            Update,
            EndOfFrame,
        }

        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private int stepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            if (routine != null)
                stack.Push(routine);
        }

        internal bool IsDone { get; private set; }

        private bool faulted;

        internal void Stop()
        {
            IsDone = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }

        /// <summary>Resumes the routine if what it waits on is over in this phase of the frame.</summary>
        internal void Step(Phase phase)
        {
            if (IsDone)
                return;
            if (phase != Phase.Start && !Ready(phase))
                return;
            waitingOn = null;
            stepFrame = Time.frameCount;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    faulted = true;
                    Stop();
                    return;
                }
                if (IsDone)
                    return;
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = Begin(current);
                if (waitingOn is Coroutine other && other.IsDone && !other.faulted)
                    continue;
                return;
            }
            Stop();
        }

        private static object Begin(object instruction)
        {
            switch (instruction)
            {
                case WaitForSeconds wait:
                    return new ScaledUntil(Time.time + wait.m_Seconds);
                case WaitForSecondsRealtime wait:
                    wait.waitUntil = Time.realtimeSinceStartup + wait.waitTime;
                    return wait;
                default:
                    return instruction;
            }
        }

        private bool Ready(Phase phase)
        {
            if (stepFrame == Time.frameCount && phase != Phase.EndOfFrame)
                return false;
            switch (waitingOn)
            {
                case null:
                    return phase == Phase.Update;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _:
                    return phase == Phase.Fixed;
                case ScaledUntil until:
                    return phase == Phase.Update && Time.time >= until.time;
                case Coroutine other:
                    return phase == Phase.Update && other.IsDone && !other.faulted;
                case AsyncOperation operation:
                    return phase == Phase.Update && operation.isDone;
                case CustomYieldInstruction custom:
                    return phase == Phase.Update && !custom.keepWaiting;
                default:
                    return phase == Phase.Update;
            }
        }

        private sealed class ScaledUntil
        {
            public readonly float time;

            public ScaledUntil(float time)
            {
                this.time = time;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float waitTime;
        internal float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        /// <summary>
        /// Only a coroutine yielding this object sets waitUntil, in Coroutine.Begin, so keepWaiting
        /// read anywhere else is false at once; in Unity, keepWaiting itself times the wait.
        /// </summary>
        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < waitUntil; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// In this stub, a handler added after Complete has run is never called, unlike Unity,
        /// which calls a late handler at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
