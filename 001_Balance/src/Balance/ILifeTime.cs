/*
 * The running lifetime of an effect or task instance, and the balance settings that create one.
 * time is the full duration in seconds; an Infinite lifetime never completes.
 */
namespace Balance
{
    public interface ILifeTime
    {
        double time { get; set; }
        double remainTime { get; set; }
        /// <summary>
        /// Elapsed time now and before the last Update, so callers can see the span one step
        /// crossed.
        /// </summary>
        double activeTime { get; }
        double prevActiveTime { get; }
        /// <summary>
        /// Elapsed part of time, from 0 to 1.
        /// </summary>
        double NormalizedTime { get; set; }
        bool Infinite { get; }
        bool isCompleted { get; }

        void Update(double dt);
        void Reset();
    }

    public interface ILifeTimeGetter
    {
        ILifeTime Create();
    }
}
