/*
 * Records exceptions in a service-error table and reads them back as ServiceErrorDTO arrays or
 * distinct name lists. The constructor chooses an ISqlStatements set by provider, ANSI for SQLite
 * and T-SQL with the table name otherwise, and each statement is a pair of SQL text and parameter
 * names. Writes pass through DBHelper.execNonQueryAsync with bare value lists, while reads call
 * db.GetDataTable and turn rows into results through the sequence types in
 * Bootstrap.ServiceErrorFunctions. Dates are sent to SQLite as formatted strings and to other
 * providers as DateTime values.
 */
using System;
using System.Linq;
using System.Data;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess.ServiceError
{
    [Serializable()]
    public class Table
    {

        internal IDBManager db = null;
        internal ISqlStatements sql = null;
        internal string dbProvider = null;

        internal Table(IDBManager db, string dbProvider, string tableName)
        {
            this.db = db;
            ISqlStatements ansiSql = new AnsiSqlStatement();
            ISqlStatements tSql = new TSqlStatement(tableName);
            // The ANSI set receives no table name, so under SQLite tableName never reaches the
            // statements.
            this.sql = SqlTypeProvider.isUsingSQLite(dbProvider) ? ansiSql : tSql;
            this.dbProvider = dbProvider;
        }

        /// <summary>
        /// Returns sqliteValue when the provider is SQLite, otherwise otherValue; callers build
        /// both values before the choice.
        /// </summary>
        internal object selectByDbProv(object sqliteValue, object otherValue)
        {
            return SqlTypeProvider.isUsingSQLite(dbProvider) ? sqliteValue : otherValue;
        }

        /// <summary>
        /// Wraps the factory in an F# function taking unit, so the statement is built when DBHelper
        /// invokes it rather than here.
        /// </summary>
        static FSharpFunc<Unit, Tuple<string, FSharpList<string>>> query(Func<Tuple<string, FSharpList<string>>> getStatement)
        {
            return FSharpFunc<Unit, Tuple<string, FSharpList<string>>>.FromConverter(_ => getStatement());
        }

        public void InsertRow(int maxRows, int hostProcId, Exception exc)
        {
            string excName = exc.GetType().Name;

            string methodName = "";
            bool isSyncMethod = false;
            // StackTrace is null for an exception that was never thrown; methodName then stays
            // empty and isSyncMethod false.
            if (exc.StackTrace != null)
            {
                try
                {
                    // IndexOf returns -1 when the marker is absent; methodName then stays empty
                    // and isSyncMethod false.
                    int startIndex = exc.StackTrace.IndexOf("SyncInvoke");
                    string extract = startIndex < 0 ? "" : exc.StackTrace.Substring(startIndex + "SyncInvoke".Length);
                    isSyncMethod = startIndex > 0;
                    // For a trace containing "SyncInvokeFoo(String x)", extract is "Foo(String
                    // x)..." and splitting on '(' leaves "Foo".
                    methodName = extract.Split('(')[0];
                    // An extract beginning "tem.Foo" becomes "System.Foo" once "Sys" is prepended.
                    if(methodName.StartsWith("tem."))
                        methodName = "Sys" + methodName;
                }
                catch (Exception)
                {
                    // Any parsing failure stores an empty name and a false sync flag.
                    isSyncMethod = false;
                    methodName = "";
                }
            }

            Tuple<string, FSharpList<string>> statement = sql.InsertRow;
            FSharpList<string> paramNames = statement.Item2;
            string sqlTemplate = statement.Item1;
            // SQLite receives text with milliseconds and offset, such as "yyyy-MM-dd
            // HH:mm:ss.fffK"; other providers receive the DateTime itself.
            object createdDate = selectByDbProv(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);

            // maxRows is inserted into placeholder {0} of the template, and the seven values must
            // stay in this order to line up with the statement's parameter names.
            DBHelper.execNonQueryAsync(db
                , query(() => Tuple.Create(string.Format(sqlTemplate, maxRows), paramNames))
                , ListModule.OfArray(new object[] { hostProcId, methodName, isSyncMethod, excName, exc.Message, exc.ToString(), createdDate }));
        }

        public ServiceErrorDTO[] GetDistinctMethods()
        {
            // Only the SQL text is used, with an empty argument list.
            FSharpOption<DataTable> result = db.GetDataTable(sql.GetDistinctMethods.Item1, FSharpList<Tuple<string, object>>.Empty);
            // A null option means no table came back; an empty or missing table gives an empty
            // array, never null.
            if (result != null)
            {
                DataTable dt = result.Value;
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return SeqModule.ToArray(new Bootstrap.ServiceErrorFunctions.DistinctMethodSequence(dt, null, null, 0, null));
            }
            return new ServiceErrorDTO[0];

        }

        public void DeleteAllRows()
        {
            DBHelper.execNonQueryAsync(db, query(() => sql.DeleteAllRows), FSharpList<object>.Empty);
        }


        public string[] GetDistinctExceptionTypes()
        {
            FSharpOption<DataTable> result = db.GetDataTable(sql.GetDistinctExceptionTypes.Item1, FSharpList<Tuple<string, object>>.Empty);
            if (result != null)
            {
                DataTable dt = result.Value;
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return SeqModule.ToArray(new Bootstrap.ServiceErrorFunctions.StringSequence(dt, null, null, 0, null));
            }
            return new string[0];
        }

        public ServiceErrorDTO[] GetRowsByDate(DateTime fromDate, DateTime toDate)
        {
            object fromValue = selectByDbProv(fromDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), fromDate);
            object toValue = selectByDbProv(toDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), toDate);
            Tuple<string, FSharpList<string>> statement = sql.GetRowsByDate;

            // List.zip pairs parameter names with values and throws if the counts differ; results
            // are then sorted in memory by createdDate, oldest first.
            return getRows(statement.Item1
            , ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { fromValue, toValue }))).OrderBy(m => m.createdDate.Ticks).ToArray();
        }

        public ServiceErrorDTO[] GetRowsByMethod(string methodName)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetRowsByMethod;

            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { methodName })));
        }

        public ServiceErrorDTO[] GetRowsByExceptionType(string excType)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetRowsByExceptionType;

            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { excType })));
        }

        public ServiceErrorDTO GetRowById(int id)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetRowById;

            // FirstOrDefault yields null when no row has this id.
            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { id }))).FirstOrDefault();
        }

        public ServiceErrorDTO[] GetRows()
        {
            Tuple<string, FSharpList<string>> statement = sql.GetRows;
            return this.getRows(statement.Item1, FSharpList<Tuple<string, object>>.Empty);
        }

        public void DeleteRowById(int id)
        {
            DBHelper.execNonQueryAsync(db, query(() => sql.DeleteRowById), ListModule.OfArray(new object[] { id }));
        }

        /// <summary>
        /// Columns are read by position (ServiceErrorFunctions.ServiceErrorDtoSequence).
        /// </summary>
        internal ServiceErrorDTO[] getRows(string sql, FSharpList<Tuple<string, object>> args)
        {
            // The query, lookup and conversion path shared by every row-returning read.
            FSharpOption<DataTable> result = db.GetDataTable(sql, args);
            if (result != null)
            {
                DataTable dt = result.Value;
                // Rows are converted only when the table exists and has at least one row.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return SeqModule.ToArray(new Bootstrap.ServiceErrorFunctions.ServiceErrorDtoSequence(dt, null, null, 0, null));
            }
            // Returns a new empty array rather than null, so callers can enumerate the result
            // without a check.
            return new ServiceErrorDTO[0];
        }
    }
}
