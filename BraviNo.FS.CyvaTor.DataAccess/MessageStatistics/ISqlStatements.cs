using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Data.SQLite;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageStatistics
{
  /// <summary>
  /// Request and response have separate save statements, so each is stored by its own call.
  /// </summary>
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> SaveRequest { get; }

    Tuple<string, FSharpList<string>> SaveResponse { get; }

    Tuple<string, FSharpList<string>> GetMessagesByMethodName { get; }

    Tuple<string, FSharpList<string>> GetResponseTimesByDate { get; }

    /// <summary>
    /// Returns each message's ID, method name and dates; the per-method figures are worked out
    /// from them afterwards.
    /// </summary>
    Tuple<string, FSharpList<string>> GetAveMethodResponseTimesByDate { get; }

    Tuple<string, FSharpList<string>> GetResponseTimesGreaterThanId { get; }

    Tuple<string, FSharpList<string>> GetResponseTimesByProcId { get; }

    Tuple<string, FSharpList<string>> GetMessageCounts { get; }

    Tuple<string, FSharpList<string>> CountRows { get; }
  }
}
