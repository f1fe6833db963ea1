// Stand-in for Thread Ninja's task (here named TaskTheaded) and TaskState: a routine that runs by
// turns on a worker thread and on the frame loop. It starts on a worker thread; yielding
// Ninja.JumpToUnity moves it to the frame loop, where the coroutine that StartCoroutineAsync
// started steps it once a frame, and Ninja.JumpToBackground moves it back to a worker thread.
// While it is on a worker thread that coroutine polls it each frame; other values it yields there
// are skipped. State and Exception tell how it ended.
using System;
using System.Collections;
using System.Threading;

namespace ThreadNinja
{
    public enum TaskState
    {
        Init,
        Running,
        Done,
        Cancelled,
        Error,
    }

    public class TaskTheaded : IEnumerator
    {
        private readonly IEnumerator routine;
        private volatile bool inBackground;
        private object current;

        public TaskTheaded(IEnumerator routine)
        {
            this.routine = routine;
        }

        public TaskState State { get; private set; }

        public Exception Exception { get; private set; }

        public object Current
        {
            get { return current; }
        }

        /// <summary>Called by the frame loop once a frame: false once the routine has ended.</summary>
        public bool MoveNext()
        {
            current = null;
            if (State == TaskState.Init)
            {
                State = TaskState.Running;
                GoBackground();
                return true;
            }
            if (inBackground)
                return true;
            if (State != TaskState.Running || !Step(out object yielded))
                return false;
            if (yielded == Ninja.JumpToBackground)
                GoBackground();
            else if (yielded != Ninja.JumpToUnity)
                current = yielded;
            return true;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        private void GoBackground()
        {
            inBackground = true;
            new Thread(RunInBackground) { IsBackground = true, Name = "ThreadNinja" }.Start();
        }

        private void RunInBackground()
        {
            while (Step(out object yielded) && yielded != Ninja.JumpToUnity)
            {
            }
            inBackground = false;
        }

        /// <summary>Runs the routine to its next yield; on its end or failure sets State.</summary>
        private bool Step(out object yielded)
        {
            yielded = null;
            try
            {
                if (routine.MoveNext())
                {
                    yielded = routine.Current;
                    return true;
                }
                State = TaskState.Done;
            }
            catch (Exception e)
            {
                Exception = e;
                State = TaskState.Error;
            }
            return false;
        }
    }
}
