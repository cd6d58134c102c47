/*
 * Turns rows read from the message inspector's database into MessageInspectorDTO arrays and
 * integer sequences, and holds small function objects that supply SQL text. LoadMessages runs a
 * query through the table's db and, when a non-empty DataTable comes back, drains a
 * MessageInspectorDtoSequence into an array; otherwise it returns an empty array. Each of the
 * three sequence classes walks DataTable.Rows with a resumable state machine (0 not started, 2
 * enumerator just opened, 3 a row was yielded, 4 finished). Each machine is built over its own
 * trio of enumerator-factory, MoveNext and Current function objects. MemoizedTableFactory is
 * created once, in the static constructor, before any member of the class is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using BraviNo.FS.CyvaTor.Interfaces;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using BraviNo.FS.CyvaTor.DataAccess;
using System.IO;
using BraviNo.FS.CyvaTor.Common;

namespace Bootstrap
{
    internal static class MessageInspectorLoader
    {
        /// <summary>
        /// Produces a MessageInspector.Table from a three-string tuple; it is the tuple factory
        /// passed through Utils.memoize.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly FSharpFunc<Tuple<string, string, string>, BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table> MemoizedTableFactory;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int InitTrigger;
        /// <summary>
        /// Returns one DTO per row of the query result, all tagged with the given id; a missing
        /// result, a null table, a null row collection or zero rows all give an empty array rather
        /// than null, so callers can iterate without checks.
        /// </summary>
        internal static BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO[] LoadMessages(BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table x, int id, string sql, FSharpList<Tuple<string, object>> args)
        {
            // A None option is represented as null, which is why the next check compares the
            // option itself against null.
            FSharpOption<DataTable> result = x.db.GetDataTable(sql, args);
            if (result != null)
            {
                DataTable table = result.Value;
                bool hasRowCollection;
                // Null checks run in order (table, then Rows) so that table.Rows is never read
                // from a null table.
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<DataTable>(table, null))
                    hasRowCollection = !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<DataRowCollection>(table.Rows, null);
                else
                    hasRowCollection = false;
                bool hasRows;
                if (hasRowCollection)
                    hasRows = table.Rows.Count > 0;
                else
                    hasRows = false;
                if (hasRows)
                {
                    // The sequence starts in state 0 with no row, enumerator or current DTO;
                    // ToArray drives it to completion, which also disposes its row enumerator.
                    return SeqModule.ToArray<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO>(new MessageInspectorLoader.MessageInspectorDtoSequence(id, table, null, null, 0, null));
                }
            }
            return new BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO[0];
        }

        /// <summary>
        /// Runs once per application domain, before the first access to any static member, so
        /// MemoizedTableFactory is never observed as null.
        /// </summary>
        static MessageInspectorLoader()
        {
            MessageInspectorLoader.MemoizedTableFactory = BraviNo.FS.CyvaTor.Common.Utils.memoize<Tuple<string, string, string>, BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table>(new BraviNo.FS.CyvaTor.DataAccess.MessageInspector.MessageInspectorTableOps.MessageInspectorTupleFactory());
        }

        /// <summary>
        /// Chooses between two values by database provider: for example, with a provider that
        /// SqlTypeProvider.isUsingSQLite accepts, Invoke(a, b) returns a, and for any other
        /// provider it returns b.
        /// </summary>
        [Serializable]
        internal class DbDialectSelector : OptimizedClosures.FSharpFunc<object, object, object>
        {
            public string dbProvider;

            internal DbDialectSelector(string dbProvider)
            {
                this.dbProvider = dbProvider;
            }

            public override object Invoke(object ansi, object tSql)
            {
                if (SqlTypeProvider.isUsingSQLite(this.dbProvider))
                {
                    return ansi;
                }
                return tSql;
            }
        }

        /// <summary>
        /// Defers reading the row-count SQL and its string list until invoked, returning the tuple
        /// held in the table's sql object unchanged.
        /// </summary>
        [Serializable]
        internal class CountRowsQuery : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table SourceTable;

            internal CountRowsQuery(BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table x)
            {
                this.SourceTable = x;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return this.SourceTable.sql.CountRows;
            }
        }

        /// <summary>
        /// Builds SQL on demand by placing max into the {0} placeholder of sqlText; the string list
        /// is passed through untouched.
        /// </summary>
        [Serializable]
        internal class FormattedQuery : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public FSharpList<string> sqlParams;
            public string sqlText;
            public int max;

            internal FormattedQuery(FSharpList<string> sqlParams, string sqlText, int max)
            {
                this.sqlParams = sqlParams;
                this.sqlText = sqlText;
                this.max = max;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                // For example, sqlText "... LIMIT {0}" with max 50 yields "... LIMIT 50"; any
                // literal brace in sqlText must be doubled or string.Format throws
                // FormatException.
                return new Tuple<string, FSharpList<string>>(string.Format(this.sqlText, this.max), this.sqlParams);
            }
        }

        /// <summary>
        /// Opens a new non-generic enumerator over the captured row collection each time it is
        /// invoked, so each enumeration starts at the first row.
        /// </summary>
        internal class RowCollectionEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public DataRowCollection inputSequence;

            internal RowCollectionEnumeratorFactory(DataRowCollection inputSequence)
            {
                this.inputSequence = inputSequence;
            }

            public override IEnumerator Invoke(Unit unitVar)
            {
                return this.inputSequence.GetEnumerator();
            }
        }

        /// <summary>
        /// Advances the row enumerator; false ends the enumeration.
        /// </summary>
        [Serializable]
        internal class RowCollectionMoveNext : FSharpFunc<IEnumerator, bool>
        {
            internal RowCollectionMoveNext()
            {
            }

            public override bool Invoke(IEnumerator enumerator)
            {
                return enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Casts the enumerator's current item to DataRow, the only item type a DataRowCollection
        /// yields.
        /// </summary>
        [Serializable]
        internal class RowCollectionCurrent : FSharpFunc<IEnumerator, DataRow>
        {
            internal RowCollectionCurrent()
            {
            }

            public override DataRow Invoke(IEnumerator enumerator)
            {
                return (DataRow)enumerator.Current;
            }
        }

        /// <summary>
        /// Lazily yields the first column of each row of Data as an int, one row per GenerateNext
        /// call. A cell's text is converted with Convert.ToInt32, so a DBNull cell becomes an empty
        /// string and throws FormatException, as does any non-numeric text.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Closure)]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal sealed class ProcessIdSequence : GeneratedSequenceBase<int>
        {
            public DataTable Data;
            public DataRow row;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<DataRow> @enum;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int current;

            public ProcessIdSequence(DataTable dt, DataRow row, IEnumerator<DataRow> @enum, int pc, int current)
            {
                this.Data = dt;
                this.row = row;
                this.@enum = @enum;
                this.State = pc;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 when a value was produced in current and 0 when the sequence is exhausted.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<int> next)
            {
                // Maps the state to an offset: state 4 gives 2, state 3 gives 1, state 2 gives 0,
                // and state 0 gives -2.
                int index = this.State - 2;
                // Already finished: keep returning 0 without touching the enumerator.
                if (index == 2)
                {
                    this.current = 0;
                    return 0;
                }
                // Resuming after a yielded row: drop the previous row and go on to MoveNext on the
                // existing enumerator.
                if (index == 1)
                    this.row = null;
                else if (index != 0)
                {
                    // First call (state 0): open the row enumerator and mark the machine as
                    // holding it, so Close knows there is something to dispose.
                    this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, DataRow>(new MessageInspectorLoader.RowCollectionEnumeratorFactory(this.Data.Rows), new MessageInspectorLoader.RowCollectionMoveNext(), new MessageInspectorLoader.RowCollectionCurrent()).GetEnumerator();
                    this.State = 2;
                }
                // The offset-0 case (state 2 still set on entry) skips MoveNext and ends the
                // sequence.
                if (index != 0 && this.@enum.MoveNext())
                {
                    this.row = this.@enum.Current;
                    this.State = 3;
                    // For example, a first cell holding 42 is read as the text "42" and yields the
                    // int 42.
                    this.current = Convert.ToInt32(this.row.ItemArray[0].ToString());
                    return 1;
                }
                // Exhausted: dispose the enumerator, clear it and reset current so the finished
                // state holds no row data.
                this.State = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
                this.@enum = null;
                this.State = 4;
                this.current = 0;
                return 0;
            }

            /// <summary>
            /// Disposes the enumerator unless the state is 1 or 4, then marks the sequence finished
            /// and clears current; calling it again after finishing only resets the state.
            /// </summary>
            public override void Close()
            {
                int index = this.State - 1;
                if (index != 0 && index != 3)
                {
                    this.State = 4;
                    LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
                }
                this.State = 4;
                this.current = 0;
            }

            /// <summary>
            /// True for every state except 1 and 4, which tells the base class whether Close has
            /// work left to do.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    int index = this.State - 1;
                    return index != 0 && index != 3;
                }
            }

            public override int LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Each new enumeration restarts from state 0 over the same DataTable, independent of
            /// this instance's progress.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<int> GetFreshEnumerator()
            {
                return new MessageInspectorLoader.ProcessIdSequence(this.Data, null, null, 0, 0);
            }
        }

        /// <summary>
        /// Defers reading the SQL that deletes logs by host process id, returning the tuple from
        /// the table's sql object unchanged.
        /// </summary>
        [Serializable]
        internal class DeleteLogsQuery : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table SourceTable;

            internal DeleteLogsQuery(BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table x)
            {
                this.SourceTable = x;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return this.SourceTable.sql.DeleteLogsByHostProcessId;
            }
        }

        /// <summary>
        /// Enumerator trio used only by MessageInspectorDtoSequence; it behaves like the
        /// row-collection trio above.
        /// </summary>
        internal class DataRowEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public DataRowCollection inputSequence;

            internal DataRowEnumeratorFactory(DataRowCollection inputSequence)
            {
                this.inputSequence = inputSequence;
            }

            public override IEnumerator Invoke(Unit unitVar)
            {
                return this.inputSequence.GetEnumerator();
            }
        }

        [Serializable]
        internal class DataRowMoveNext : FSharpFunc<IEnumerator, bool>
        {
            internal DataRowMoveNext()
            {
            }

            public override bool Invoke(IEnumerator enumerator)
            {
                return enumerator.MoveNext();
            }
        }

        [Serializable]
        internal class DataRowCurrent : FSharpFunc<IEnumerator, DataRow>
        {
            internal DataRowCurrent()
            {
            }

            public override DataRow Invoke(IEnumerator enumerator)
            {
                return (DataRow)enumerator.Current;
            }
        }

        /// <summary>
        /// Yields a summary DTO per row without message text, stamped with id in the third
        /// constructor argument. Column 1 is the request flag and column 5 the message id; the
        /// remaining columns used depend on that flag.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Closure)]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal sealed class MessageInspectorDtoSequence : GeneratedSequenceBase<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO>
        {
            /// <summary>
            /// Copied into every DTO this sequence yields, and into every fresh enumerator.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int id;
            public DataTable SourceTable;
            public DataRow row;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<DataRow> @enum;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO current;

            public MessageInspectorDtoSequence(int id, DataTable dt, DataRow row, IEnumerator<DataRow> @enum, int pc, BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO current)
            {
                this.id = id;
                this.SourceTable = dt;
                this.row = row;
                this.@enum = @enum;
                this.State = pc;
                this.current = current;
            }

            /// <summary>
            /// Follows the same state transitions as ProcessIdSequence.GenerateNext, but yields a
            /// DTO in current instead of an int.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO> next)
            {
                int index = this.State - 2;
                if (index == 2)
                {
                    this.current = null;
                    return 0;
                }
                if (index == 1)
                    this.row = null;
                else if (index != 0)
                {
                    this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, DataRow>(new MessageInspectorLoader.DataRowEnumeratorFactory(this.SourceTable.Rows), new MessageInspectorLoader.DataRowMoveNext(), new MessageInspectorLoader.DataRowCurrent()).GetEnumerator();
                    this.State = 2;
                }
                if (index != 0 && this.@enum.MoveNext())
                {
                    this.row = this.@enum.Current;
                    this.State = 3;
                    // Convert.ToBoolean accepts "True" or "False" in any letter case, which is
                    // what a boolean cell gives through ToString; an empty or DBNull cell throws
                    // FormatException.
                    bool isRequest = Convert.ToBoolean(this.row.ItemArray[1].ToString());
                    string msgId = this.row.ItemArray[5].ToString();
                    // Requests keep action (column 3), target URL (column 4), created date (column
                    // 6, read through DBHelper.getDateValue) and method name (column 2), with
                    // isFault fixed to false.
                    if (isRequest)
                    {
                        string action = this.row.ItemArray[3].ToString();
                        string toUrl = this.row.ItemArray[4].ToString();
                        DateTime createdDate = DBHelper.getDateValue(this.row.ItemArray[6]);
                        string methodName = this.row.ItemArray[2].ToString();
                        // The first argument is -1 rather than a row value, and the message is an
                        // empty string; only MessageInspectorDtoRowSequence fills both from the
                        // row.
                        this.current = new BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO(-1, msgId, this.id, "", action, toUrl, isRequest, createdDate, methodName, false);
                    }
                    else
                    {
                        // Only responses are checked for a SOAP fault, using the text in column 0,
                        // which is used for nothing else here.
                        bool isFault = Utils.isSoapFault(this.row.ItemArray[0].ToString());
                        // Responses carry no action, URL or method name, and their date is the
                        // moment this row is enumerated, not a stored value.
                        this.current = new BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO(-1, msgId, this.id, "", "", "", isRequest, DateTime.Now, "", isFault);
                    }
                    return 1;
                }
                this.State = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
                this.@enum = null;
                this.State = 4;
                this.current = null;
                return 0;
            }

            /// <summary>
            /// Same disposal rule as ProcessIdSequence.Close: dispose unless the state is 1 or 4,
            /// then finish and clear current.
            /// </summary>
            public override void Close()
            {
                int index = this.State - 1;
                if (index != 0 && index != 3)
                {
                    this.State = 4;
                    LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
                }
                this.State = 4;
                this.current = null;
            }

            public override bool CheckClose
            {
                get
                {
                    int index = this.State - 1;
                    return index != 0 && index != 3;
                }
            }

            public override BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Restarts from state 0 over the same table and id.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO> GetFreshEnumerator()
            {
                return new MessageInspectorLoader.MessageInspectorDtoSequence(this.id, this.SourceTable, null, null, 0, null);
            }
        }

        /// <summary>
        /// Returns the DTO's isRequest flag, so it can act as a filter that keeps requests and
        /// drops responses.
        /// </summary>
        [Serializable]
        internal class IsRequestPredicate : FSharpFunc<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO, bool>
        {
            internal IsRequestPredicate()
            {
            }

            public override bool Invoke(BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO i)
            {
                return i.isRequest;
            }
        }

        /// <summary>
        /// Enumerator trio used only by MessageInspectorDtoRowSequence, the same in behavior as the
        /// other two trios.
        /// </summary>
        internal class DtoRowEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public DataRowCollection inputSequence;

            internal DtoRowEnumeratorFactory(DataRowCollection inputSequence)
            {
                this.inputSequence = inputSequence;
            }

            public override IEnumerator Invoke(Unit unitVar)
            {
                return this.inputSequence.GetEnumerator();
            }
        }

        [Serializable]
        internal class DtoRowMoveNext : FSharpFunc<IEnumerator, bool>
        {
            internal DtoRowMoveNext()
            {
            }

            public override bool Invoke(IEnumerator enumerator)
            {
                return enumerator.MoveNext();
            }
        }

        [Serializable]
        internal class DtoRowCurrent : FSharpFunc<IEnumerator, DataRow>
        {
            internal DtoRowCurrent() { }

            public override DataRow Invoke(IEnumerator enumerator)
            {
                return (DataRow)enumerator.Current;
            }
        }

        /// <summary>
        /// Yields a full DTO per row, with each field read from a fixed column position, so the
        /// query feeding it must return columns in this exact order: id, host process id, message,
        /// action, message id, request flag, URL, created date, method name.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Closure)]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal sealed class MessageInspectorDtoRowSequence : GeneratedSequenceBase<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO>
        {
            public DataTable SourceTable;
            public DataRow row;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<DataRow> @enum;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int State;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO current;

            public MessageInspectorDtoRowSequence(DataTable dt, DataRow row, IEnumerator<DataRow> @enum, int pc, BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO current)
            {
                this.SourceTable = dt;
                this.row = row;
                this.@enum = @enum;
                this.State = pc;
                this.current = current;
            }

            /// <summary>
            /// Same state machine as the other two sequences; only the per-row mapping differs.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO> next)
            {
                int index = this.State - 2;
                if (index == 2)
                {
                    this.current = null;
                    return 0;
                }
                if (index == 1)
                    this.row = null;
                else if (index != 0)
                {
                    this.@enum = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, DataRow>(new MessageInspectorLoader.DtoRowEnumeratorFactory(this.SourceTable.Rows), new MessageInspectorLoader.DtoRowMoveNext(), new MessageInspectorLoader.DtoRowCurrent()).GetEnumerator();
                    this.State = 2;
                }
                if (index != 0 && this.@enum.MoveNext())
                {
                    this.row = this.@enum.Current;
                    this.State = 3;
                    // Both numeric columns go through their text form, so DBNull or non-numeric
                    // text throws FormatException here.
                    int id = Convert.ToInt32(this.row.ItemArray[0].ToString());
                    int hostProcId = Convert.ToInt32(this.row.ItemArray[1].ToString());
                    string message = this.row.ItemArray[2].ToString();
                    string action = this.row.ItemArray[3].ToString();
                    string msgId = this.row.ItemArray[4].ToString();
                    bool isRequest = Convert.ToBoolean(this.row.ItemArray[5].ToString());
                    string toUrl = this.row.ItemArray[6].ToString();
                    DateTime createdDate = DBHelper.getDateValue(this.row.ItemArray[7]);
                    string methodName = this.row.ItemArray[8].ToString();
                    // Requests are never faults; for responses the stored message text decides.
                    bool isFault = isRequest ? false : Utils.isSoapFault(message);
                    // Unlike MessageInspectorDtoSequence, the id, host process id, message and
                    // date all come from the row itself.
                    this.current = new BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO(id, msgId, hostProcId, message, action, toUrl, isRequest, createdDate, methodName, isFault);
                    return 1;
                }
                this.State = 4;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
                this.@enum = null;
                this.State = 4;
                this.current = null;
                return 0;
            }

            /// <summary>
            /// Disposes the row enumerator unless the state is 1 or 4, then marks the sequence
            /// finished and clears current.
            /// </summary>
            public override void Close()
            {
                int index = this.State - 1;
                if (index != 0 && index != 3)
                {
                    this.State = 4;
                    LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<DataRow>>(this.@enum);
                }
                this.State = 4;
                this.current = null;
            }

            public override bool CheckClose
            {
                get
                {
                    int index = this.State - 1;
                    return index != 0 && index != 3;
                }
            }

            public override BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Starts a new pass from state 0 over the same table, without sharing the row or
            /// enumerator of this instance.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<BraviNo.FS.CyvaTor.DataAccess.MessageInspectorDTO> GetFreshEnumerator()
            {
                return new MessageInspectorLoader.MessageInspectorDtoRowSequence(this.SourceTable, null, null, 0, null);
            }
        }
    }
}
