/*
 * Supplies the function objects the data layer passes around for the current-services table. Each
 * SQL wrapper holds a table and, when invoked with unit, returns that table's SQL text paired with
 * its parameter names, ready for DBHelper.execReader to zip with argument values. Row-shaping
 * functions turn a DataRowCollection into one CurrentServiceDTO built from the first row, or into
 * a list of string pairs taken from the first two columns of every row. RowPairSequence builds
 * that pair list as a resumable state machine over the rows. The remaining functions look a
 * service up by a pair of strings and drop services that are Deleted or Stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Entities;
using CurrentServicesTable = BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable;

namespace Bootstrap
{
    internal static class CurrentServiceQueries
    {
        /// <summary>
        /// Table instances keyed by a pair of strings, produced by CurrentServiceInstanceFunc
        /// wrapped through Utils.memoize; it is set once in the static constructor and never
        /// reassigned.
        /// </summary>
        internal static readonly FSharpFunc<Tuple<string, string>, CurrentServicesTable.Table> MemoizedServiceTable;
        internal static int InitTrigger;

        static CurrentServiceQueries()
        {
            MemoizedServiceTable = Utils.memoize<Tuple<string, string>, CurrentServicesTable.Table>(new CurrentServicesTable.CurrentServiceTableOps.CurrentServiceInstanceFunc());
        }

        /// <summary>
        /// Invoke ignores its unit argument (execReader passes null) and returns the heartbeat
        /// update SQL with its parameter names; every *Sql class below has the same shape for its
        /// own statement.
        /// </summary>
        internal class UpdateHeartbeatSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal UpdateHeartbeatSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                // The caller's argument list must be as long as this parameter-name list, because
                // execReader pairs the two with List.zip, which throws when the lengths differ.
                return ServicesTable.sql.UpdateServiceHeartbeat;
            }
        }

        internal class UpdateGroupSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal UpdateGroupSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return ServicesTable.sql.UpdateServiceGroup;
            }
        }

        internal class UpdateServiceSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal UpdateServiceSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return ServicesTable.sql.UpdateService;
            }
        }

        internal class CountServiceSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal CountServiceSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return ServicesTable.sql.CountService;
            }
        }

        internal class InsertRowSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal InsertRowSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return ServicesTable.sql.InsertRow;
            }
        }

        internal class GetServiceSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal GetServiceSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return ServicesTable.sql.GetService;
            }
        }

        /// <summary>
        /// Builds the DTO from the first row only; execReader calls it only when at least one row
        /// exists, so rows[0] is present. Columns are read by position, so the SELECT behind it
        /// must return them in this order.
        /// </summary>
        internal class CurrentServiceMapper : FSharpFunc<DataRowCollection, CurrentServiceDTO>
        {
            internal CurrentServiceMapper()
            {
            }

            public override CurrentServiceDTO Invoke(DataRowCollection rows)
            {
                // Index 8 goes through ToString before Convert.ToInt32, so it may be stored as
                // text or as a number; a DBNull there becomes an empty string and the conversion
                // throws a FormatException. Index 7 is parsed from its string form by
                // Utils.toDateTime.
                object[] values = rows[0].ItemArray;
                return new CurrentServiceDTO(
                    Convert.ToInt32(values[0]),
                    values[1].ToString(),
                    values[2].ToString(),
                    values[3].ToString(),
                    DateTime.MaxValue,
                    values[5].ToString(),
                    values[6].ToString(),
                    Utils.toDateTime.Invoke(values[7].ToString()),
                    Convert.ToInt32(values[8].ToString()),
                    values[9].ToString(),
                    values[10].ToString(),
                    values[11].ToString(),
                    values[12].ToString());
            }
        }

        internal class DeleteRowByIdSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal DeleteRowByIdSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return ServicesTable.sql.DeleteRowByID;
            }
        }

        internal class GetDistinctHostsSql : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal GetDistinctHostsSql(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
            {
                return ServicesTable.sql.GetDistinctHosts;
            }
        }

        /// <summary>
        /// Creates a new enumerator over the rows each time it is invoked, so every enumeration of
        /// the resulting sequence starts again from the first row.
        /// </summary>
        internal class RowEnumeratorFactory : FSharpFunc<Unit, IEnumerator>
        {
            public DataRowCollection DataRows;

            internal RowEnumeratorFactory(DataRowCollection dataRows)
            {
                DataRows = dataRows;
            }

            public override IEnumerator Invoke(Unit unitVar)
            {
                return DataRows.GetEnumerator();
            }
        }

        internal class RowMoveNextFunc : FSharpFunc<IEnumerator, bool>
        {
            internal RowMoveNextFunc()
            {
            }

            public override bool Invoke(IEnumerator enumerator)
            {
                return enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Current is cast to DataRow, which holds because a DataRowCollection yields only DataRow
        /// objects.
        /// </summary>
        internal class RowCurrentFunc : FSharpFunc<IEnumerator, DataRow>
        {
            internal RowCurrentFunc()
            {
            }

            public override DataRow Invoke(IEnumerator enumerator)
            {
                return (DataRow)enumerator.Current;
            }
        }

        /// <summary>
        /// Lazy sequence of (column 0, column 1) string pairs over a row collection, driven by
        /// State: 0 not started, 2 enumerator just created, 3 a pair was just yielded, 4 finished.
        /// GenerateNext returns 1 after placing a pair in current and 0 at the end; the enumerator
        /// is disposed when state 4 is reached.
        /// </summary>
        internal sealed class RowPairSequence : GeneratedSequenceBase<Tuple<string, string>>
        {
            public DataRowCollection DataRows;
            public DataRow row;
            public IEnumerator<DataRow> enumerator;
            public int State;
            public Tuple<string, string> current;

            public RowPairSequence(DataRowCollection dataRows, DataRow row, IEnumerator<DataRow> enumerator, int state, Tuple<string, string> current)
            {
                DataRows = dataRows;
                this.row = row;
                this.enumerator = enumerator;
                State = state;
                this.current = current;
            }

            public override int GenerateNext(ref IEnumerable<Tuple<string, string>> next)
            {
                if (State != 4)
                {
                    // Entering with State 2 means an earlier call created the enumerator but never
                    // got its MoveNext result, so the sequence ends and the enumerator is disposed
                    // instead of resuming.
                    bool interrupted = State == 2;
                    if (State == 3)
                    {
                        // Resuming after a yield: the previous row is dropped before moving on to
                        // the next one.
                        row = null;
                    }
                    else if (!interrupted)
                    {
                        enumerator = RuntimeHelpers.EnumerateFromFunctions<IEnumerator, DataRow>(new RowEnumeratorFactory(DataRows), new RowMoveNextFunc(), new RowCurrentFunc()).GetEnumerator();
                        State = 2;
                    }
                    if (!interrupted && enumerator.MoveNext())
                    {
                        row = enumerator.Current;
                        State = 3;
                        // Each row needs at least two columns; DBNull values become empty strings.
                        current = new Tuple<string, string>(row.ItemArray[0].ToString(), row.ItemArray[1].ToString());
                        return 1;
                    }
                    State = 4;
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                    enumerator = null;
                }
                current = null;
                return 0;
            }

            public override void Close()
            {
                // Disposes only while enumeration is under way; in states 1 and 4 no live
                // enumerator is held.
                if (State != 1 && State != 4)
                {
                    State = 4;
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
                State = 4;
                current = null;
            }

            public override bool CheckClose
            {
                get { return State != 1 && State != 4; }
            }

            public override Tuple<string, string> LastGenerated
            {
                get { return current; }
            }

            /// <summary>
            /// Starts a new run from State 0 with no row or enumerator, so separate enumerations
            /// don't share progress.
            /// </summary>
            public override IEnumerator<Tuple<string, string>> GetFreshEnumerator()
            {
                return new RowPairSequence(DataRows, null, null, 0, null);
            }
        }

        internal class RowPairListFunc : FSharpFunc<DataRowCollection, FSharpList<Tuple<string, string>>>
        {
            internal RowPairListFunc()
            {
            }

            public override FSharpList<Tuple<string, string>> Invoke(DataRowCollection rows)
            {
                // ToList drains the sequence to its end, which reaches state 4 and disposes the
                // row enumerator before the list is returned; an empty collection gives an empty
                // list.
                return SeqModule.ToList<Tuple<string, string>>(new RowPairSequence(rows, null, null, 0, null));
            }
        }

        internal class ServiceLookupFunc : FSharpFunc<Tuple<string, string>, FSharpOption<CurrentServiceDTO>>
        {
            public CurrentServicesTable.Table ServicesTable;

            internal ServiceLookupFunc(CurrentServicesTable.Table servicesTable)
            {
                ServicesTable = servicesTable;
            }

            /// <summary>
            /// The pair is split into (admin URL, service name) and passed to GetService as two
            /// separate arguments.
            /// </summary>
            public override FSharpOption<CurrentServiceDTO> Invoke(Tuple<string, string> tupledArg)
            {
                string adminUrl = tupledArg.Item1;
                string svcName = tupledArg.Item2;
                return ServicesTable.GetService<string, string>(adminUrl, svcName);
            }
        }

        internal class HostStateFilter : FSharpFunc<CurrentServiceDTO, bool>
        {
            internal HostStateFilter()
            {
            }

            /// <summary>
            /// Keeps every service except those whose stat parses to Deleted or Stopped.
            /// </summary>
            public override bool Invoke(CurrentServiceDTO service)
            {
                // Enum.Parse is case-sensitive here. It throws ArgumentException when stat names
                // no HostState member and ArgumentNullException on null, and a numeric string
                // parses to that underlying value.
                HostState state = (HostState)Enum.Parse(typeof(HostState), service.stat);
                return state != HostState.Deleted && state != HostState.Stopped;
            }
        }
    }
}
