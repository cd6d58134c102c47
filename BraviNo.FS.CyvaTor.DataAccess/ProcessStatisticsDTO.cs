/*
 * A serializable snapshot of one process sample, holding CPU time, working set and timestamp under
 * a row id and host process id, with read-only properties exposing the last three.
 */
using System;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    [Serializable()]
    public class ProcessStatisticsDTO
    {
        internal double workingSet;
        internal double processorTime;
        internal int id;
        internal int hostProcId;
        internal DateTime createdDate;

        /// <summary>
        /// processorTime comes before workingSet here, so two doubles passed by position in the
        /// wrong order would swap CPU and memory silently.
        /// </summary>
        public ProcessStatisticsDTO(int id, int hostProcId, double processorTime, double workingSet, DateTime createdDate)
        {
            this.id = id;
            this.hostProcId = hostProcId;
            this.processorTime = processorTime;
            this.workingSet = workingSet;
            this.createdDate = createdDate;
        }

        public DateTime CreatedDate { get { return createdDate; } }
        /// <summary>The working set is stored in KB already.</summary>
        public double MemoryUsageKB { get { return workingSet; } }
        /// <summary>
        /// Returns processorTime as stored, with no scaling.
        /// </summary>
        public double CpuUsage { get { return processorTime; } }
    }

}
