using System;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess
{
    public static partial class DBHelper
    {
        /// <summary>
        /// The three exec helpers run the statement from getSql, pairing its parameter names with
        /// args by position, as execReader does.
        /// </summary>
        static Tuple<string, FSharpList<Tuple<string, object>>> bind(FSharpFunc<Unit, Tuple<string, FSharpList<string>>> getSql, FSharpList<object> args)
        {
            Tuple<string, FSharpList<string>> query = getSql.Invoke(null);
            return Tuple.Create(query.Item1, ListModule.Zip(query.Item2, args));
        }

        public static int execNonQuery(IDBManager db, FSharpFunc<Unit, Tuple<string, FSharpList<string>>> getSql, FSharpList<object> args)
        {
            var q = bind(getSql, args);
            return db.ExecuteNonQuery(q.Item1, q.Item2);
        }

        public static void execNonQueryAsync(IDBManager db, FSharpFunc<Unit, Tuple<string, FSharpList<string>>> getSql, FSharpList<object> args)
        {
            var q = bind(getSql, args);
            db.ExecuteNonQueryAsync(q.Item1, q.Item2);
        }

        public static FSharpOption<object> execScalar(IDBManager db, FSharpFunc<Unit, Tuple<string, FSharpList<string>>> getSql, FSharpList<object> args)
        {
            var q = bind(getSql, args);
            return db.ExecuteScalar(q.Item1, q.Item2);
        }

        /// <summary>A date column: a DateTime from SQL Server, text from SQLite.</summary>
        public static DateTime getDateValue(object value)
        {
            return value is DateTime ? (DateTime)value : Utils.toDateTime.Invoke(value.ToString());
        }

        /// <summary>
        /// Creates the table tbl describes unless its TableExist query answers 'true', then builds
        /// the table object through createTable(db, dbProvider, tableName).
        /// </summary>
        public static B getMemoizedTableInstance<A, B>(string tableName, string dbProvider, FSharpFunc<IDBManager, FSharpFunc<string, FSharpFunc<string, B>>> createTable, IDBManager db, A tbl, Unit u)
        {
            var check = (ITableCheckSqlStatement)tbl;
            FSharpOption<object> exists = db.ExecuteScalar(check.TableExist, FSharpList<Tuple<string, object>>.Empty);
            if (exists == null || exists.Value.ToString() != "true")
                DbTableOps.instance(db, check.CreateTable, check.TableName).CreateTable();
            return FSharpFunc<IDBManager, string>.InvokeFast(createTable, db, dbProvider, tableName);
        }

        /// <summary>Creates the service's data folder, where its cyvator.db is kept (getSqliteSvcDbFile).</summary>
        public static void setupDbFile(string svcName, string path)
        {
            Utils.createDir(Path.GetDirectoryName(getSqliteSvcDbFile(svcName, Utils.computeCrc(svcName))));
        }
    }
}
