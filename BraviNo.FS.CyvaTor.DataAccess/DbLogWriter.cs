namespace BraviNo.FS.CyvaTor.DataAccess {
    /// <summary>
    /// A Helper to create an IWriter instance
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class DbLogWriter {
        /// <summary>
        /// Builds a writer that stores each message as a log row tagged with the given process name
        /// and id.
        /// </summary>
        public static BraviNo.FS.CyvaTor.Interfaces.IWriter writer(string procName, string dbProvider, string tsqlConString, int procId) {
            // The table comes from the memoized getInstance, so many writers created for the same
            // provider and connection string share one Table.
            BraviNo.FS.CyvaTor.DataAccess.LogTable.Table table = BraviNo.FS.CyvaTor.DataAccess.LogTable.LogTableOps.getInstance.Invoke(new System.Tuple<string, string>(dbProvider, tsqlConString));
            return new DbLogWriter.TableLogWriter(procName, procId, table);
        }
        [System.Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class TableLogWriter : BraviNo.FS.CyvaTor.Interfaces.IWriter {
            public string procName;
            public int procId;
            public BraviNo.FS.CyvaTor.DataAccess.LogTable.Table tbl;
            public TableLogWriter(string procName, int procId, BraviNo.FS.CyvaTor.DataAccess.LogTable.Table tbl) {
                this.procName = procName;
                this.procId = procId;
                this.tbl = tbl;
            }
            /// <summary>
            /// Every Write inserts one row synchronously through the shared Table; a database
            /// failure surfaces as an exception from this call.
            /// </summary>
            public void Write(string msg, BraviNo.FS.CyvaTor.Entities.LogLevel logLevel) {
                tbl.InsertRow<string>(procName, procId, logLevel, msg);
            }
        }
    }
}
