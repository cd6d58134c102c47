using System;
using System.IO;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics
{
    public static class ProcessStatisticsTableOps
    {
        internal static Table instance(string dbProvider, string tsqlConString, string repoName)
        {
            // Each repoName gets its own folder under the app data path, holding a SQLite file
            // with a fixed name.
            string dataFolder = Path.Combine(Utils.appDataPath, repoName);
            string sqliteFilePath = Path.Combine(dataFolder, "cyvator.db");

            // repoName must contain at least one '-'; without one, index 1 is out of range and
            // this throws. The repository number is the text between the first and second dashes.
            var repoNumber = repoName.Split('-')[1];
            // For example, repoName "x-42-y" gives the table "T42_ProcessStatistics".
            string tblName = "T" + repoNumber + "_" + "ProcessStatistics";

            return DBHelper.getTableInstance<ISqlStatements, Table>
                                               (
                                                 dbProvider,
                                                 sqliteFilePath,
                                                 tsqlConString,
                                                 new AnsiSqlStatement(),
                                                 new TSqlStatement(tblName), tblName,
                                                 new ProcessTableFactory()
                                               );
        }

        /// <summary>
        /// The memoised 'factory' ctor func: initialised with the repoName which is used to name the SQLite 
        /// and/or the T-Sql datastore.
        /// </summary>
        public static FSharpFunc<Tuple<string, string, string>, Table> getInstance =>
                        Bootstrap.ProcessStatisticsHelpers.MemoizedInstance;

        /// <summary>
        /// Adapts the Table constructor to the curried three-argument function form that
        /// DBHelper.getTableInstance expects.
        /// </summary>
        [Serializable]
        internal class ProcessTableFactory : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<IDBManager, string, string, Table>
        {
            internal ProcessTableFactory()
            {
            }

            public override Table Invoke(IDBManager dbManager, string dbProv, string tableName) => new Table(dbManager, dbProv, tableName);
        }

        [Serializable]
        internal class ProcessTableTupleFactory : FSharpFunc<Tuple<string, string, string>, Table>
        {
            internal ProcessTableTupleFactory()
            {
            }

            /// <summary>
            /// Unpacks the tuple key as (dbProvider, tsqlConString, repoName), so keys must be
            /// built in that order.
            /// </summary>
            public override Table Invoke(Tuple<string, string, string> x) => ProcessStatisticsTableOps.instance(x.Item1, x.Item2, x.Item3);
        }
    }
}
