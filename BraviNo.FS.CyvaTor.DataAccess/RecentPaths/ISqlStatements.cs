/*
 * Declares the recent-paths table's statements: reading all paths or those on this server,
 * inserting, and deleting by path and machine name.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;

namespace BraviNo.FS.CyvaTor.DataAccess.RecentPaths
{
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> GetAllPaths { get; }

    Tuple<string, FSharpList<string>> GetAllPathsOnThisServer { get; }

    Tuple<string, FSharpList<string>> DeleteLogsByPathAndMachineName { get; }

    Tuple<string, FSharpList<string>> InsertRow { get; }
  }
}
