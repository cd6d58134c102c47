/*
 * Exposes the configured database settings, along with small helpers for SQLite connection
 * strings, per-service file and table names, and local-time SQL expressions. execReader runs a
 * query described by an SQL wrapper and maps its rows. getTableInstance picks the
 * provider-specific table definition and fetches a table instance under a shared lock.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Data;
using System.IO;
using System.Linq;
using Bootstrap;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    public static partial class DBHelper
    {
        public static object key { get { return DbConfig.LockKey; }}
        public static DateTime sqlMinDate { get { return DbConfig.MinSqlDate; }}
        public static FSharpOption<T> execReader<T>(IDBManager db, FSharpFunc<Unit, Tuple<string, FSharpList<string>>> getSql, FSharpList<object> args, FSharpFunc<DataRowCollection, T> toDTO)
        {
            Tuple<String, FSharpList<string>> query = getSql.Invoke(null);
            string sql = query.Item1;
            FSharpList<string> paramNames = query.Item2;
            var dt = db.GetDataTable(sql, ListModule.Zip(paramNames, args));
            if (dt != null && dt.Value != null && dt.Value.Rows != null && dt.Value.Rows.Count > 0)
                return FSharpOption<T>.Some(toDTO.Invoke(dt.Value.Rows));
            return null;
        }
        public static string getSqliteConString(string dbFile)
        {
            return String.Format("Data Source = {0};Pooling=true", dbFile);
        }
        public static string getSqLiteDbFile(string conString)
        {
            // Reverses getSqliteConString: "Data Source = /d/x.db;Pooling=true" is cut at the
            // first semicolon to "Data Source = /d/x.db", and dropping the prefix leaves
            // "/d/x.db". The spacing around the equals sign must match exactly.
            return conString.Split(";".ToCharArray())[0].Replace("Data Source = ", "");
        }
        public static string dbProviderName { get { return DbConfig.ProviderName; } }
        internal static string ConfiguredDbProvider 
        { 
            get 
            { 
                return DbConfig.AppSettingsProvider; 
            }
        }
        public static string tsqlConString
        {
            get { return DbConfig.TsqlConString; }
        }
        internal static ConnectionStringSettings HostConnectionSetting 
        {
            get { return DbConfig.CyvaTorConnection; } 
        }
        /// <summary>
        /// Uses the same "{svcType}-{uId}" form as the per-service folder, e.g. ("ingest", "7")
        /// gives "ingest-7".
        /// </summary>
        public static string getTableName(string svcType, string uId)
        {
            return String.Format("{0}-{1}", svcType, uId);
        }
        /// <summary>
        /// Each service gets its own folder under the app data path named "{svcType}-{uId}",
        /// holding cyvator.db.
        /// </summary>
        public static string getSqliteSvcDbFile(string svcType, string uId)
        {
            return Path.Combine(Path.Combine(Utils.appDataPath, String.Format("{0}-{1}", svcType, uId)), "cyvator.db");
        }
        public static string sqliteSQLocalDate(string dtValue)
        {
            // Single quotes in the value are doubled so it stays one SQL string literal, e.g. it's
            // becomes 'it''s'; null becomes an empty literal.
            return String.Format("strftime('%Y-%m-%d %H:%M:%f' , '{0}' , 'localtime')", (dtValue ?? "").Replace("'", "''"));
        }
        public static string sqliteSQLocalDateColumn(string columnName)
        {
            // Unlike the value form, the column name is inserted as given, without quotes.
            return String.Format("strftime('%Y-%m-%d %H:%M:%f' , {0} , 'localtime')", columnName);
        }
        public static string hostDbPath
        {
            get { return DbConfig.HostDbPath; }
        }
        /// <summary>
        /// Picks the SQLite or T-SQL connection string and table definition from the provider, then
        /// returns a memoized table instance for tableName. The shared lock keeps concurrent callers
        /// from creating the same instance twice.
        /// </summary>
        public static B getTableInstance<A, B>(string dbProvider, string sqliteDb, string tsqlConString, A ansi, A tsql, string tableName, FSharpFunc<IDBManager, FSharpFunc<string, FSharpFunc<string, B>>> createTable)
        {
            var sqliteConString = String.Format("Data Source = {0};Pooling=true", sqliteDb);
            var conString       = SqlTypeProvider.isUsingSQLite(dbProvider) ? sqliteConString : tsqlConString;
            // A database manager is fetched on every call, outside the lock; only the memoized
            // lookup runs under the lock.
            var db              = DBManagerOps.getDbMgr.Invoke(Tuple.Create(dbProvider, conString));
            var tbl             = SqlTypeProvider.isUsingSQLite(dbProvider) ? ansi : tsql;
            lock(key)
            {
                return getMemoizedTableInstance<A, B>(tableName, dbProvider, createTable, db, tbl, null);
            }
        }
        public static void compressDb(string dbProvider, string sqlLiteDbFullPath)
        {
            // Does nothing for providers other than SQLite.
            if(SqlTypeProvider.isUsingSQLite(dbProvider))
            {
                String sqliteConString = String.Format("Data Source = {0};Pooling=true", sqlLiteDbFullPath);     
                var db = DBManagerOps.getDbMgr.Invoke(Tuple.Create(dbProvider, sqliteConString));   
                db.CompressDb();
            }
        }
    }
}
