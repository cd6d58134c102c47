/*
 * Provides F# function objects and two lazy sequences for log-table data access. A static
 * constructor builds one shared factory, keyed by a pair of strings, that produces LogTable.Table
 * instances through Utils.memoize. Small closures choose between two SQL texts based on the
 * provider, or hand back a prepared statement from a table's sql record. The two sequences walk a
 * DataTable's rows on demand: one yields the integer in each row's first column, and the other
 * turns each row into a LogDTO. Each sequence creates its row enumerator on the first GenerateNext
 * call and disposes it when the rows run out or the consumer stops early.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using Microsoft.FSharp.Collections;

namespace Bootstrap {
    internal static class LogTableSupport {
        /// <summary>
        /// Built once in the static constructor, so every caller that reads this field shares the
        /// same function object and whatever state memoize keeps for it.
        /// </summary>
        internal static readonly Microsoft.FSharp.Core.FSharpFunc<System.Tuple<string, string>, BraviNo.FS.CyvaTor.DataAccess.LogTable.Table> MemoizedInstanceFactory;
        internal static int InitTrigger;
        static LogTableSupport() {
            MemoizedInstanceFactory = BraviNo.FS.CyvaTor.Common.Utils.memoize<System.Tuple<string, string>, BraviNo.FS.CyvaTor.DataAccess.LogTable.Table>(new BraviNo.FS.CyvaTor.DataAccess.LogTable.LogTableOps.LogTableInstanceFunc());
        }
        [System.Serializable]
        internal class SqliteStatementSelector : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, object, object> {
            public string dbProvider;
            internal SqliteStatementSelector(string dbProvider) {
                this.dbProvider = dbProvider;
            }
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
        /// <summary>
        /// This factory, RowMoveNextFunc and RowCurrentFunc are passed together to
        /// EnumerateFromFunctions, which turns the non-generic DataRowCollection into an
        /// IEnumerable of DataRow. The factory calls GetEnumerator again on every invocation.
        /// </summary>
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
                // Elements of a DataRowCollection are DataRows, so this cast matches the
                // collection this function is paired with.
                return (System.Data.DataRow)enumerator.Current;
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class ProcessIdSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<int> {
            public System.Data.DataTable dt;
            public System.Data.DataRow row;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Collections.Generic.IEnumerator<System.Data.DataRow> @enum;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int pc;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int current;
            public ProcessIdSequence(System.Data.DataTable dt, System.Data.DataRow row, System.Collections.Generic.IEnumerator<System.Data.DataRow> @enum, int pc, int current) {
                this.dt = dt;
                this.row = row;
                this.@enum = @enum;
                this.pc = pc;
                this.current = current;
            }
            /// <summary>
            /// Returns 1 when current holds a new value and 0 when the sequence is done. The next
            /// parameter is never assigned. Trace for first-column values "7" and "9": call 1
            /// creates the enumerator, yields 7 and sets pc to 3; call 2 clears row and yields 9;
            /// call 3 finds no row, disposes and returns 0; any later call returns 0 at the top.
            /// </summary>
            public override int GenerateNext(ref System.Collections.Generic.IEnumerable<int> next) {
                if (pc == 4) {
                    current = 0;
                    return 0;
                }
                if (pc != 2) {
                    if (pc == 3) {
                        row = null;
                    } else {
                        // The enumerator is created lazily here, on the first step, so building
                        // the sequence object does not touch dt.Rows.
                        @enum = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.EnumerateFromFunctions<System.Collections.IEnumerator, System.Data.DataRow>(new LogTableSupport.RowEnumeratorFactory(dt.Rows), new LogTableSupport.RowMoveNextFunc(), new LogTableSupport.RowCurrentFunc()).GetEnumerator();
                        pc = 2;
                    }
                    // A pc of 2 on entry skips this block and goes straight to finishing. A normal
                    // step never leaves pc at 2, because MoveNext runs in the same call that sets
                    // it.
                    if (@enum.MoveNext()) {
                        row = @enum.Current;
                        pc = 3;
                        // The value is parsed from its string form. DBNull produces an empty
                        // string and throws FormatException, text such as "12.5" also fails, and
                        // numbers outside the int range throw OverflowException.
                        current = System.Convert.ToInt32(row.ItemArray[0].ToString());
                        return 1;
                    }
                }
                pc = 4;
                // Disposing before returning 0 releases the enumerator as soon as the rows run
                // out. Nulling it afterwards, together with pc 4, keeps Close from disposing it a
                // second time.
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<System.Data.DataRow>>(@enum);
                @enum = null;
                current = 0;
                return 0;
            }
            /// <summary>
            /// Runs when a consumer stops before the end, for example by breaking out of a foreach.
            /// The enumerator is disposed only when pc shows it may still be live.
            /// </summary>
            public override void Close() {
                if (pc != 1 && pc != 4) {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<System.Data.DataRow>>(@enum);
                }
                pc = 4;
                current = 0;
            }
            /// <summary>
            /// Tells the base class whether Close still has work to do. This is false before any
            /// enumerator could exist and after finishing.
            /// </summary>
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
                return new LogTableSupport.ProcessIdSequence(dt, null, null, 0, 0);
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
        /// <summary>
        /// The same three-part adapter as above, feeding LogDtoSequence. It returns a new
        /// enumerator over the row collection each time it is invoked.
        /// </summary>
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
            /// <summary>
            /// Returns 1 with current set to a new LogDTO, or 0 once the rows are exhausted. A row
            /// that fails to convert throws out of this call with pc already set to 3.
            /// </summary>
            public override int GenerateNext(ref System.Collections.Generic.IEnumerable<BraviNo.FS.CyvaTor.DataAccess.LogDTO> next) {
                if (pc == 4) {
                    current = null;
                    return 0;
                }
                if (pc != 2) {
                    if (pc == 3) {
                        row = null;
                    } else {
                        @enum = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.EnumerateFromFunctions<System.Collections.IEnumerator, System.Data.DataRow>(new LogTableSupport.LogRowEnumeratorFactory(dt.Rows), new LogTableSupport.LogRowMoveNextFunc(), new LogTableSupport.LogRowCurrentFunc()).GetEnumerator();
                        pc = 2;
                    }
                    // Columns are read by position, not by name: 0 id, 1 process id, 2 level, 3
                    // message, 4 timestamp, 5 process name, 6 domain name. The select
                    // that fills this table must keep that column order.
                    if (@enum.MoveNext()) {
                        row = @enum.Current;
                        pc = 3;
                        int id = System.Convert.ToInt32(row.ItemArray[0].ToString());
                        int processId = System.Convert.ToInt32(row.ItemArray[1].ToString());
                        // The level text must be a case-sensitive LogLevel member name or a
                        // numeric string; an unknown name throws ArgumentException. A numeric
                        // string parses even when no member has that value.
                        BraviNo.FS.CyvaTor.Entities.LogLevel level = (BraviNo.FS.CyvaTor.Entities.LogLevel)System.Enum.Parse(typeof(BraviNo.FS.CyvaTor.Entities.LogLevel), row.ItemArray[2].ToString());
                        string processName = row.ItemArray[5].ToString();
                        string message = row.ItemArray[3].ToString();
                        // Column 4 is converted by DBHelper.getDateValue, whose handling of null
                        // or unexpected types is defined there.
                        System.DateTime loggedAt = BraviNo.FS.CyvaTor.DataAccess.DBHelper.getDateValue(row.ItemArray[4]);
                        // The constructor's argument order differs from the column order: id,
                        // process name (column 5), process id (column 1), level, message,
                        // timestamp, then domain name (column 6).
                        current = new BraviNo.FS.CyvaTor.DataAccess.LogDTO(id, processName, processId, level, message, loggedAt, row.ItemArray[6].ToString());
                        return 1;
                    }
                }
                pc = 4;
                // Disposing here and clearing the field mirrors the integer sequence, so a later
                // Close at pc 4 does nothing.
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<System.Data.DataRow>>(@enum);
                @enum = null;
                current = null;
                return 0;
            }
            /// <summary>
            /// Stops an unfinished enumeration, disposing the row enumerator unless it was never
            /// created or was already released.
            /// </summary>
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
                // Starts a fresh state machine over the same table, so each foreach re-reads the
                // rows and builds new LogDTO objects.
                return new LogTableSupport.LogDtoSequence(dt, null, null, 0, null);
            }
        }
    }
}
