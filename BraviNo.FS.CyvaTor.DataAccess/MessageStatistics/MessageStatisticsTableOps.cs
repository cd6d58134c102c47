using System;
using System.IO;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageStatistics
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class MessageStatisticsTableOps
    {
        internal static BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table instance(string dbProvider, string tsqlConString, string repoName)
        {
            // The local database file is kept under the app data folder in a subfolder named after
            // the repo, so each repo gets its own cyvator.db file.
            string path = Path.Combine(Utils.appDataPath, repoName);
            string dbPath = Path.Combine(path, "cyvator.db");
            // The repo name must contain a "-"; the part after the first dash names the table, so
            // "repo-42" becomes T42_MessageStatistics. A name with no dash throws
            // IndexOutOfRangeException, and only the second segment is used.
            string repoNumber = repoName.Split("-".ToCharArray())[1];
            string tableName = "T" + repoNumber + "_" + "MessageStatistics";
            // The ANSI statements get no table name while the T-SQL statements are bound to the
            // per-repo table name, so only the T-SQL path uses the name built above.
            return DBHelper.getTableInstance<ISqlStatements, BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table>(dbProvider, dbPath, tsqlConString, new AnsiSqlStatement(), new TSqlStatement(tableName), tableName, new MessageStatisticsTableOps.TableFactory());
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpFunc<Tuple<string, string, string>, BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table> getInstance
        {
            get
            {
                // This hands out the shared cached factory, so callers get the same Table for the
                // same triple instead of a new instance on each call.
                return Bootstrap.MessageStatisticsFunctions.TableFactoryCache;
            }
        }

        [Serializable]
        internal class TableFactory : OptimizedClosures.FSharpFunc<IDBManager, string, string, BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table>
        {
            internal TableFactory() { }

            public override BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table Invoke(IDBManager dbMgr, string dbProv, string tableName)
            {
                return new BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table(dbMgr, dbProv, tableName);
            }
        }

        [Serializable]
        internal class TupledInstanceFactory : FSharpFunc<Tuple<string, string, string>, BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table>
        {
            internal TupledInstanceFactory() { }

            /// <summary>
            /// Unpacks the cache key tuple as provider, connection string and repo name, in that
            /// order; the cache key must be built in the same order.
            /// </summary>
            public override BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.Table Invoke(Tuple<string, string, string> tupledArg)
            {
                string dbProvider = tupledArg.Item1;
                string tsqlConString = tupledArg.Item2;
                string repoName = tupledArg.Item3;
                return BraviNo.FS.CyvaTor.DataAccess.MessageStatistics.MessageStatisticsTableOps.instance(dbProvider, tsqlConString, repoName);
            }
        }
    }
}
