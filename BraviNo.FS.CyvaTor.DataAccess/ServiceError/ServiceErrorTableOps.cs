namespace BraviNo.FS.CyvaTor.DataAccess.ServiceError
{
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class ServiceErrorTableOps
  { 
    internal static Table instance(string dbProvider, string tsqlConString, string repoName)
    {
      // The SQLite file lives in a per-repository folder under the application data path, for
      // example <appData>/repo-7/cyvator.db.
      string dataFolder = System.IO.Path.Combine(BraviNo.FS.CyvaTor.Common.Utils.appDataPath, repoName);
      string sqliteDB = System.IO.Path.Combine(dataFolder, "cyvator.db");
      // The repository name must contain a hyphen; the text after the first one becomes the table
      // suffix ("repo-7" gives T7_ServiceError). A name without a hyphen throws
      // IndexOutOfRangeException. Text after a second hyphen is dropped, so "a-b-c" and "x-b" map
      // to the same table.
      string tableSuffix = repoName.Split("-".ToCharArray())[1];
      string tableName = ("T" + tableSuffix) + "_ServiceError";
      // Only the T-SQL statements receive the table name; the ANSI statements are built without
      // it.
      return DBHelper.getTableInstance<ISqlStatements,Table>(dbProvider, sqliteDB, tsqlConString, new AnsiSqlStatement(), new TSqlStatement(tableName), tableName, new ServiceErrorTableFactory());
    }
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    public static Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string,string,string>,Table> getInstance
    {
      get
      {
          return global::Bootstrap.ServiceErrorFunctions.ErrorTableFactory;
      }
    }
    [System.Serializable]
    internal class ServiceErrorTableFactory : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<IDBManager,string,string,Table>
    { 
      internal ServiceErrorTableFactory() { } 
      public override Table Invoke(IDBManager dbMgr, string dbProv, string tableName)
      {
        return new Table(dbMgr, dbProv, tableName);
      }
    }
    
    [System.Serializable]
    internal class ServiceErrorInstanceFromTuple : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string,string,string>,BraviNo.FS.CyvaTor.DataAccess.ServiceError.Table>
    { 
      internal ServiceErrorInstanceFromTuple() { } 
      /// <summary>
      /// Unpacks the tuple so that a memoizing wrapper can key on a single argument.
      /// </summary>
      public override Table Invoke(System.Tuple<string,string,string> tupledArg)
      {
        string dbProvider = tupledArg.Item1;
        string tsqlConString = tupledArg.Item2;
        string repoName = tupledArg.Item3;
        return ServiceErrorTableOps.instance(dbProvider, tsqlConString, repoName);
      }
    }
  }
}
