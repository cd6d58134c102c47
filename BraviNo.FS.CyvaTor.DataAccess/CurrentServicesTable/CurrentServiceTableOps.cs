namespace BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable {
    /// <summary>
    /// The implementation of the database functions exposed by ITable for CurrentServices.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class CurrentServiceTableOps {
        /// <summary>
        /// The function to initialize the database for CurrentServices
        /// </summary>
        /// <param name="dbProvider">The name of the IDB implementation to initialize</param>
        /// <param name="tsqlConString">If external database, then this accepts the connection string</param>
        /// <returns>Returns the CurrentServices table to perform a database operations on</returns>
        internal static Table instance(string dbProvider, string tsqlConString) {
            // The table name and both statement sets are passed so DBHelper can pick the SQLite
            // path or the external connection string, depending on the provider.
            return DBHelper.getTableInstance<ISqlStatements, Table>(dbProvider, DBHelper.hostDbPath, tsqlConString, new AnsiSqlStatement(), new TSqlStatement(), "CurrentServicesTable", new CurrentServiceTableOps.CurrentServiceInstanceFactory());
        }
        /// <summary>
        /// The function to return a singleton instance of database initialization function, so that it can be shared across.
        /// </summary>
        /// <returns>It returns a CurrentServices.Table instance by ensuring only one actually initializes the database for each implementation</returns>
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, string>, Table> getInstance {
            get {
                // Returns the shared memoized function, so callers with the same provider and
                // connection string always get the same CurrentServices Table.
                return Bootstrap.CurrentServiceQueries.MemoizedServiceTable;
            }
        }
        [System.Serializable]
        internal class CurrentServiceInstanceFactory : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<IDBManager, string, string, Table> {
            internal CurrentServiceInstanceFactory() {
            }
            public override Table Invoke(IDBManager db, string prov, string tableName) {
                return new Table(db, prov);
            }
        }
        [System.Serializable]
        internal class CurrentServiceInstanceFunc : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, string>, Table> {
            internal CurrentServiceInstanceFunc() {
            }
            /// <summary>
            /// Cache-miss path of the memoized lookup: unpacks the key and creates the
            /// CurrentServices Table for it.
            /// </summary>
            public override Table Invoke(System.Tuple<string, string> tupledArg) {
                string dbProvider = tupledArg.Item1;
                string tsqlConString = tupledArg.Item2;
                return CurrentServiceTableOps.instance(dbProvider, tsqlConString);
            }
        }
    }
}
