/*
 * Resolves the message inspector Table for one repository. instance places the database file under
 * the repository's folder in the application data path and derives a table name from the
 * repository name. It then passes both, with the ANSI and T-SQL statement sets and a builder, to
 * DBHelper.getTableInstance. getInstance exposes a function over a (provider, connection string,
 * repository name) tuple, made by passing MessageInspectorTupleFactory through Utils.memoize.
 * getInstanceForCS lets C# callers pass three plain strings instead of building that tuple.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageInspector
{
    public static class MessageInspectorTableOps
    {
        internal static Table instance(string dbProvider, string tsqlConString, string repoName)
        {
            string hostDataPath = Path.Combine(Utils.appDataPath, repoName);
            string dbPath = Path.Combine(hostDataPath, "cyvator.db");
            // Takes the second dash-separated part, so "repo-42" gives "42" and table
            // "T42_MessageInspector"; a name without a dash throws IndexOutOfRangeException.
            string repoNumber = repoName.Split("-".ToCharArray())[1];
            string tableName = "T" + repoNumber + "_MessageInspector";
            return DBHelper.getTableInstance<ISqlStatements, Table>(dbProvider, dbPath, tsqlConString,
                                                                     new AnsiSqlStatement(), new TSqlStatement(tableName),
                                                                     tableName,
                                                                     new MessageInspectorTableBuilder());
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpFunc<Tuple<string, string, string>, Table> getInstance
        {
            get { return MessageInspectorTableOps.getInstanceFast; }
        }
        public static Table getInstanceForCS(string dbProvider, string tsqlConString, string repoName)
        {
            return getInstance.Invoke(Tuple.Create(dbProvider, tsqlConString, repoName));
        }
        /// <summary>
        /// Built once in the static initializer, so every read of getInstance returns this same
        /// function object.
        /// </summary>
        static readonly FSharpFunc<Tuple<string, string, string>, Table> getInstanceFast = Utils.memoize<Tuple<string, string, string>, Table>(new MessageInspectorTupleFactory());

        internal class MessageInspectorTableBuilder : OptimizedClosures.FSharpFunc<IDBManager, string, string, Table>
        {
            public override Table Invoke(IDBManager dbMgr, string dbProv, string tableName)
            {
                return new Table(dbMgr, dbProv, tableName);
            }
        }

        internal class MessageInspectorTupleFactory : FSharpFunc<Tuple<string, string, string>, Table>
        {
            public override Table Invoke(Tuple<string, string, string> tupledArg)
            {
                var dbProvider = tupledArg.Item1;
                var tsqlConString = tupledArg.Item2;
                var repoName = tupledArg.Item3;
                return MessageInspectorTableOps.instance(dbProvider, tsqlConString, repoName);
            }
        }
    }
}
