/*
 * Serializable holder of three timestamps and a Summary flag.
 */
using System;

namespace AlveNix.Mellalio.Core.Agent
{
    [Serializable]
    public class TaskManagerRequest
    {
        /// <summary>
        /// All three timestamps start at DateTime.MinValue, the earliest representable value, so
        /// any real timestamp compares later.
        /// </summary>
        public TaskManagerRequest()
        {
            CPULastReading = DateTime.MinValue;
            MemoryLastReading = DateTime.MinValue;
            DiskLastReading = DateTime.MinValue;
        }

        public DateTime CPULastReading { get; set; }
        public DateTime MemoryLastReading { get; set; }
        public DateTime DiskLastReading { get; set; }
        public bool Summary { get; set; }
    }
}
