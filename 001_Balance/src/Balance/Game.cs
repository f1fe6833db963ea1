/*
 * Tracks how long a timed entity has lived. SimpleLifeTime adds up elapsed seconds through Update
 * and derives remaining and normalized time from a configured duration. TimeSpanLifeTime builds a
 * SimpleLifeTime from a serialized TimeSpan. Both act as factories through Create, which returns a
 * fresh tracker with the same settings and no elapsed time.
 */
using System;
using UnityEngine;

namespace Balance
{
    public class SimpleLifeTime : ILifeTime, ILifeTimeGetter
    {
        [SerializeField, HideInInspector]
        private double elapsedTime;

        [SerializeField, HideInInspector] // even after deserialization (stunning between game events) we must know a previous state
        private double prevActTime;

        /// <summary>
        /// An infinite lifetime never completes, even after its remaining time reaches zero.
        /// </summary>
        public bool isCompleted { get { return remainTime == 0 && !Infinite; } }

        [SerializeField]
        public bool Infinite { get; set; } // قابلیت زمانی بینهایت 

        public SimpleLifeTime() { }

        public SimpleLifeTime(double time)
        {
            this.time = time;
        }

        public double NormalizedTime
        {
            // A zero or negative duration reads as fully elapsed. Otherwise the value is a
            // fraction: 5 of 10 seconds elapsed gives 0.5.
            get { return time > 0 ? (elapsedTime / time) : 1; }
            set { elapsedTime = time * value; }
        }

        [FullInspector.InspectorShowIf("Infinite", false)]
        public double time { get; set; } // مدت زمان حیات

        public double remainTime            // مقدار زمان ان حیات که موجودیت دارد
        {
            get { return (time - elapsedTime).ClampToZero(); }
            set
            {
                value = value.ClampToZero();
                // Elapsed time moves by the difference. With time 10 and elapsed 4, remaining is
                // 6, so setting 2 adds 4 and elapsed becomes 8. The previous time is then synced
                // so no step appears to have passed.
                elapsedTime += remainTime - value;
                prevActTime = elapsedTime;
            }
        }

        public double activeTime { get { return elapsedTime; } }

        public double prevActiveTime { get { return prevActTime; } }

        public void Update(double dt)
        {
            // The value before this step is kept, so callers can tell whether a moment fell
            // between prevActiveTime and activeTime.
            prevActTime = elapsedTime;
            elapsedTime += dt;
        }

        public ILifeTime Create()
        {
            var lifeTime = new SimpleLifeTime();
            lifeTime.time = time;
            lifeTime.Infinite = Infinite;
            return lifeTime;
        }

        public void Reset()
        {
            elapsedTime = 0;
            prevActTime = 0;
        }
    }

    public class TimeSpanLifeTime : ILifeTimeGetter
    {
        [SerializeField]
        private TimeSpan time;

        public ILifeTime Create()
        {
            return new SimpleLifeTime(time.TotalSeconds);
        }
    }
}
