/*
 * A time span stored as days, hours, minutes and seconds, so it can be set in data; it converts to
 * TimeSpan wherever one is expected.
 */
using System;

namespace Balance
{
    [Serializable]
    public class TimeSpanContainer
    {
        public int days;
        public int hours;
        public int minutes;
        public int seconds;

        public static implicit operator TimeSpan(TimeSpanContainer container)
        {
            return new TimeSpan(container.days, container.hours, container.minutes, container.seconds);
        }
    }
}
