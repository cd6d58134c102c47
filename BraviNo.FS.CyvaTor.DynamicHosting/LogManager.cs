/*
 * Wraps a log table that a factory creates from the provider and connection string. It can delete
 * every log entry, delete only the current process's entries, or map log DTOs to log entries.
 */
using System;
using System.Linq;
using BraviNo.FS.CyvaTor.Entities;
using System.Xml.Serialization;
using Bootstrap;
using BraviNo.FS.CyvaTor.DataAccess;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    [Serializable]
    public class LogManager
    {
        internal string dbProvider;
        internal DataAccess.LogTable.Table logTable;
        public LogManager(string dbProvider, string tsqlConstring)
        {
            this.dbProvider = dbProvider;
            logTable = DataAccess.LogTable.LogTableOps.getInstance.Invoke(new System.Tuple<string, string>(this.dbProvider, tsqlConstring));
        }

        /// <summary>Removes every log entry.</summary>
        internal void Cleanup()
        {
            logTable.DeleteAllLogs();
        }

        /// <summary>Removes the log entries of this process.</summary>
        internal void cleanupErrorLogs(string reason)
        {
            Logger.logInfo(reason);
            // The match is on the OS process id, so entries written by other host processes are
            // kept.
            logTable.DeleteLogsByHostProcessId(System.Diagnostics.Process.GetCurrentProcess().Id);
        }

        internal LogEntry[] dtoToLogEntry(LogDTO[] logs)
        {
            // Returns one entry per DTO in the same order; a null array makes Select throw
            // ArgumentNullException.
            return logs.Select(log => LogEntryMapper.ToLogEntry(log)).ToArray();
        }
    }
}
