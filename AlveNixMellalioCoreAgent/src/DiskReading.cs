/*
 * Pairs a timestamp with a float value; private setters keep a sample unchanged after
 * construction.
 */
using System;

namespace AlveNix.Mellalio.Core.Agent
{
    [Serializable]
    public class DiskReading
    {
        public DateTime TakenAt { get; private set; }
        public float Value { get; private set; }

        public DiskReading(DateTime takenAt, float value)
        {
            TakenAt = takenAt;
            Value = value;
        }
    }
}
