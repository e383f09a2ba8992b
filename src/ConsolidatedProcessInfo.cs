/*
 * Holds a summary for one process name: a count, two maximum values, and the Process instances
 * kept alongside them.
 */
using System.Diagnostics;

namespace PQA_PC
{
    internal class ConsolidatedProcessInfo
    {
        public string ProcessName { get; set; }
        public int Count { get; set; }
        public double MaxRunTime { get; set; }
        public long MaxMemoryMB { get; set; }
        public Process LongestRunningProcess { get; set; }
        public Process HighestMemoryProcess { get; set; }
    }
}
