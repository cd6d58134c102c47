/*
 * Resolves the StoredServiceConfig Table in the shared host database at DBHelper.hostDbPath, using
 * the fixed table name StoredServiceConfig. getInstance hands out one function, made by passing
 * TableFactoryFunc through Utils.memoize, which takes a (provider, connection string) tuple,
 * unpacks it and calls instance. getInstanceForCS builds that tuple from two strings so C# callers
 * need not. instance passes StoredServiceConfigTableBuilder to DBHelper.getTableInstance as the
 * constructor for the resulting Table.
 */
using System;
using System.Data.SQLite;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig
{
    public static class StoredServiceConfigTableOps
    {
        internal static Table instance(string dbProvider, string tsqlConString)
        {
            return DBHelper.getTableInstance<ISqlStatements, Table>(dbProvider, DBHelper.hostDbPath, tsqlConString, new AnsiSqlStatement(),
                                                                     new TSqlStatement(),
                                                                     "StoredServiceConfig",
                                                                     new StoredServiceConfigTableBuilder());
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpFunc<Tuple<string, string>, Table> getInstance
        {
            get { return StoredServiceConfigTableOps.getInstanceFast; }
        }
        public static Table getInstanceForCS(string dbProvider, string tsqlConString)
        {
            // Goes through getInstance rather than instance, so C# calls share the same
            // Utils.memoize wrapper as F# callers.
            return getInstance.Invoke(Tuple.Create(dbProvider, tsqlConString));
        }
        static readonly FSharpFunc<Tuple<string, string>, Table> getInstanceFast = Utils.memoize<Tuple<string, string>, Table>(new TableFactoryFunc());

        internal class StoredServiceConfigTableBuilder : OptimizedClosures.FSharpFunc<IDBManager, string, string, Table>
        {
            /// <summary>
            /// The tableName argument is not used; Table gets only the manager and provider.
            /// </summary>
            public override Table Invoke(IDBManager dbMgr, string dbProv, string tableName)
            {
                return new Table(dbMgr, dbProv);
            }
        }

        [Serializable]
        internal class TableFactoryFunc : FSharpFunc<Tuple<string, string>, Table>
        {
            public override Table Invoke(Tuple<string, string> tupledArg)
            {
                var dbProvider = tupledArg.Item1;
                var tsqlConString = tupledArg.Item2;
                return StoredServiceConfigTableOps.instance(dbProvider, tsqlConString);
            }
        }
    }
}
