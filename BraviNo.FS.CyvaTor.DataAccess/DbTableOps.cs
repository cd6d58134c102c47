/*
 * Wraps an IDBManager, a CREATE statement and a table name into an IDbTable. Callers get one from
 * instance; creating the table then sends the stored SQL through the manager.
 */
using System;

namespace BraviNo.FS.CyvaTor.DataAccess
{
  public static class DbTableOps
  {
    /// <summary>
    /// The class is internal, so its public fields and extra properties are visible only inside
    /// this assembly.
    /// </summary>
    [global::System.Serializable]
    [global::System.Runtime.CompilerServices.SpecialName]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal sealed class DbTableImpl : global::BraviNo.FS.CyvaTor.DataAccess.IDbTable
    {
      public global::BraviNo.FS.CyvaTor.DataAccess.IDBManager dbMgr;

      public string createTableSql;

      public string tableName;

      public DbTableImpl(global::BraviNo.FS.CyvaTor.DataAccess.IDBManager dbMgr, string createTableSql, string tableName)
      {
        this.dbMgr = dbMgr;
        this.createTableSql = createTableSql;
        this.tableName = tableName;
      }

      public string CreateTableSql
      {
        get { return createTableSql; }
      }

      public string TableName
      {
        get { return tableName; }
      }

      public void CreateTable()
      {
        // The named-argument list is empty, so createTableSql must run without parameters. The row
        // count that ExecuteNonQuery returns is discarded.
        dbMgr.ExecuteNonQuery(createTableSql, Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<string, object>>.Empty);
      }

      public global::BraviNo.FS.CyvaTor.DataAccess.IDBManager DbMgr
      {
        get { return dbMgr; }
      }
    }

    /// <summary>
    /// CompilationArgumentCounts lets F# callers treat the three arguments as curried. The result
    /// is typed as IDbTable, so outside code can only call CreateTable on it.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    public static global::BraviNo.FS.CyvaTor.DataAccess.IDbTable instance(IDBManager dbMgr, string createTableSql, string tableName)
    {
      return new global::BraviNo.FS.CyvaTor.DataAccess.DbTableOps.DbTableImpl(dbMgr, createTableSql, tableName);
    }

  }
}
