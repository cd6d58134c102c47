/*
 * Stores and reads recently used paths for each machine, with the dialect picked from the provider
 * name when the table is constructed. Reads go through getRows with named arguments, and writes go
 * through DBHelper with query objects built over this instance. InsertRow first deletes the same
 * path for this machine and then inserts it. A path added again therefore gets a new row with a
 * fresh timestamp instead of a duplicate.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Entities;
using Microsoft.FSharp.Control;

namespace BraviNo.FS.CyvaTor.DataAccess.RecentPaths {
    [Serializable]
    public class Table {
        internal Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<object, object>> selectByDbProv;
        internal IDBManager db;
        internal ISqlStatements sql;
        internal Table(IDBManager db, string dbProvider) {
            this.db = db;
            ISqlStatements ansi = new AnsiSqlStatement();
            ISqlStatements tsql = new TSqlStatement();
            // SQLite providers get the ANSI statements and all others get the T-SQL ones.
            this.sql = SqlTypeProvider.isUsingSQLite(dbProvider) ? ansi : tsql;
            this.selectByDbProv = new Bootstrap.RecentPathsQueries.RecentPathsSqlSelector(dbProvider);
        }
        public RecentPathsDTO[] GetAllPaths() {
            Tuple<string, FSharpList<string>> statement = this.sql.GetAllPaths;
            return this.getRows(statement.Item1, FSharpList<Tuple<string, object>>.Empty);
        }
        public RecentPathsDTO[] GetAllPathsOnThisServer() {
            Tuple<string, FSharpList<string>> statement = this.sql.GetAllPathsOnThisServer;
            FSharpList<string> argNames = statement.Item2;
            // Environment.MachineName is the only value and is zipped with the one parameter name.
            // A count mismatch makes List.zip throw.
            return this.getRows(statement.Item1, ListModule.Zip<string, object>(argNames, FSharpList<object>.Cons(Environment.MachineName, FSharpList<object>.Empty)));
        }
        public int DeleteLogsByPathAndMachineName(string path) {
            string machineName = Environment.MachineName;
            // The values follow @path and then @machineName, the order both dialects declare.
            return DBHelper.execNonQuery(this.db, new Bootstrap.RecentPathsQueries.RecentPathsDeleteLogsQuery(this), FSharpList<object>.Cons(path, FSharpList<object>.Cons(machineName, FSharpList<object>.Empty)));
        }
        public void InsertRow(string path) {
            string machineName = Environment.MachineName;
            // Clearing the earlier entry for this path on this machine keeps repeated inserts from
            // piling up rows. The delete count is ignored.
            this.DeleteLogsByPathAndMachineName(path);
            // A text timestamp with milliseconds and offset, and the DateTime itself, both go to
            // the provider-based selector. Its result is bound as @dtNow.
            var dtNow = Microsoft.FSharp.Core.FSharpFunc<object, object>.InvokeFast<object>(this.selectByDbProv, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            DBHelper.execNonQueryAsync(this.db, new Bootstrap.RecentPathsQueries.RecentPathsInsertRowQuery(this), FSharpList<object>.Cons(path, FSharpList<object>.Cons(machineName, FSharpList<object>.Cons(dtNow, FSharpList<object>.Empty))));
        }
        /// <summary>
        /// A None result, a null table or zero rows all give an empty array, never null.
        /// </summary>
        internal RecentPathsDTO[] getRows(string sql, FSharpList<Tuple<string, object>> args) {
            FSharpOption<DataTable> result = this.db.GetDataTable(sql, args);
            if (result != null) {
                DataTable table = result.Value;
                bool hasRows = table != null && table.Rows != null && table.Rows.Count > 0;
                if (hasRows) {
                    return SeqModule.ToArray<RecentPathsDTO>(new Bootstrap.RecentPathsQueries.RecentPathsDtoSequence(table));
                }
            }
            return new RecentPathsDTO[0];
        }
    }
}
