/*
 * Serializable pairing of screenshot bytes with a TaskManagerResponse; both are freely settable.
 */
using System;

namespace AlveNix.Mellalio.Core.Agent
{
    [Serializable]
    public class LiveSummaryResponse
    {
        public byte[] ScreenShot { get; set; }
        public TaskManagerResponse TaskManager { get; set; }
    }
}
