/*
 * Declares the service-error table's statements, each a SQL string with an F# list of strings.
 * They cover inserting rows, reading by id, date, method or exception type, listing distinct
 * methods and exception types, and deleting.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace BraviNo.FS.CyvaTor.DataAccess.ServiceError
{
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> InsertRow { get; }

    Tuple<string, FSharpList<string>> GetRowById { get; }

    Tuple<string, FSharpList<string>> GetRows { get; }

    /// <summary>
    /// The two distinct-value lists give the values that the by-method and by-exception-type reads
    /// filter on.
    /// </summary>
    Tuple<string, FSharpList<string>> GetDistinctMethods { get; }

    Tuple<string, FSharpList<string>> GetDistinctExceptionTypes { get; }

    Tuple<string, FSharpList<string>> GetRowsByDate { get; }

    Tuple<string, FSharpList<string>> GetRowsByMethod { get; }

    Tuple<string, FSharpList<string>> GetRowsByExceptionType { get; }

    Tuple<string, FSharpList<string>> DeleteRowById { get; }

    Tuple<string, FSharpList<string>> DeleteAllRows { get; }
  }
}
