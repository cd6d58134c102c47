/*
 * Resolves the RecentPaths Table in the host database at DBHelper.hostDbPath, keyed only by
 * provider and T-SQL connection string. getInstance returns a function made by passing
 * RecentPathsTupleFactory through Utils.memoize. The factory unpacks the tuple and calls instance,
 * which supplies the fixed table name and RecentPathsTableBuilder to DBHelper.getTableInstance.
 */
using System;
using System.Data.SQLite;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess.RecentPaths
{
    public static class RecentPathsTableOps
    {
        internal static Table instance(string dbProvider, string tsqlConString)
        {
            return DBHelper.getTableInstance<ISqlStatements, Table>(dbProvider, DBHelper.hostDbPath, tsqlConString, new AnsiSqlStatement(),
                                                                     new TSqlStatement(),
                                                                     "RecentPaths",
                                                                     new RecentPathsTableBuilder());
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpFunc<Tuple<string, string>, Table> getInstance
        {
            get { return RecentPathsTableOps.getInstanceFast; }
        }
        /// <summary>
        /// Initialized once with the class's statics, so getInstance always hands out this same
        /// function.
        /// </summary>
        static readonly FSharpFunc<Tuple<string, string>, Table> getInstanceFast = Utils.memoize<Tuple<string, string>, Table>(new RecentPathsTupleFactory());

        internal class RecentPathsTableBuilder : OptimizedClosures.FSharpFunc<IDBManager, string, string, Table>
        {
            /// <summary>
            /// The tableName argument is ignored; the Table is built from the manager and provider
            /// alone.
            /// </summary>
            public override Table Invoke(IDBManager dbMgr, string dbProv, string tableName)
            {
                return new Table(dbMgr, dbProv);
            }
        }

        internal class RecentPathsTupleFactory : FSharpFunc<Tuple<string, string>, Table>
        {
            public override Table Invoke(Tuple<string, string> tupledArg)
            {
                var dbProvider = tupledArg.Item1;
                var tsqlConString = tupledArg.Item2;
                return RecentPathsTableOps.instance(dbProvider, tsqlConString);
            }
        }
    }
}
