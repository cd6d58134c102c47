/*
 * Builds a log entry entity from a data-access log record, copying its six fields across.
 */
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Entities;

namespace Bootstrap
{
    internal static class LogEntryMapper
    {
        internal static LogEntry ToLogEntry(LogDTO dto)
        {
            // A null dto throws NullReferenceException on the first property read.
            return new LogEntry(dto.ProcessName, dto.ProcessID, dto.LogLevel, dto.Message, dto.CreatedDate, dto.DomainName);
        }
    }
}
