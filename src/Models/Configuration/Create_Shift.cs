/*
 * Holds one work shift: its start and end times, both as nullable TimeSpan values and as strings,
 * and one flag for each weekday it applies to.
 */
using System;

namespace IoT_Web.Models
{
    /// <summary>
    ///     Torn de treball (CFG_Torns)
    /// </summary>
    public class Create_Shift
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public TimeSpan? BeginTime { get; set; }

        public TimeSpan? EndTime { get; set; }

        /// <summary>
        /// Text form of BeginTime, kept as a separate property; nothing here keeps the two in step.
        /// </summary>
        public string BeginTimeString { get; set; }

        public string EndTimeString { get; set; }

        public bool Monday { get; set; }

        public bool Tuesday { get; set; }

        public bool Wednesday { get; set; }

        public bool Thursday { get; set; }

        public bool Friday { get; set; }

        public bool Saturday { get; set; }

        public bool Sunday { get; set; }
    }
}
