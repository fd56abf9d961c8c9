using System;

namespace Models
{
    /// <summary>
    /// When a state is set again and again.
    /// </summary>
    public class EmployeeStateSchedule
    {
        public Recurrence Recurrence { get; set; }
    }

    /// <summary>
    /// Weekdays and local times of a repeating state, active from one date to an optional other.
    /// </summary>
    public class Recurrence
    {
        public TimeSpan LocalStartTime { get; set; }
        public TimeSpan LocalEndTime { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        public DateTime LocalActiveFromDate { get; set; }
        public DateTime? LocalActiveToDate { get; set; }
    }
}
