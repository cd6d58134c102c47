/*
 * Declares the log table's statements, each a SQL string paired with an F# list of strings. Most
 * are keyed by host process id; others cover inserting, listing process ids, and deleting all
 * logs.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace BraviNo.FS.CyvaTor.DataAccess.LogTable
{
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> InsertRow { get; }

    Tuple<string, FSharpList<string>> GetLogsByHostProcessId { get; }

    Tuple<string, FSharpList<string>> GetAllProcessIds { get; }

    Tuple<string, FSharpList<string>> GetErrorLogsByHostProcessId { get; }

    Tuple<string, FSharpList<string>> GetWarningLogsByHostProcessId { get; }

    /// <summary>
    /// Deletion comes in two scopes: one host process here, every row in DeleteAllLogs.
    /// </summary>
    Tuple<string, FSharpList<string>> DeleteLogsByHostProcessId { get; }

    Tuple<string, FSharpList<string>> GetErrorsAfter { get; }

    Tuple<string, FSharpList<string>> DeleteAllLogs { get; }
  }
}
