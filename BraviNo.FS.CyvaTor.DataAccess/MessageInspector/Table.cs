/*
 * Reads and writes message-inspection rows for one table. The constructor picks the SQL dialect
 * from the provider name once, and keeps that choice, the database manager and a timestamp
 * selector as shared state. Most methods take a statement and its parameter-name list from the
 * chosen ISqlStatements and hand them, with their values, to the database manager or to DBHelper.
 * The lookups by process id and by message id go through getRows, which returns an empty array for
 * a missing or empty result. GetRequestsByHostProcessId loads every message for a process, splits
 * requests from responses, and copies each response's fault flag onto the request with the same
 * message id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Entities;
using Microsoft.FSharp.Control;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageInspector {
    [Serializable]
    public class Table {
        /// <summary>
        /// Curried two-argument function built from the provider name. InsertRow calls it with a
        /// text timestamp and a DateTime, and binds whatever it returns as the row's time value.
        /// </summary>
        internal Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<object, object>> selectByDbProv;
        internal IDBManager db;
        internal ISqlStatements sql;
        /// <summary>
        /// Given only to the T-SQL statements, since the ANSI set is built without a table name. It
        /// is also what RepositoryName returns.
        /// </summary>
        internal string tableName;
        internal Table(IDBManager db, string dbProvider, string tableName) {
            this.db = db;
            this.tableName = tableName;
            ISqlStatements ansi = new AnsiSqlStatement();
            ISqlStatements tsql = new TSqlStatement(this.tableName);
            // A SQLite provider gets the ANSI statements and any other provider gets the T-SQL
            // ones. Both sets are built, and the one not chosen is dropped.
            this.sql = SqlTypeProvider.isUsingSQLite(dbProvider) ? ansi : tsql;
            this.selectByDbProv = new Bootstrap.MessageInspectorLoader.DbDialectSelector(dbProvider);
        }
        public string RepositoryName {
            get {
                return this.tableName;
            }
        }
        public void InsertRow(int maxRows, string msgId, int hostProcId, string msgAsXml, string action, string toUrl, bool isRequest, string methodName) {
            Tuple<string, FSharpList<string>> statement = this.sql.InsertRow;
            FSharpList<string> argNames = statement.Item2;
            string sql = statement.Item1;
            // The text form carries milliseconds and, through K, the local offset. Both it and the
            // DateTime value go to the selector.
            var dtNow = Microsoft.FSharp.Core.FSharpFunc<object, object>.InvokeFast<object>(this.selectByDbProv, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            int limit;
            // A maxRows of zero or less means the caller set no limit. The limit then comes from
            // the count query, or is 100 when that query yields None, which is a null option.
            if (maxRows <= 0) {
                FSharpOption<object> rowCount = DBHelper.execScalar(this.db, new Bootstrap.MessageInspectorLoader.CountRowsQuery(this), FSharpList<object>.Empty);
                limit = rowCount == null ? 100 : Convert.ToInt32(rowCount.Value);
            } else {
                limit = maxRows;
            }
            // The values are listed in a fixed order that differs from this method's parameter
            // order. The statement's parameter names travel separately, together with the limit.
            DBHelper.execNonQueryAsync(this.db, new Bootstrap.MessageInspectorLoader.FormattedQuery(argNames, sql, limit), FSharpList<object>.Cons(hostProcId, FSharpList<object>.Cons(msgAsXml, FSharpList<object>.Cons(action, FSharpList<object>.Cons(msgId, FSharpList<object>.Cons(isRequest, FSharpList<object>.Cons(toUrl, FSharpList<object>.Cons(dtNow, FSharpList<object>.Cons(methodName, FSharpList<object>.Empty)))))))));
        }
        /// <summary>
        /// F#'s List.zip throws when the two lists differ in length, so the statement must declare
        /// exactly one parameter name. A value-type T is boxed into the object list.
        /// </summary>
        public MessageInspectorDTO[] GetMessagesByHostProcessId<T>(T id) {
            Tuple<string, FSharpList<string>> statement = this.sql.GetMessagesByHostProcessId;
            FSharpList<string> argNames = statement.Item2;
            return this.getRows(statement.Item1, ListModule.Zip<string, object>(argNames, FSharpList<object>.Cons(id, FSharpList<object>.Empty)));
        }
        public MessageInspectorDTO[] GetMessagesByMessageId(string msgId) {
            Tuple<string, FSharpList<string>> statement = this.sql.GetMessagesByMessageId;
            FSharpList<string> argNames = statement.Item2;
            return this.getRows(statement.Item1, ListModule.Zip<string, object>(argNames, FSharpList<object>.Cons(msgId, FSharpList<object>.Empty)));
        }
        public int[] GetAllProcessIds() {
            Tuple<string, FSharpList<string>> statement = this.sql.GetAllProcessIds;
            FSharpOption<DataTable> result = this.db.GetDataTable(statement.Item1, FSharpList<Tuple<string, object>>.Empty);
            // A null option is F#'s None. None, a null table and a table with no rows all give an
            // empty array, never null.
            if (result != null) {
                DataTable table = result.Value;
                bool hasRows = table != null && table.Rows != null && table.Rows.Count > 0;
                if (hasRows) {
                    return SeqModule.ToArray<int>(new Bootstrap.MessageInspectorLoader.ProcessIdSequence(table, null, null, 0, 0));
                }
            }
            return new int[0];
        }
        public int DeleteLogsByHostProcessId(int id) {
            return DBHelper.execNonQuery(this.db, new Bootstrap.MessageInspectorLoader.DeleteLogsQuery(this), FSharpList<object>.Cons(id, FSharpList<object>.Empty));
        }
        public MessageInspectorDTO[] GetRequestsByHostProcessId(int id) {
            Tuple<string, FSharpList<string>> statement = this.sql.GetRequestsByHostProcessId;
            FSharpList<string> argNames = statement.Item2;
            string sql = statement.Item1;
            // Array.partition puts the messages the predicate accepts in Item1 and the rest in
            // Item2, so the requests are the accepted ones.
            Tuple<MessageInspectorDTO[], MessageInspectorDTO[]> arr = Microsoft.FSharp.Collections.ArrayModule.Partition<MessageInspectorDTO>(new Bootstrap.MessageInspectorLoader.IsRequestPredicate(), Bootstrap.MessageInspectorLoader.LoadMessages(this, id, sql, ListModule.Zip<string, object>(argNames, FSharpList<object>.Cons(id, FSharpList<object>.Empty))));
            MessageInspectorDTO[] responses = arr.Item2;
            MessageInspectorDTO[] requests = arr.Item1;
            // Maps each response's message id to its fault flag. Add throws when a second response
            // has the same id, and both Add and TryGetValue throw on a null id.
            Dictionary<string, bool> faultByMsgId = new Dictionary<string, bool>();
            for(int i = 0; i < responses.Length; i++) {
                var response = responses[i];
                faultByMsgId.Add(response.msgId, response._isFault);
            }
            for(int i = 0; i < requests.Length; i++) {
                var request = requests[i];
                var isFault = false;
                // A request takes the fault flag of the response that shares its id, and a request
                // with no such response keeps its own flag. Example: responses {A: true} with
                // requests A and B leave A at true and B unchanged.
                if (faultByMsgId.TryGetValue(request.msgId, out isFault))
                    request._isFault = isFault;
            }
            return requests;
        }
        /// <summary>
        /// Runs the query with its name-value pairs and maps each row through the row sequence into
        /// a DTO.
        /// </summary>
        internal MessageInspectorDTO[] getRows(string sql, FSharpList<Tuple<string, object>> args) {
            FSharpOption<DataTable> result = this.db.GetDataTable(sql, args);
            if (result != null) {
                DataTable table = result.Value;
                bool hasRows = table != null && table.Rows != null && table.Rows.Count > 0;
                if (hasRows) {
                    return SeqModule.ToArray<MessageInspectorDTO>(new Bootstrap.MessageInspectorLoader.MessageInspectorDtoRowSequence(table, null, null, 0, null));
                }
            }
            return new MessageInspectorDTO[0];
        }
    }
}
