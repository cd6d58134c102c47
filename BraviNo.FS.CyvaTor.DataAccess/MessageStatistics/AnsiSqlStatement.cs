/*
 * Supplies the SQL text for a MessageStatistics table that holds one row per request/response
 * message of a host process. Every ISqlStatements property returns a pair of the query text and an
 * F# list of the parameter names it uses, so a caller can bind values by name. The
 * ITableCheckSqlStatement members give the table name, its creation script and a table-existence
 * query. All statements rely on the twelve-column layout from CreateTable: SaveRequest inserts a
 * row, SaveResponse updates the response columns of rows with a matching MessageID, and the other
 * queries read rows back by host process, method name, date range or ID.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.DataAccess;


namespace BraviNo.FS.CyvaTor.DataAccess.MessageStatistics
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public class AnsiSqlStatement : ISqlStatements
    {
        public AnsiSqlStatement()
        {
        }

        /// <summary>
        /// The same table name is written literally into every SQL string below, so renaming the
        /// table means editing those strings too.
        /// </summary>
        string ITableCheckSqlStatement.TableName
        {
            get { return "MessageStatistics"; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetMessageCounts
        {
            get
            {
                // An inner query groups one host process's rows by MethodName to get Requests,
                // then two correlated subqueries count that method's rows with IsFaultResponse 0
                // (Responses) and 1 (Faults); the IS NULL pairing lets a NULL method name match
                // its own group. For example, three "Add" rows with IsFaultResponse 0, 1 and NULL
                // give Requests 3, Responses 1, Faults 1, because a NULL flag is counted in
                // neither.
                return new Tuple<string, FSharpList<string>>(
                    "\r\n                    SELECT t0.[MethodName] as MethodName, t0.[agg1] AS [Requests], (\r\n                      SELECT COUNT(*)\r\n                      FROM [MessageStatistics] AS t1\r\n                      WHERE (((t1.[HostProcessID] = @hostProcId) AND ((t1.[MethodName] IS NULL AND t0.[MethodName] IS NULL) OR (t1.[MethodName] = t0.[MethodName]))) AND (t1.[IsFaultResponse] = 0))\r\n                      ) AS [Responses], (\r\n                      SELECT COUNT(*)\r\n                      FROM [MessageStatistics] AS t1\r\n                      WHERE (((t1.[HostProcessID] = @hostProcId) AND ((t1.[MethodName] IS NULL AND t0.[MethodName] IS NULL) OR (t1.[MethodName] = t0.[MethodName]))) AND (t1.[IsFaultResponse] = 1))\r\n                      ) AS [Faults]\r\n                    FROM (\r\n                      SELECT t2.[MethodName], COUNT(*) AS [agg1]\r\n                      FROM [MessageStatistics] AS t2\r\n                      WHERE (t2.[HostProcessID] = @hostProcId)\r\n                      GROUP BY t2.[MethodName]\r\n                      ) AS t0\r\n                ",
                    FSharpList<string>.Cons("@hostProcId", FSharpList<string>.Empty));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.CountRows
        {
            get
            {
                // ID is NOT NULL, so COUNT(ID) counts all rows, across every host process since
                // there is no filter.
                return new Tuple<string, FSharpList<string>>("SELECT COUNT(ID) FROM MessageStatistics", FSharpList<string>.Empty);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.SaveRequest
        {
            get
            {
                // The text holds a {0} placeholder for the row limit, so it must be formatted
                // before it runs. The DELETE keeps only the newest {0} rows by ID before the
                // INSERT, so with a limit of 100 the table holds 101 rows afterwards. VALUES is
                // positional: NULL for ID, letting AUTOINCREMENT assign it, plus eleven parameters
                // fill the twelve columns in CreateTable order.
                return new Tuple<string, FSharpList<string>>(
                    "\r\n                    DELETE FROM MessageStatistics WHERE ID NOT IN (SELECT ID FROM MessageStatistics ORDER BY ID DESC LIMIT {0});\r\n                    INSERT INTO MessageStatistics VALUES(NULL,@hostProcId, @action, @msgId, @toUrl, @encoder, @reqSize, @dtNow, @respSize, @respDate, @isFault, @methodName)\r\n\t                ",
                    FSharpList<string>.Cons("@hostProcId",
                    FSharpList<string>.Cons("@action",
                    FSharpList<string>.Cons("@msgId",
                    FSharpList<string>.Cons("@toUrl",
                    FSharpList<string>.Cons("@encoder",
                    FSharpList<string>.Cons("@reqSize",
                    FSharpList<string>.Cons("@dtNow",
                    FSharpList<string>.Cons("@respSize",
                    FSharpList<string>.Cons("@respDate",
                    FSharpList<string>.Cons("@isFault",
                    FSharpList<string>.Cons("@methodName", FSharpList<string>.Empty))))))))))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.SaveResponse
        {
            get
            {
                // Matches on MessageID, not ID, so every row with that message ID is updated;
                // ResponseDate is taken from @dtNow.
                return new Tuple<string, FSharpList<string>>(
                    "UPDATE MessageStatistics SET Encoder=@encoder, ResponseSize=@respSize, ResponseDate=@dtNow, IsFaultResponse=@isFault WHERE MessageID = @msgId",
                    FSharpList<string>.Cons("@encoder",
                    FSharpList<string>.Cons("@dtNow",
                    FSharpList<string>.Cons("@respSize",
                    FSharpList<string>.Cons("@isFault",
                    FSharpList<string>.Cons("@msgId", FSharpList<string>.Empty))))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetMessagesByMethodName
        {
            get
            {
                // Equality never matches NULL, so rows with no MethodName are never returned; this
                // query does not filter by host process.
                return new Tuple<string, FSharpList<string>>(
                    "SELECT * FROM MessageStatistics WHERE MethodName = @methodName",
                    FSharpList<string>.Cons("@methodName", FSharpList<string>.Empty));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetResponseTimesByDate
        {
            get
            {
                // strftime reads the stored RequestDate as UTC, converts it to local time and
                // renders it as text such as 2000-01-31 13:05:07.250; the bounds are compared as
                // strings, so @fromDate and @toDate must use the same format for the inclusive
                // range to follow time order.
                string requestDateExpr = string.Format("strftime('%Y-%m-%d %H:%M:%f' , {0} , 'localtime')", "RequestDate");
                return new Tuple<string, FSharpList<string>>(
                    string.Format("SELECT * FROM MessageStatistics WHERE HostProcessID = @hostProcId AND {0} >= @fromDate AND {0} <= @toDate ", requestDateExpr),
                    FSharpList<string>.Cons("@hostProcId",
                    FSharpList<string>.Cons("@fromDate",
                    FSharpList<string>.Cons("@toDate", FSharpList<string>.Empty))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetAveMethodResponseTimesByDate
        {
            get
            {
                // Uses the same local-time comparison as GetResponseTimesByDate but returns only
                // the ID, method name and both dates.
                string requestDateExpr = string.Format("strftime('%Y-%m-%d %H:%M:%f' , {0} , 'localtime')", "RequestDate");
                return new Tuple<string, FSharpList<string>>(
                    string.Format(" SELECT ID, MethodName, RequestDate, ResponseDate FROM MessageStatistics WHERE HostProcessID = @hostProcId AND {0} >= @fromDate AND {0} <= @toDate ", requestDateExpr),
                    FSharpList<string>.Cons("@hostProcId",
                    FSharpList<string>.Cons("@fromDate",
                    FSharpList<string>.Cons("@toDate", FSharpList<string>.Empty))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetResponseTimesGreaterThanId
        {
            get
            {
                string requestDateExpr = string.Format("strftime('%Y-%m-%d %H:%M:%f' , {0} , 'localtime')", "RequestDate");
                // Returns rows after the last ID a caller has seen, in ascending ID order, capped
                // by @toDate; there is no lower date bound.
                return new Tuple<string, FSharpList<string>>(
                    string.Format("SELECT * FROM MessageStatistics WHERE HostProcessID = @hostProcId AND ID > @rowid  AND  {0} <= @toDate ORDER BY ID ASC", requestDateExpr),
                    FSharpList<string>.Cons("@hostProcId",
                    FSharpList<string>.Cons("@rowid",
                    FSharpList<string>.Cons("@toDate", FSharpList<string>.Empty))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetResponseTimesByProcId
        {
            get
            {
                // Sorting by MethodName keeps each method's rows adjacent for one host process.
                return new Tuple<string, FSharpList<string>>(
                    "SELECT * FROM MessageStatistics WHERE HostProcessID = @hostProcId ORDER BY MethodName",
                    FSharpList<string>.Cons("@hostProcId", FSharpList<string>.Empty));
            }
        }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                // IF NOT EXISTS lets the script run repeatedly without error; RequestSize and
                // ResponseSize default to -1 when no value is given.
                return "\r\n               CREATE TABLE IF NOT EXISTS [MessageStatistics] (\r\n                    [ID] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT ,\r\n                    [HostProcessID] INTEGER  NOT NULL,\r\n                    [Action] TEXT  NULL,\r\n                    [MessageID] TEXT  NULL,\r\n                    [ToUrl] TEXT  NULL,\r\n                    [Encoder] VARCHAR(30)  NULL,\r\n                    [RequestSize] INTEGER DEFAULT '-1' NULL,\r\n                    [RequestDate] VARCHAR(50)  NULL,\r\n                    [ResponseSize] INTEGER DEFAULT '-1' NULL,\r\n                    [ResponseDate] VARCHAR(50)  NULL,\r\n                    [IsFaultResponse] BOOLEAN  NULL,\r\n                    [MethodName] TEXT  NULL\r\n                    )\r\n                ";
            }
        }

        string ITableCheckSqlStatement.TableExist
        {
            // Yields a single row holding the text 'false' without consulting the schema;
            // CreateTable's IF NOT EXISTS keeps a repeated creation harmless.
            get { return "SELECT 'false'"; }
        }
    }
}
