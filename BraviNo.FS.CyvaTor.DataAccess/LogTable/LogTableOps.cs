/*
 * Supplies Log table objects for each (provider, connection string) pair. getInstance hands out a
 * shared factory function from Bootstrap.LogTableSupport, and getInstanceForCS lets C# callers
 * pass two plain strings instead of a tuple. Building goes through instance. It passes the
 * provider, the host database path, both statement sets and the table name "Log" to
 * DBHelper.getTableInstance, together with LogTableInstanceFactory, which turns an IDBManager and
 * provider into a Table.
 */
namespace BraviNo.FS.CyvaTor.DataAccess.LogTable {
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class LogTableOps {
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, string>, Table> getInstance {
            get {
                return Bootstrap.LogTableSupport.MemoizedInstanceFactory;
            }
        }
        /// <summary>
        /// Packs the two strings into the tuple key that getInstance expects. The same pair given
        /// twice forms equal tuples, because Tuple compares its items by value.
        /// </summary>
        public static Table getInstanceForCS(string dbProvider, string tsqlConString) {
            return getInstance.Invoke(new System.Tuple<string, string>(dbProvider, tsqlConString));
        }
        /// <summary>
        /// The Log table of the host database (SQLite) or of the CyvaTorDB database.
        /// </summary>
        internal static Table instance(string dbProvider, string tsqlConString) {
            return DBHelper.getTableInstance<ISqlStatements, Table>(dbProvider, DBHelper.hostDbPath, tsqlConString, new AnsiSqlStatement(), new TSqlStatement(), "Log", new LogTableOps.LogTableInstanceFactory());
        }
        [System.Serializable]
        internal class LogTableInstanceFactory : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<IDBManager, string, string, Table> {
            internal LogTableInstanceFactory() {
            }
            /// <summary>
            /// tableName is ignored; the Table is built from the database manager and the provider
            /// alone.
            /// </summary>
            public override Table Invoke(IDBManager db, string prov, string tableName) {
                return new Table(db, prov);
            }
        }
        [System.Serializable]
        internal class LogTableInstanceFunc : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, string>, Table> {
            internal LogTableInstanceFunc() {
            }
            /// <summary>
            /// Unpacks the (provider, connection string) key used by the memoized cache and creates
            /// a new log Table for it.
            /// </summary>
            public override Table Invoke(System.Tuple<string, string> tupledArg) {
                string dbProvider = tupledArg.Item1;
                string tsqlConString = tupledArg.Item2;
                return LogTableOps.instance(dbProvider, tsqlConString);
            }
        }
    }
}
