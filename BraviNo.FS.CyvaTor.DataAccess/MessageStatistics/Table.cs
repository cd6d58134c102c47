/*
 * Writes and queries message statistics rows through a database manager. It uses the ANSI
 * statement set for SQLite and a T-SQL set bound to the table name for other providers. Every date
 * bound for the database goes through selectByDbProv, so SQLite gets formatted text and other
 * providers get a DateTime. Most reads zip a statement's parameter names with the values, fetch a
 * DataTable and map its rows to a DTO array. GetAveMethodResponseTimesByDate also folds durations
 * per method into shares of the total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageStatistics
{
    [Serializable]
    public class Table
    {
        internal IDBManager db;
        internal ISqlStatements sql;
        private readonly string dbProvider;

        /// <summary>
        /// The statement set is chosen once here from the provider name. dbProvider is kept so that
        /// selectByDbProv can repeat the same SQLite test on every call. Only the T-SQL set
        /// receives tableName.
        /// </summary>
        internal Table(IDBManager db, string dbProvider, string tableName)
        {
            this.db = db;
            this.dbProvider = dbProvider;
            ISqlStatements ansi = new AnsiSqlStatement();
            ISqlStatements tsql = new TSqlStatement(tableName);
            sql = SqlTypeProvider.isUsingSQLite(dbProvider) ? ansi : tsql;
        }

        /// <summary>
        /// Picks the form a date parameter must take: SQLite gets the preformatted string text, any
        /// other provider gets the DateTime date. Both must describe the same moment.
        /// </summary>
        internal object selectByDbProv(string text, DateTime date)
        {
            return SqlTypeProvider.isUsingSQLite(dbProvider) ? (object)text : date;
        }

        /// save request
        public void SaveRequest(int maxRows, int hostProcId, string action, string msgId, string toUrl, string encoder, long reqSize, string methodName)
        {
            object dtNow = selectByDbProv(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            Tuple<string, FSharpList<string>> saveRequest = sql.SaveRequest;
            string SQL = saveRequest.Item1;

            int limit;
            // A non-positive maxRows falls back to the current row count from CountRows, or to 100
            // when the scalar comes back as None. For example, maxRows 0 with 250 rows stored
            // gives limit 250.
            if (maxRows <= 0)
            {
                FSharpOption<object> count = DBHelper.execScalar(db, FSharpFunc<Unit, Tuple<string, FSharpList<string>>>.FromConverter(_ => sql.CountRows), FSharpList<object>.Empty);
                if (count == null)
                    limit = 100;
                else
                    limit = Convert.ToInt32(count.Value);
            }
            else
            {
                limit = maxRows;
            }

            // This is the placeholder date in the provider's form: formatted DateTime.MinValue
            // text for SQLite, and DBHelper.sqlMinDate otherwise.
            object sqlMinDate = selectByDbProv(DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DBHelper.sqlMinDate);

            // The statement text is a format string whose {0} is replaced by limit, so the limit
            // goes into the SQL text itself rather than being passed as a parameter. The eleven
            // values are listed by position, so their order has to follow the names in
            // saveRequest.Item2.
            DBHelper.execNonQueryAsync(db, FSharpFunc<Unit, Tuple<string, FSharpList<string>>>.FromConverter(_ => Tuple.Create(string.Format(SQL, limit), saveRequest.Item2)), ListModule.OfArray(new object[] { hostProcId, action, msgId, toUrl, encoder, reqSize, dtNow, 0L, sqlMinDate, null, methodName }));
        }

        /// save response
        public void SaveResponse(string msgId, string encoder, long respSize, bool isFault)
        {
            object dtNow = selectByDbProv(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            // The values are positional (encoder, time, size, fault flag, then msgId), so they
            // must line up with the parameter names of sql.SaveResponse.
            DBHelper.execNonQueryAsync(db, FSharpFunc<Unit, Tuple<string, FSharpList<string>>>.FromConverter(_ => sql.SaveResponse), ListModule.OfArray(new object[] { encoder, dtNow, respSize, isFault, msgId }));
        }

        public MessageStatisticsCountsDTO[] GetMessageCounts(int pid)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetMessageCounts;
            string SQL = statement.Item1;
            FSharpList<string> PARAMS = statement.Item2;
            // ListModule.Zip throws when the two lists differ in length, so this statement must
            // declare exactly one parameter name. The same holds for each zipped call below.
            FSharpOption<DataTable> result = db.GetDataTable(SQL, ListModule.Zip(PARAMS, ListModule.OfArray(new object[] { pid })));
            if (result != null)
            {
                DataTable dt = result.Value;
                // A None result, a null table or zero rows all give an empty array, never null.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return Bootstrap.MessageStatisticsFunctions.CountsDtoSequence(dt).ToArray();
            }
            return new MessageStatisticsCountsDTO[0];
        }

        public MessageStatisticsDTO[] GetMessagesByMethodName(string methodName)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetMessagesByMethodName;
            string SQL = statement.Item1;
            FSharpList<string> PARAM = statement.Item2;
            return getRows(SQL, ListModule.Zip(PARAM, ListModule.OfArray(new object[] { methodName })));
        }

        public MessageStatisticsDTO[] GetResponseTimesByDate(int id, DateTime fromDate, DateTime toDate)
        {
            // Both bounds go through selectByDbProv, so SQLite receives text in the same format
            // the save methods write.
            object fromValue = selectByDbProv(fromDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), fromDate);
            object toValue = selectByDbProv(toDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), toDate);

            Tuple<string, FSharpList<string>> statement = sql.GetResponseTimesByDate;
            string SQL = statement.Item1;
            FSharpList<string> PARAM = statement.Item2;
            FSharpList<object> PARAM_VALS = ListModule.OfArray(new object[] { id, fromValue, toValue });
            return getRows(SQL, ListModule.Zip(PARAM, PARAM_VALS));
        }

        public Dictionary<string, double> GetAveMethodResponseTimesByDate(int id, DateTime fromDate, DateTime toDate)
        {
            object fromValue = selectByDbProv(fromDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), fromDate);
            object toValue = selectByDbProv(toDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), toDate);

            Tuple<string, FSharpList<string>> statement = sql.GetAveMethodResponseTimesByDate;
            string SQL = statement.Item1;
            FSharpList<string> PARAM = statement.Item2;

            // The rows come back as DTOs, are ordered by method name with an ordinal comparison,
            // and become (method name, duration) pairs.
            Tuple<string, double>[] durations = Bootstrap.MessageStatisticsFunctions.GetMessageStatistics(this, id, fromValue, toValue, SQL, PARAM, null)
                            .OrderBy(x => x.methodName, StringComparer.Ordinal)
                            .Select(Bootstrap.MessageStatisticsFunctions.ToMethodDuration)
                            .ToArray();

            // Durations are summed per method name, so repeated names add up: a:2, b:2, a:4 gives
            // a:6, b:2.
            var totals = new Dictionary<string, double>();
            foreach (Tuple<string, double> item in durations)
            {
                if (totals.ContainsKey(item.Item1))
                    totals[item.Item1] = totals[item.Item1] + item.Item2;
                else
                    totals.Add(item.Item1, item.Item2);
            }

            // Each total becomes its share of the grand sum: a:6, b:2 sums to 8 and gives a:0.75,
            // b:0.25. No rows give an empty dictionary, and if every duration is zero each share
            // is NaN.
            double SUM = totals.Values.Sum();
            var result = new Dictionary<string, double>();
            foreach (KeyValuePair<string, double> x in totals)
                result.Add(x.Key, x.Value / SUM);
            return result;
        }

        public MessageStatisticsDTO[] GetResponseTimesGreaterThanId(int hostid, int id, DateTime toDate)
        {
            // Only the upper date bound is converted; hostid, id and the date are paired by
            // position with the statement's three parameter names.
            object toValue = selectByDbProv(toDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), toDate);
            Tuple<string, FSharpList<string>> statement = sql.GetResponseTimesGreaterThanId;
            string SQL = statement.Item1;
            FSharpList<string> PARAM = statement.Item2;
            FSharpList<object> PARAM_VALS = ListModule.OfArray(new object[] { hostid, id, toValue });
            return getRows(SQL, ListModule.Zip(PARAM, PARAM_VALS));
        }

        /// Gets the messages belonging to the specified process id
        public MessageStatisticsDTO[] GetMessageStatByProcId(int hostid)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetResponseTimesByProcId;
            string SQL = statement.Item1;
            FSharpList<string> PARAM = statement.Item2;
            return getRows(SQL, ListModule.Zip(PARAM, ListModule.OfArray(new object[] { hostid })));
        }

        /// <summary>
        /// Maps the result rows to DTOs by column position (MessageStatisticsFunctions.FullStatisticsDtoSequence).
        /// </summary>
        internal MessageStatisticsDTO[] getRows(string sql, FSharpList<Tuple<string, object>> args)
        {
            // The same empty-array rule as in GetMessageCounts applies to every DTO query that
            // uses this helper.
            FSharpOption<DataTable> result = db.GetDataTable(sql, args);
            if (result != null)
            {
                DataTable dt = result.Value;
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return Bootstrap.MessageStatisticsFunctions.FullStatisticsDtoSequence(dt).ToArray();
            }
            return new MessageStatisticsDTO[0];
        }
    }
}
