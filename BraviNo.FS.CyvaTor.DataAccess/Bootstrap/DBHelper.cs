using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using Microsoft.FSharp.Collections;

namespace Bootstrap {
    internal static class Startup {
        internal static readonly Microsoft.FSharp.Core.FSharpFunc<string, string> TimestampFormatter;
        internal static readonly BraviNo.FS.CyvaTor.Interfaces.IWriter PrimaryWriter;
        internal static readonly BraviNo.FS.CyvaTor.Interfaces.IWriter SecondaryWriter;
        internal static readonly Microsoft.FSharp.Collections.FSharpList<BraviNo.FS.CyvaTor.Interfaces.IWriter> DefaultWriters;
        internal static int InitializationState;
        static Startup() {
            // The application logger is created lazily: the factory runs only on first access of
            // the instance, not here.
            BraviNo.FS.CyvaTor.DataAccess.Logger.AppLogger._instance = Microsoft.FSharp.Control.LazyExtensions.Create<BraviNo.FS.CyvaTor.DataAccess.Logger.AppLogger>(new BraviNo.FS.CyvaTor.DataAccess.Logger.AppLoggerFactory());
            BraviNo.FS.CyvaTor.DataAccess.Logger.AppLogger.InitializationState = 2;
            // The start time is captured once at type initialization and fixed into the formatter
            // for the life of the process.
            System.DateTime startTime = System.DateTime.Now;
            TimestampFormatter = new BraviNo.FS.CyvaTor.DataAccess.Logger.DateFormatter(startTime);
            PrimaryWriter = new BraviNo.FS.CyvaTor.DataAccess.Logger.TraceWriter();
            SecondaryWriter = new BraviNo.FS.CyvaTor.DataAccess.Logger.NullWriter();
            // The default writer list holds only the diagnostics trace writer.
            DefaultWriters = Microsoft.FSharp.Collections.FSharpList<BraviNo.FS.CyvaTor.Interfaces.IWriter>.Cons(BraviNo.FS.CyvaTor.DataAccess.Logger.diagnosticsTraceWriter, Microsoft.FSharp.Collections.FSharpList<BraviNo.FS.CyvaTor.Interfaces.IWriter>.Empty);
        }
    }
}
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
namespace BraviNo.FS.CyvaTor.DataAccess.LogTable {
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class LogTableOps {
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, string>, Table> getInstance {
            get {
                return Bootstrap.LogTableSupport.MemoizedInstanceFactory;
            }
        }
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
        internal partial class LogTableInstanceFactory : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<IDBManager, string, string, Table> {
            internal LogTableInstanceFactory() {
            }
            public override Table Invoke(IDBManager db, string prov, string repo) {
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
namespace Bootstrap {
    internal static class LogTableSupport {
        internal static readonly Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, string>, BraviNo.FS.CyvaTor.DataAccess.LogTable.Table> MemoizedInstanceFactory;
        internal static int LookupCounter;
        static LogTableSupport() {
            // The factory is wrapped once in memoize, so every call with the same (provider,
            // connection string) pair returns the same Table and the table setup runs only once
            // per pair; a different pair produces a separate instance.
            MemoizedInstanceFactory = BraviNo.FS.CyvaTor.Common.Utils.memoize<System.Tuple<string, string>, BraviNo.FS.CyvaTor.DataAccess.LogTable.Table>(new BraviNo.FS.CyvaTor.DataAccess.LogTable.LogTableOps.LogTableInstanceFunc());
        }
        [System.Serializable]
        internal class SqliteStatementSelector : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, object, object> {
            public string dbProvider;
            internal SqliteStatementSelector(string dbProvider) {
                this.dbProvider = dbProvider;
            }
            /// <summary>
            /// Arguments are chosen by provider: the ANSI variant for SQLite, the T-SQL variant for
            /// any other provider.
            /// </summary>
            public override object Invoke(object ansi, object tSql) {
                if (BraviNo.FS.CyvaTor.DataAccess.SqlTypeProvider.isUsingSQLite(dbProvider)) {
                    return ansi;
                }
                return tSql;
            }
        }
        [System.Serializable]
        internal class InsertRowStatementFunc : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>> {
            public BraviNo.FS.CyvaTor.DataAccess.LogTable.Table x;
            internal InsertRowStatementFunc(BraviNo.FS.CyvaTor.DataAccess.LogTable.Table x) {
                this.x = x;
            }
            public override System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>> Invoke(Microsoft.FSharp.Core.Unit unitVar0) {
                return x.sql.InsertRow;
            }
        }
        internal class RowEnumeratorFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Collections.IEnumerator> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Data.DataRowCollection inputSequence;
            internal RowEnumeratorFactory(System.Data.DataRowCollection inputSequence) {
                this.inputSequence = inputSequence;
            }
            public override System.Collections.IEnumerator Invoke(Microsoft.FSharp.Core.Unit unitVar) {
                return inputSequence.GetEnumerator();
            }
        }
        [System.Serializable]
        internal class RowMoveNextFunc : Microsoft.FSharp.Core.FSharpFunc<System.Collections.IEnumerator, bool> {
            internal RowMoveNextFunc() {
            }
            public override bool Invoke(System.Collections.IEnumerator enumerator) {
                return enumerator.MoveNext();
            }
        }
        [System.Serializable]
        internal class RowCurrentFunc : Microsoft.FSharp.Core.FSharpFunc<System.Collections.IEnumerator, System.Data.DataRow> {
            internal RowCurrentFunc() {
            }
            public override System.Data.DataRow Invoke(System.Collections.IEnumerator enumerator) {
                return (System.Data.DataRow)enumerator.Current;
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class RowIdSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<int> {
            public System.Data.DataTable dt;
            public System.Data.DataRow row;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Collections.Generic.IEnumerator<System.Data.DataRow> @enum;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int pc;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int current;
            public RowIdSequence(System.Data.DataTable dt, System.Data.DataRow row, System.Collections.Generic.IEnumerator<System.Data.DataRow> @enum, int pc, int current) {
                this.dt = dt;
                this.row = row;
                this.@enum = @enum;
                this.pc = pc;
                this.current = current;
            }
            public override int GenerateNext(ref System.Collections.Generic.IEnumerable<int> next) {
                // The state machine uses pc values 0 (not started), 2 (enumerator open), 3 (a row
                // was just yielded) and 4 (finished); 1 is never assigned here but is treated as
                // "nothing to dispose" by Close and CheckClose.
                if (pc == 4) {
                    current = 0;
                    return 0;
                }
                // From pc 0 the row enumerator is created once; from pc 3 the previous row is
                // dropped and enumeration continues from the same enumerator, so each row is read
                // exactly once.
                if (pc != 2) {
                    if (pc == 3) {
                        row = null;
                    } else {
                        System.Data.DataRowCollection rows = dt.Rows;
                        @enum = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.EnumerateFromFunctions<System.Collections.IEnumerator, System.Data.DataRow>(new LogTableSupport.RowEnumeratorFactory(rows), new LogTableSupport.RowMoveNextFunc(), new LogTableSupport.RowCurrentFunc()).GetEnumerator();
                        pc = 2;
                    }
                    if (@enum.MoveNext()) {
                        row = @enum.Current;
                        pc = 3;
                        // The id is taken from the first column by its string form, so any numeric
                        // type the provider returns (for example a long 42 from SQLite) becomes
                        // the int 42; a null or non-numeric value throws here and ends the
                        // enumeration with an exception.
                        current = System.Convert.ToInt32(row.ItemArray[0].ToString());
                        return 1;
                    }
                }
                // Reached when the rows are exhausted: the enumerator is disposed and cleared
                // before returning 0, so a later call hits the pc 4 branch and keeps returning 0
                // without touching the disposed enumerator.
                pc = 4;
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<System.Data.DataRow>>(@enum);
                @enum = null;
                current = 0;
                return 0;
            }
            public override void Close() {
                // Only an opened enumerator is disposed; in state 0 or 4 there is nothing live, so
                // Close can be called repeatedly or before the first MoveNext.
                if (pc != 1 && pc != 4) {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<System.Data.DataRow>>(@enum);
                }
                pc = 4;
                current = 0;
            }
            public override bool CheckClose {
                get {
                    return pc != 1 && pc != 4;
                }
            }
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public override int LastGenerated {
                get {
                    return current;
                }
            }
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public override System.Collections.Generic.IEnumerator<int> GetFreshEnumerator() {
                return new LogTableSupport.RowIdSequence(dt, null, null, 0, 0);
            }
        }
        [System.Serializable]
        internal class DeleteByHostProcessStatementFunc : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>> {
            public BraviNo.FS.CyvaTor.DataAccess.LogTable.Table x;
            internal DeleteByHostProcessStatementFunc(BraviNo.FS.CyvaTor.DataAccess.LogTable.Table x) {
                this.x = x;
            }
            public override System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>> Invoke(Microsoft.FSharp.Core.Unit unitVar0) {
                return x.sql.DeleteLogsByHostProcessId;
            }
        }
        [System.Serializable]
        internal class DeleteAllStatementFunc : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>> {
            public BraviNo.FS.CyvaTor.DataAccess.LogTable.Table x;
            internal DeleteAllStatementFunc(BraviNo.FS.CyvaTor.DataAccess.LogTable.Table x) {
                this.x = x;
            }
            public override System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>> Invoke(Microsoft.FSharp.Core.Unit unitVar0) {
                return x.sql.DeleteAllLogs;
            }
        }
        internal class LogRowEnumeratorFactory : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Collections.IEnumerator> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Data.DataRowCollection inputSequence;
            internal LogRowEnumeratorFactory(System.Data.DataRowCollection inputSequence) {
                this.inputSequence = inputSequence;
            }
            public override System.Collections.IEnumerator Invoke(Microsoft.FSharp.Core.Unit unitVar) {
                return inputSequence.GetEnumerator();
            }
        }
        [System.Serializable]
        internal class LogRowMoveNextFunc : Microsoft.FSharp.Core.FSharpFunc<System.Collections.IEnumerator, bool> {
            internal LogRowMoveNextFunc() {
            }
            public override bool Invoke(System.Collections.IEnumerator enumerator) {
                return enumerator.MoveNext();
            }
        }
        [System.Serializable]
        internal class LogRowCurrentFunc : Microsoft.FSharp.Core.FSharpFunc<System.Collections.IEnumerator, System.Data.DataRow> {
            internal LogRowCurrentFunc() {
            }
            public override System.Data.DataRow Invoke(System.Collections.IEnumerator enumerator) {
                return (System.Data.DataRow)enumerator.Current;
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class LogDtoSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<BraviNo.FS.CyvaTor.DataAccess.LogDTO> {
            public System.Data.DataTable dt;
            public System.Data.DataRow row;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Collections.Generic.IEnumerator<System.Data.DataRow> @enum;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int pc;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public BraviNo.FS.CyvaTor.DataAccess.LogDTO current;
            public LogDtoSequence(System.Data.DataTable dt, System.Data.DataRow row, System.Collections.Generic.IEnumerator<System.Data.DataRow> @enum, int pc, BraviNo.FS.CyvaTor.DataAccess.LogDTO current) {
                this.dt = dt;
                this.row = row;
                this.@enum = @enum;
                this.pc = pc;
                this.current = current;
            }
            public override int GenerateNext(ref System.Collections.Generic.IEnumerable<BraviNo.FS.CyvaTor.DataAccess.LogDTO> next) {
                if (pc == 4) {
                    current = null;
                    return 0;
                }
                if (pc != 2) {
                    if (pc == 3) {
                        row = null;
                    } else {
                        System.Data.DataRowCollection rows = dt.Rows;
                        @enum = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.EnumerateFromFunctions<System.Collections.IEnumerator, System.Data.DataRow>(new LogTableSupport.LogRowEnumeratorFactory(rows), new LogTableSupport.LogRowMoveNextFunc(), new LogTableSupport.LogRowCurrentFunc()).GetEnumerator();
                        pc = 2;
                    }
                    // Columns are read by position, not by name: 0 id, 1 process id, 2 level, 3
                    // message, 4 timestamp, 5 process name, 6 the last LogDTO argument. The select
                    // that fills this table must keep that column order.
                    if (@enum.MoveNext()) {
                        row = @enum.Current;
                        pc = 3;
                        int id = System.Convert.ToInt32(row.ItemArray[0].ToString());
                        int processId = System.Convert.ToInt32(row.ItemArray[1].ToString());
                        // The level column is parsed by enum name or numeric text, so "Error" or
                        // its underlying number both map to LogLevel; an unknown name throws
                        // ArgumentException.
                        BraviNo.FS.CyvaTor.Entities.LogLevel level = (BraviNo.FS.CyvaTor.Entities.LogLevel)System.Enum.Parse(typeof(BraviNo.FS.CyvaTor.Entities.LogLevel), row.ItemArray[2].ToString());
                        string processName = row.ItemArray[5].ToString();
                        string message = row.ItemArray[3].ToString();
                        // The timestamp goes through DBHelper.getDateValue rather than a direct
                        // cast because the stored value's type depends on the provider.
                        System.DateTime loggedAt = BraviNo.FS.CyvaTor.DataAccess.DBHelper.getDateValue(row.ItemArray[4]);
                        current = new BraviNo.FS.CyvaTor.DataAccess.LogDTO(id, processName, processId, level, message, loggedAt, row.ItemArray[6].ToString());
                        return 1;
                    }
                }
                // End of rows: dispose the enumerator and clear current, so LastGenerated yields
                // null once the sequence is finished.
                pc = 4;
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<System.Data.DataRow>>(@enum);
                @enum = null;
                current = null;
                return 0;
            }
            public override void Close() {
                if (pc != 1 && pc != 4) {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<System.Data.DataRow>>(@enum);
                }
                pc = 4;
                current = null;
            }
            public override bool CheckClose {
                get {
                    return pc != 1 && pc != 4;
                }
            }
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public override BraviNo.FS.CyvaTor.DataAccess.LogDTO LastGenerated {
                get {
                    return current;
                }
            }
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public override System.Collections.Generic.IEnumerator<BraviNo.FS.CyvaTor.DataAccess.LogDTO> GetFreshEnumerator() {
                return new LogTableSupport.LogDtoSequence(dt, null, null, 0, null);
            }
        }
    }
}
namespace BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable {
    /// <summary>
    /// The implementation of the database functions exposed by ITable for CurrentServices.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class CurrentServiceTableOps {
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
        internal partial class CurrentServiceInstanceFactory : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<IDBManager, string, string, Table> {
            internal CurrentServiceInstanceFactory() {
            }
            public override Table Invoke(IDBManager db, string prov, string repo) {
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
