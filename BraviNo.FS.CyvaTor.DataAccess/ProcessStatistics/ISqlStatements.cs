/*
 * Declares the process-statistics table's statements, each a SQL string with an F# list of
 * strings. They cover inserting rows, deleting by process id, and reading by process id or date.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Data.SQLite;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics
{
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> Insert { get; }

    Tuple<string, FSharpList<string>> DeleteByProcessID { get; }

    Tuple<string, FSharpList<string>> GetLatestStatOfProcessID { get; }

    Tuple<string, FSharpList<string>> GetStatisticsByProcessID { get; }

    Tuple<string, FSharpList<string>> GetStatisticsByDate { get; }

    /// <summary>
    /// Counts rows across the table, separately from the filtered reads above.
    /// </summary>
    Tuple<string, FSharpList<string>> CountRows { get; }
  }
}
