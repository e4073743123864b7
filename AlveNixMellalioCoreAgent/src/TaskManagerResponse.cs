/*
 * Gathers process entries and four kinds of timestamped samples into one serializable object, and
 * enumerates as its processes. Processes are sorted lazily: each process Add clears _sorted, and
 * the next lookup by ID sorts once before binary searching. Network samples are grouped per name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IEnumerable = System.Collections.IEnumerable;

namespace AlveNix.Mellalio.Core.Agent
{
    [Serializable]
    public class TaskManagerResponse : IEnumerable<TaskManagerProcess>
    {
        /// <summary>
        /// True only while the process list is sorted; each process Add clears it and the indexer
        /// sets it.
        /// </summary>
        private bool _sorted;
        private readonly List<TaskManagerProcess> _taskManagerProcessList = new List<TaskManagerProcess>();
        private readonly List<CPUReading> _cpuList = new List<CPUReading>();
        private readonly List<MemoryReading> _memoryList = new List<MemoryReading>();
        private readonly List<DiskReading> _diskList = new List<DiskReading>();
        /// <summary>
        /// Name/list pairs rather than a dictionary, so groups keep first-seen order and lookup
        /// scans linearly.
        /// </summary>
        private readonly List<KeyValuePair<string, List<NetworkReading>>> _networkList = new List<KeyValuePair<string, List<NetworkReading>>>();

        public void Add(TaskManagerProcess taskManagerProcess)
        {
            _taskManagerProcessList.Add(taskManagerProcess);
            _sorted = false;
        }

        public void Add(CPUReading cpuReading)
        {
            _cpuList.Add(cpuReading);
        }

        public void Add(MemoryReading memoryReading)
        {
            _memoryList.Add(memoryReading);
        }

        public void Add(DiskReading diskReading)
        {
            _diskList.Add(diskReading);
        }

        public void Add(string networkName, NetworkReading networkReading)
        {
            // An unseen name gets an empty list appended, so index points at it. Example: eth0,
            // wlan0, eth0 leaves two groups, eth0 holding two readings.
            var index = _networkList.FindIndex(net => net.Key == networkName);
            if (index == -1)
            {
                _networkList.Add(new KeyValuePair<string, List<NetworkReading>>(networkName, new List<NetworkReading>()));
                index = _networkList.Count - 1;
            }

            _networkList[index].Value.Add(networkReading);
        }

        public IEnumerable<CPUReading> CPU
        {
            get
            {
                // Yields from the live list: callers cannot reach the list, but adding a reading
                // mid-enumeration makes the next step throw.
                foreach (var reading in _cpuList) yield return reading;
            }
        }

        public IEnumerable<MemoryReading> Memory
        {
            get
            {
                foreach (var reading in _memoryList) yield return reading;
            }
        }

        public IEnumerable<DiskReading> Disk
        {
            get
            {
                foreach (var reading in _diskList) yield return reading;
            }
        }

        public IEnumerable<KeyValuePair<string, List<NetworkReading>>> Network
        {
            get
            {
                // Each pair exposes its inner List itself, so callers can change stored readings.
                foreach (var reading in _networkList) yield return reading;
            }
        }

        public TaskManagerProcess this[int processID]
        {
            get
            {
                if (!_sorted)
                {
                    _taskManagerProcessList.Sort();
                    _sorted = true;
                }

                // The argument is an ID, not a position; a probe built from it is matched by
                // TaskManagerProcess ordering, and a miss gives a negative index, hence null.
                var index = _taskManagerProcessList.BinarySearch(new TaskManagerProcess(processID));
                return index > -1 ? _taskManagerProcessList[index] : null;
            }
        }

        public int ProcessorCount { get; set; }
        public DateTime DateTimeNow { get; set; }

        public IEnumerator<TaskManagerProcess> GetEnumerator()
        {
            return _taskManagerProcessList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
