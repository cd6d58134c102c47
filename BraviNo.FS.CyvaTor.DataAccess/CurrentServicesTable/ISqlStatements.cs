/*
 * Declares the SQL text for a current-services table, on top of the create, exist and name strings
 * inherited from ITableCheckSqlStatement.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable
{
  /// <summary>
  /// Each property pairs a statement string with an F# list of strings. What the list holds is
  /// decided by the implementations.
  /// </summary>
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> UpdateServiceHeartbeat { get; }

    Tuple<string, FSharpList<string>> UpdateServiceGroup { get; }

    Tuple<string, FSharpList<string>> UpdateService { get; }

    Tuple<string, FSharpList<string>> CountService { get; }

    Tuple<string, FSharpList<string>> InsertRow { get; }

    Tuple<string, FSharpList<string>> GetService { get; }

    Tuple<string, FSharpList<string>> DeleteRowByID { get; }

    Tuple<string, FSharpList<string>> GetDistinctHosts { get; }
  }
}
