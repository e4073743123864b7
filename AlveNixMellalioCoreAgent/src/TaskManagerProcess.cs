using System;

namespace AlveNix.Mellalio.Core.Agent
{
    /// <summary>
    /// One process of a task manager reading, ordered by process id so TaskManagerResponse can
    /// binary search it.
    /// </summary>
    [Serializable]
    public class TaskManagerProcess : IComparable<TaskManagerProcess>
    {
        public TaskManagerProcess(int processID)
        {
            ProcessID = processID;
        }

        public int ProcessID { get; private set; }

        public int CompareTo(TaskManagerProcess other)
        {
            return ProcessID.CompareTo(other.ProcessID);
        }
    }
}
