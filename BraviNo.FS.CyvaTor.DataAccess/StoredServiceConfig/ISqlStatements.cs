/*
 * Declares the stored-service-configuration table's statements, each a SQL string with an F# list
 * of strings. They cover reading by id, service and version, or all rows, and inserting, updating
 * and deleting rows.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Data.SQLite;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig
{
  public interface ISqlStatements : ITableCheckSqlStatement
  {
    Tuple<string, FSharpList<string>> GetConfigByID { get; }

    Tuple<string, FSharpList<string>> GetAllStoredConfig { get; }

    Tuple<string, FSharpList<string>> GetConfigByServiceAndVersion { get; }

    Tuple<string, FSharpList<string>> DeleteByID { get; }

    Tuple<string, FSharpList<string>> InsertRow { get; }

    Tuple<string, FSharpList<string>> UpdateRow { get; }

  }
}
