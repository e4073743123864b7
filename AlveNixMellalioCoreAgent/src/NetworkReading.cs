/*
 * Pairs a timestamp with a float value; private setters keep a sample unchanged after
 * construction.
 */
using System;

namespace AlveNix.Mellalio.Core.Agent
{
    [Serializable]
    public class NetworkReading
    {
        public DateTime TakenAt { get; private set; }
        public float Value { get; private set; }

        public NetworkReading(DateTime takenAt, float value)
        {
            TakenAt = takenAt;
            Value = value;
        }
    }
}
