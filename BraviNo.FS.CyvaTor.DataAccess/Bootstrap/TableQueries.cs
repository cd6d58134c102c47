/*
 * Adapts the RecentPaths and StoredServiceConfig tables to the data layer's F#-shaped calls. Each
 * query class is a unit-taking F# function that, when invoked, pulls one (SQL text, parameter
 * names) pair out of the table's sql record. A query object can therefore be built early and
 * resolved only when it runs. The DTO sequences go the other way, turning a filled DataTable into
 * DTOs row by row and reading columns by fixed position. The selector classes only pass a provider
 * name through to their shared base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.DataAccess;
using RecentPaths = BraviNo.FS.CyvaTor.DataAccess.RecentPaths;
using StoredServiceConfig = BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig;

namespace Bootstrap
{
    /// <summary>A table's statement, read from its sql record when the query runs (the getSql of DBHelper).</summary>
    [Serializable]
    internal class TableStatement<T> : FSharpFunc<Unit, Tuple<string, FSharpList<string>>>
    {
        /// <summary>
        /// The table whose sql record is read; it is kept as given and used again on every Invoke.
        /// </summary>
        readonly T table;
        /// <summary>
        /// Picks one statement from the table; each subclass supplies a lambda naming a different
        /// sql member.
        /// </summary>
        readonly Func<T, Tuple<string, FSharpList<string>>> statement;

        internal TableStatement(T table, Func<T, Tuple<string, FSharpList<string>>> statement)
        {
            this.table = table;
            this.statement = statement;
        }

        /// <summary>
        /// The unit argument carries nothing. The result is whatever the selector returns at this
        /// moment, so calling twice reads the record twice.
        /// </summary>
        public override Tuple<string, FSharpList<string>> Invoke(Unit unitVar0)
        {
            return statement(table);
        }
    }

    /// <summary>The rows of a DataTable, each mapped by column position.</summary>
    internal abstract class RowSequence<T> : IEnumerable<T>
    {
        readonly DataTable dt;

        protected RowSequence(DataTable dt)
        {
            this.dt = dt;
        }

        protected abstract T map(object[] columns);

        /// <summary>
        /// Lazy iterator: rows are read only while the caller enumerates, each new enumeration
        /// walks dt.Rows again from the first row, and an empty table yields nothing. ItemArray
        /// gives the values in column order, which is why map works by index.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (DataRow row in dt.Rows) yield return map(row.ItemArray);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal static class RecentPathsQueries
    {
        [Serializable]
        internal class RecentPathsSqlSelector : MessageInspectorLoader.DbDialectSelector
        {
            internal RecentPathsSqlSelector(string dbProvider) : base(dbProvider) { }
        }

        internal class RecentPathsDeleteLogsQuery : TableStatement<RecentPaths.Table>
        {
            internal RecentPathsDeleteLogsQuery(RecentPaths.Table x) : base(x, t => t.sql.DeleteLogsByPathAndMachineName) { }
        }

        internal class RecentPathsInsertRowQuery : TableStatement<RecentPaths.Table>
        {
            internal RecentPathsInsertRowQuery(RecentPaths.Table x) : base(x, t => t.sql.InsertRow) { }
        }

        /// <summary>Columns: 0 ID, 1 Path, 2 MachineName, 3 CreatedDate.</summary>
        internal sealed class RecentPathsDtoSequence : RowSequence<RecentPathsDTO>
        {
            internal RecentPathsDtoSequence(DataTable dt) : base(dt) { }

            protected override RecentPathsDTO map(object[] c)
            {
                // Column 0, the ID, is dropped, and a DBNull path or machine name becomes an empty
                // string through ToString. Example: the row {7, "logs", "HOST1", d} maps to
                // RecentPathsDTO("logs", "HOST1", getDateValue(d)).
                return new RecentPathsDTO(c[1].ToString(), c[2].ToString(), DBHelper.getDateValue(c[3]));
            }
        }
    }

    internal static class StoredServiceConfigQueries
    {
        [Serializable]
        internal class SqlStatementSelector : MessageInspectorLoader.DbDialectSelector
        {
            internal SqlStatementSelector(string dbProvider) : base(dbProvider) { }
        }

        internal class DeleteByIdQuery : TableStatement<StoredServiceConfig.Table>
        {
            internal DeleteByIdQuery(StoredServiceConfig.Table x) : base(x, t => t.sql.DeleteByID) { }
        }

        internal class InsertRowQuery : TableStatement<StoredServiceConfig.Table>
        {
            internal InsertRowQuery(StoredServiceConfig.Table x) : base(x, t => t.sql.InsertRow) { }
        }

        internal class UpdateRowQuery : TableStatement<StoredServiceConfig.Table>
        {
            internal UpdateRowQuery(StoredServiceConfig.Table x) : base(x, t => t.sql.UpdateRow) { }
        }

        /// <summary>Columns: 0 ID, 1 ServiceName, 2 ServiceVersion, 3 ServiceAssemblyQualifiedName, 4 ConfigContent, 5 Description, 6 SavedBy, 7 CreatedDate, 8 UpdatedDate.</summary>
        internal sealed class StoredServiceConfigDtoSequence : RowSequence<StoredServiceConfigDTO>
        {
            internal StoredServiceConfigDtoSequence(DataTable dt) : base(dt) { }

            protected override StoredServiceConfigDTO map(object[] c)
            {
                // The ID is parsed from its text form, so it must be a non-null integer value. A
                // DBNull ID turns into an empty string, and Convert.ToInt32 then throws
                // FormatException. Both dates go through DBHelper.getDateValue.
                return new StoredServiceConfigDTO(Convert.ToInt32(c[0].ToString()), c[1].ToString(), c[2].ToString(), c[3].ToString(),
                    c[4].ToString(), c[5].ToString(), c[6].ToString(), DBHelper.getDateValue(c[7]), DBHelper.getDateValue(c[8]));
            }
        }
    }
}
