/*
 * Abstracts database access behind SQL strings plus an F# list of (name, value) pairs, with
 * separate calls for a scalar, a command and a table result. Maintenance calls need no arguments.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Data;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.DataAccess
{
  public interface IDBManager
  {
    /// <summary>
    /// The result is an F# option, so callers must handle None as well as a value.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    FSharpOption<object> ExecuteScalar(string sql, FSharpList<Tuple<string, object>> namedArgs);
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    int ExecuteNonQuery(string sql, FSharpList<Tuple<string, object>> namedArgs);
    /// <summary>
    /// Returns void, so callers get neither a row count nor a completion signal.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    void ExecuteNonQueryAsync(string sql, FSharpList<Tuple<string, object>> namedArgs);
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
    FSharpOption<DataTable> GetDataTable(string sql, FSharpList<Tuple<string, object>> namedArgs);
    /// <summary>
    /// Setup, Close and CompressDb take no SQL or arguments. Ping reports a flag and a string.
    /// </summary>
    void CompressDb();
    void Close();
    void Setup();
    Tuple<bool, string> Ping();
  }
}
