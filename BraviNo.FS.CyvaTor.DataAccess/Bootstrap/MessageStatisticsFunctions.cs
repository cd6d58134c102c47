/*
 * Reads message statistics rows from a database table and turns them into DTOs, plus helpers that
 * compute request-to-response durations. GetMessageStatistics pairs the caller's parameter names
 * with the id and date range, runs the SQL through the table's db, and maps each returned row by
 * column position. The three row mappers read different column layouts: per-method counts, a short
 * id/method/dates form, and a full twelve-column form. TableFactoryCache memoises table creation,
 * so repeated calls with the same (dbProvider, tSqlConString, repoName) triple reuse one Table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DataAccess.MessageStatistics;

namespace Bootstrap
{
    /// <summary>
    /// Message statistics helpers. All Dates are processed as UTC dates.
    /// </summary>
    internal static class MessageStatisticsFunctions
    {
        /// <summary>
        /// The memoised 'factory' ctor func, keyed by (dbProvider, tSqlConString, repoName).
        /// </summary>
        internal static readonly FSharpFunc<Tuple<string, string, string>, Table> TableFactoryCache =
                Utils.memoize<Tuple<string, string, string>, Table>(new MessageStatisticsTableOps.TupledInstanceFactory());

        /// <summary>
        /// sqlParams is zipped with the values [id; fromDt; toDt] in that order, so it needs
        /// exactly three names matching them; List.zip throws when the lengths differ. A None
        /// result or an empty table yields an empty array rather than null.
        /// </summary>
        internal static MessageStatisticsDTO[] GetMessageStatistics(Table x, int id, object fromDt, object toDt, string sqlStatement, FSharpList<string> sqlParams, Unit unitVar0)
        {
            var paramValues = FSharpList<object>.Cons(id, FSharpList<object>.Cons(fromDt, FSharpList<object>.Cons(toDt, FSharpList<object>.Empty)));
            FSharpOption<DataTable> result = x.db.GetDataTable(sqlStatement, ListModule.Zip(sqlParams, paramValues));
            // An F# None option is represented as null, so this check is how an absent result is
            // detected.
            if (result != null)
            {
                DataTable dt = result.Value;
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    // Rows are read with the short id/method/dates layout, so only those fields of
                    // each DTO are meaningful.
                    return StatisticsDtoSequence(dt).ToArray();
                }
            }
            return new MessageStatisticsDTO[0];
        }

        /// <summary>
        /// A response date of DateTime.MinValue is treated as no response and gives 0. Otherwise,
        /// for example, a request at 10:00:00.000 and a response at 10:00:01.250 give 1250; a
        /// response dated before its request gives a negative value.
        /// </summary>
        internal static double ComputeDurationMs(DateTime respDate, DateTime reqDate)
        {
            if (respDate == DateTime.MinValue) return 0;

            return (respDate - reqDate).TotalMilliseconds;
        }

        internal static Tuple<string,double> ToMethodDuration(MessageStatisticsDTO m) =>
                                            new Tuple<string, double>(m.methodName, 
                                                                      ComputeDurationMs(m.respDate, m.reqDate));

        /// <summary>
        /// The method name must match exactly (ordinal, case-sensitive), otherwise 0. Summing this
        /// over every row therefore gives the total duration for a single method.
        /// </summary>
        internal static double SelectDurationForMethod(string methodName, string rowMethodName, double durationMs) => 
                                                    string.Equals(rowMethodName, methodName) ? durationMs: 0;

        /// <summary>
        /// Columns are read by position: 0 method name, 1 request count, 2 response count, 3 fault
        /// count. The sequence is lazy, so a DBNull count, which becomes empty text and fails
        /// Convert.ToInt32, throws only while it is being enumerated.
        /// </summary>
        internal static IEnumerable<MessageStatisticsCountsDTO> CountsDtoSequence(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                string methodName = row.ItemArray[0].ToString();
                int requestCount = Convert.ToInt32(row.ItemArray[1].ToString());
                int responseCount = Convert.ToInt32(row.ItemArray[2].ToString());
                int faultsCount = Convert.ToInt32(row.ItemArray[3].ToString());
                yield return new MessageStatisticsCountsDTO(methodName, requestCount, responseCount, faultsCount);
            }
        }

        /// <summary>
        /// Expects column 0 id, 1 method name, 2 request date, 3 response date.
        /// </summary>
        internal static IEnumerable<MessageStatisticsDTO> StatisticsDtoSequence(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                // Only id, method name and the two dates are read; the other fields get -1, empty
                // strings or false, so callers must not rely on them.
                DateTime reqDate = DBHelper.getDateValue(row.ItemArray[2]);
                DateTime respDate = DBHelper.getDateValue(row.ItemArray[3]);
                string methodName = row.ItemArray[1].ToString();
                int id = Convert.ToInt32(row.ItemArray[0].ToString());
                yield return new MessageStatisticsDTO(id, -1, "", "", "", "", -1L, reqDate, -1L, respDate, methodName, false);
            }
        }

        /// <summary>
        /// Expects twelve columns in a fixed order: id, host process id, action, message id, target
        /// URL, encoder, request size and date, response size and date, fault flag, then method
        /// name at index 11.
        /// </summary>
        internal static IEnumerable<MessageStatisticsDTO> FullStatisticsDtoSequence(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                int hostProcId = Convert.ToInt32(row.ItemArray[1].ToString());
                string action = row.ItemArray[2].ToString();
                string msgId = row.ItemArray[3].ToString();
                string toUrl = row.ItemArray[4].ToString();
                string encoder = row.ItemArray[5].ToString();
                long reqSize = Convert.ToInt64(row.ItemArray[6].ToString());
                DateTime reqDate = DBHelper.getDateValue(row.ItemArray[7]);
                long respSize = Convert.ToInt64(row.ItemArray[8].ToString());
                DateTime respDate = DBHelper.getDateValue(row.ItemArray[9]);
                object isFaultValue = row.ItemArray[10];
                bool isFault;
                // A null, empty or whitespace fault column maps to false; any other text must
                // parse as a boolean or Convert throws.
                if (isFaultValue != null && !string.IsNullOrEmpty(isFaultValue.ToString().Trim()))
                {
                    isFault = Convert.ToBoolean(isFaultValue.ToString());
                }
                else
                {
                    isFault = false;
                }
                string methodName = row.ItemArray[11].ToString();
                int id = Convert.ToInt32(row.ItemArray[0].ToString());
                yield return new MessageStatisticsDTO(id, hostProcId, action, msgId, toUrl, encoder,
                                                      reqSize, reqDate, respSize, respDate, methodName, isFault);
            }
        }
    }
}
