/*
 * Builds the SQL Server text for one per-repo message statistics table, pairing each statement
 * with the parameter names its caller binds. Every property formats the stored table name into new
 * text on each read, and nothing here touches a database. Table zips each name list with its value
 * array by position, so the order of the names must match the order of the values passed in Table.
 * SaveRequest's text still holds a {0} for the row limit, which Table fills before running it.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageStatistics
{
    /// <summary>
    /// Statement set for the server database, with the table name supplied by the caller.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public class TSqlStatement : ISqlStatements
    {
        /// <summary>
        /// Spliced into the SQL text with string.Format rather than bound as a parameter, so it
        /// must be a plain identifier; brackets or quotes in it would alter the statements.
        /// </summary>
        internal string tableName;

        /// <summary>
        /// MessageStatisticsTableOps and Table pass in names built from the repo name, such as
        /// T42_MessageStatistics. The value is stored as given, with no check.
        /// </summary>
        public TSqlStatement(string tableName)
        {
            this.tableName = tableName;
        }

        string ITableCheckSqlStatement.TableName
        {
            // Returns the same name the statements use, so a table check looks at the table the
            // queries will hit.
            get { return tableName; }
        }

        /// <summary>
        /// This is the only statement that wraps the name in brackets. The others splice it in
        /// bare.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetMessageCounts
        {
            get
            {
                // The same per-method counts as the file database set; see the NULL method-name
                // matching note there.
                return new Tuple<string, FSharpList<string>>(
                    string.Format("\r\n                    SELECT t0.[MethodName] as MethodName, t0.[agg1] AS [Requests], (\r\n                      SELECT COUNT(*)\r\n                      FROM [{0}] AS t1\r\n                      WHERE (((t1.[HostProcessID] = @hostProcId) AND ((t1.[MethodName] IS NULL AND t0.[MethodName] IS NULL) OR (t1.[MethodName] = t0.[MethodName]))) AND (t1.[IsFaultResponse] = 0))\r\n                      ) AS [Responses], (\r\n                      SELECT COUNT(*)\r\n                      FROM [{0}] AS t1\r\n                      WHERE (((t1.[HostProcessID] = @hostProcId) AND ((t1.[MethodName] IS NULL AND t0.[MethodName] IS NULL) OR (t1.[MethodName] = t0.[MethodName]))) AND (t1.[IsFaultResponse] = 1))\r\n                      ) AS [Faults]\r\n                    FROM (\r\n                      SELECT t2.[MethodName], COUNT(*) AS [agg1]\r\n                      FROM [{0}] AS t2\r\n                      WHERE (t2.[HostProcessID] = @hostProcId)\r\n                      GROUP BY t2.[MethodName]\r\n                      ) AS t0\r\n                ", tableName),
                    FSharpList<string>.Cons("@hostProcId", FSharpList<string>.Empty));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.CountRows
        {
            get
            {
                // Counts all rows across every host process. When maxRows is not positive,
                // Table.SaveRequest uses this count as the limit. For example, with 50 rows, TOP
                // 50 keeps all of them and the insert makes 51, so the table grows by one row per
                // request.
                return new Tuple<string, FSharpList<string>>(string.Format("SELECT COUNT(ID) FROM {0}", tableName), FSharpList<string>.Empty);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.SaveRequest
        {
            get
            {
                // The table name is formatted in first, and only then is __LIMIT__ turned into
                // {0}, so the caller's later string.Format fills the row limit. Writing {0}
                // straight into the first Format would have been replaced by the table name. ID is
                // IDENTITY, so the INSERT leaves it out and lists the remaining columns by
                // position.
                string sql = string.Format("\r\n                    DELETE FROM {0} WHERE ID NOT IN (SELECT TOP __LIMIT__ ID FROM {0} ORDER BY ID DESC  );\r\n                    INSERT INTO {0} VALUES(@hostProcId, @action, @msgId, @toUrl, @encoder, @reqSize, @dtNow, @respSize, @respDate, @isFault, @methodName)\r\n\t                ", tableName)
                    .Replace("__LIMIT__", "{0}");
                // Eleven names, one for each column after ID. Table passes its values in this same
                // order: hostProcId, action, msgId, toUrl, encoder, reqSize, dtNow, respSize,
                // respDate, isFault, methodName.
                return new Tuple<string, FSharpList<string>>(
                    sql,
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
                // Table.SaveResponse passes encoder, dtNow, respSize, isFault, msgId, and this
                // list must follow that order, not the order of the SET clause.
                FSharpList<string> parameters =
                    FSharpList<string>.Cons("@encoder",
                    FSharpList<string>.Cons("@dtNow",
                    FSharpList<string>.Cons("@respSize",
                    FSharpList<string>.Cons("@isFault",
                    FSharpList<string>.Cons("@msgId", FSharpList<string>.Empty)))));
                return new Tuple<string, FSharpList<string>>(
                    string.Format("UPDATE {0} SET Encoder=@encoder, ResponseSize=@respSize, ResponseDate=@dtNow, IsFaultResponse=@isFault WHERE MessageID = @msgId", tableName),
                    parameters);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetMessagesByMethodName
        {
            get
            {
                FSharpList<string> parameters = FSharpList<string>.Cons("@methodName", FSharpList<string>.Empty);
                return new Tuple<string, FSharpList<string>>(
                    string.Format("SELECT * FROM {0} WHERE MethodName = @methodName", tableName),
                    parameters);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetResponseTimesByDate
        {
            get
            {
                return new Tuple<string, FSharpList<string>>(
                    string.Format("SELECT * FROM {0} WHERE HostProcessID = @hostProcId AND {1} >= @fromDate AND {1} <= @toDate ", tableName, "RequestDate"),
                    FSharpList<string>.Cons("@hostProcId",
                    FSharpList<string>.Cons("@fromDate",
                    FSharpList<string>.Cons("@toDate", FSharpList<string>.Empty))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetAveMethodResponseTimesByDate
        {
            get
            {
                return new Tuple<string, FSharpList<string>>(
                    string.Format(" SELECT ID, MethodName, RequestDate, ResponseDate FROM {0} WHERE HostProcessID = @hostProcId AND {1} >= @fromDate AND {1} <= @toDate ", tableName, "RequestDate"),
                    FSharpList<string>.Cons("@hostProcId",
                    FSharpList<string>.Cons("@fromDate",
                    FSharpList<string>.Cons("@toDate", FSharpList<string>.Empty))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetResponseTimesGreaterThanId
        {
            get
            {
                return new Tuple<string, FSharpList<string>>(
                    string.Format("SELECT * FROM {0} WHERE HostProcessID = @hostProcId AND ID > @rowid  AND  {1} <= @toDate ORDER BY ID ASC", tableName, "RequestDate"),
                    FSharpList<string>.Cons("@hostProcId",
                    FSharpList<string>.Cons("@rowid",
                    FSharpList<string>.Cons("@toDate", FSharpList<string>.Empty))));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetResponseTimesByProcId
        {
            get
            {
                FSharpList<string> parameters = FSharpList<string>.Cons("@hostProcId", FSharpList<string>.Empty);
                return new Tuple<string, FSharpList<string>>(
                    string.Format("SELECT * FROM {0} WHERE HostProcessID = @hostProcId ORDER BY MethodName", tableName),
                    parameters);
            }
        }

        /// <summary>
        /// Unlike the file database version this has no existence guard and will fail if the table
        /// exists, so TableExist has to be checked first. Both sizes are NOT NULL with a -1 default
        /// added after the table.
        /// </summary>
        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                // IDENTITY(1,1) gives rising IDs, which both the TOP-by-ID trim in SaveRequest and
                // the ID > @rowid query rely on. The table name is part of the PK_ and DF_
                // constraint names, so each per-repo table gets its own constraint names.
                // HostProcessID is nullable here, while the file database schema makes it NOT
                // NULL.
                return string.Format("\r\n                   \r\n                    CREATE TABLE [dbo].[{0}](\r\n\t                    [ID] [int] IDENTITY(1,1) NOT NULL,\r\n\t                    [HostProcessID] [int] NULL,\r\n\t                    [Action] [varchar](500) NULL,\r\n\t                    [MessageID] [varchar](500) NULL,\r\n\t                    [ToUrl] [varchar](500) NULL,\r\n\t                    [Encoder] [varchar](50) NULL,\r\n\t                    [RequestSize] [int] NOT NULL,\r\n\t                    [RequestDate] [datetime] NULL,\r\n\t                    [ResponseSize] [int] NOT NULL,\r\n\t                    [ResponseDate] [datetime] NULL,\r\n\t                    [IsFaultResponse] [bit] NULL,\r\n\t                    [MethodName] [varchar](500) NULL,\r\n                     CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED \r\n                    (\r\n\t                    [ID] ASC\r\n                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n                    ) ON [PRIMARY]\r\n\r\n\r\n                    ALTER TABLE [dbo].[{0}] ADD  CONSTRAINT [DF_{0}_RequestSize]  DEFAULT ((-1)) FOR [RequestSize]           \r\n                    ALTER TABLE [dbo].[{0}] ADD  CONSTRAINT [DF_{0}_ResponseSize]  DEFAULT ((-1)) FOR [ResponseSize]\r\n\r\n                    ", tableName);
            }
        }

        /// <summary>
        /// Returns the text 'true' or 'false' for the table in the dbo schema. The name is compared
        /// as a quoted literal, so a quote in it would break the statement.
        /// </summary>
        string ITableCheckSqlStatement.TableExist
        {
            get
            {
                // Answers with a single text cell, the same shape as the file database version's
                // SELECT 'false', so one caller can read the result from either database.
                return string.Format("                    \r\n                IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = '{0}'))\r\n\t                BEGIN\r\n                        SELECT 'true'\r\n                    END\r\n                ELSE\r\n                    BEGIN\r\n                        SELECT 'false'\r\n                    END\r\n                    ", tableName);
            }
        }
    }
}
