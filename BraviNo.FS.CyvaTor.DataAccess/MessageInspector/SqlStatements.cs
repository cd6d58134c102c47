/*
 * Provides two sets of SQL for the message-inspector log table, one for SQLite and one for SQL
 * Server, behind the same ISqlStatements interface. Every statement property returns the SQL text
 * paired with an F# list of the parameter names it uses, for the caller to bind. Statements
 * without parameters return an empty list. InsertRow is the only text that still holds a {0}
 * placeholder, which a later format step fills with the row limit. The SQLite set always uses the
 * name MessageInspector, while the SQL Server set puts its constructor's name into every
 * statement, including the TableExist check and CreateTable.
 */
using System;
using Microsoft.FSharp.Collections;

namespace BraviNo.FS.CyvaTor.DataAccess.MessageInspector
{
    /// <summary>
    /// SQLite statements for a table with the fixed name MessageInspector.
    /// </summary>
    [Serializable]
    public class AnsiSqlStatement : ISqlStatements
    {
        string ITableCheckSqlStatement.TableName
        {
            get { return "MessageInspector"; }
        }

        /// <summary>
        /// The parameter names are listed in the same order as the VALUES placeholders. The text
        /// has no braces except {0}, so formatting in the limit leaves the parameters untouched.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow
        {
            get
            {
                // The delete runs before the insert and keeps only the {0} newest IDs, so after
                // the insert the table holds at most limit+1 rows. The leading NULL lets
                // AUTOINCREMENT assign the ID.
                return Tuple.Create("\r\n                    DELETE FROM MessageInspector WHERE ID NOT IN (SELECT ID FROM MessageInspector ORDER BY ID DESC LIMIT ({0}));\r\n                    INSERT INTO MessageInspector VALUES(NULL, @hostProcId,@message,@action, @msgId, @isRequest, @toUrl, @dtNow, @methodName)\r\n\t                ",
                    ListModule.OfArray(new[]
                    {
                        "@hostProcId",
                        "@message",
                        "@action",
                        "@msgId",
                        "@isRequest",
                        "@toUrl",
                        "@dtNow",
                        "@methodName"
                    }));
            }
        }

        /// <summary>
        /// ID is a non-null primary key, so COUNT(ID) equals the number of rows, and an empty table
        /// gives 0.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.CountRows
        {
            get { return Tuple.Create("SELECT COUNT(ID) FROM MessageInspector", FSharpList<string>.Empty); }
        }

        /// <summary>
        /// Reads every column, so the result has the nine columns in CREATE TABLE order, with ID
        /// first.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetMessagesByHostProcessId { get { return Tuple.Create("SELECT * FROM MessageInspector WHERE HostProcessID = @hostProcId", ListModule.OfArray(new[] { "@hostProcId" })); } }
        Tuple<string, FSharpList<string>> ISqlStatements.GetMessagesByMessageId { get { return Tuple.Create("SELECT * FROM MessageInspector WHERE MessageID = @msgId", ListModule.OfArray(new[] { "@msgId" })); } }
        /// <summary>
        /// Returns these seven columns in this order and leaves out ID and HostProcessID, unlike
        /// the SELECT * queries.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetRequestsByHostProcessId { get { return Tuple.Create("SELECT Message, IsRequest, MethodName, Action, ToUrl, MessageID, CreatedDate FROM MessageInspector WHERE  HostProcessID = @hostProcId", ListModule.OfArray(new[] { "@hostProcId" })); } }
        /// <summary>
        /// DISTINCT gives one row per process ID, in no fixed order since there is no ORDER BY.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllProcessIds { get { return Tuple.Create("SELECT DISTINCT(HostProcessID) FROM MessageInspector", FSharpList<string>.Empty); } }
        /// <summary>
        /// Removes every row of one process regardless of age, whereas the delete inside InsertRow
        /// trims by ID across all processes.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.DeleteLogsByHostProcessId { get { return Tuple.Create("DELETE FROM MessageInspector WHERE HostProcessID = @hostProcId", ListModule.OfArray(new[] { "@hostProcId" })); } }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                // CreatedDate is stored as text, so ordering and range filters depend on the
                // fixed-width timestamp format.
                return "\r\n                CREATE TABLE IF NOT EXISTS [MessageInspector] (\r\n                [ID] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,\r\n                [HostProcessID] INTEGER  NOT NULL,\r\n                [Message] TEXT  NULL,\r\n                [Action] TEXT  NULL,\r\n                [MessageID] TEXT  NULL,\r\n                [IsRequest] BOOLEAN  NULL,\r\n                [ToUrl] TEXT  NULL,\r\n                [CreatedDate] VARCHAR(50)  NULL,\r\n                [MethodName] TEXT  NULL\r\n                )\r\n            ";
            }
        }

        string ITableCheckSqlStatement.TableExist
        {
            // Always yields a row because the CREATE TABLE statement already uses IF NOT EXISTS.
            get { return "SELECT 0"; }
        }
    }

    /// <summary>
    /// SQL Server statements with the table name placed into the SQL text.
    /// </summary>
    [Serializable]
    public class TSqlStatement : ISqlStatements
    {
        /// <summary>
        /// Formatted into every statement text. A null name becomes empty text, which string.Format
        /// does directly and CreateTable and TableExist do through their null check.
        /// </summary>
        internal string tableName;

        /// <summary>
        /// The name is kept as given; every property formats it anew each time it is read.
        /// </summary>
        public TSqlStatement(string tableName)
        {
            this.tableName = tableName;
        }

        string ITableCheckSqlStatement.TableName
        {
            get { return tableName; }
        }

        /// <summary>
        /// Example: tableName MsgLog yields SELECT TOP ({0}) ID FROM MsgLog, and formatting in 100
        /// later makes it SELECT TOP (100).
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow
        {
            get
            {
                // The table name is formatted in first and {0} is restored afterwards, so the row
                // limit can be formatted in later. The INSERT has no ID because the column is
                // IDENTITY.
                return Tuple.Create(string.Format("\r\n                    DELETE FROM {0} WHERE ID NOT IN (SELECT TOP (__LIMIT__) ID FROM {0} ORDER BY ID DESC  );\r\n                    INSERT INTO {0} VALUES(@hostProcId,@message,@action, @msgId, @isRequest, @toUrl, @dtNow, @methodName)\r\n\t                ", tableName).Replace("__LIMIT__", "{0}"),
                    ListModule.OfArray(new[]
                    {
                        "@hostProcId",
                        "@message",
                        "@action",
                        "@msgId",
                        "@isRequest",
                        "@toUrl",
                        "@dtNow",
                        "@methodName"
                    }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.CountRows
        {
            get { return Tuple.Create(string.Format("SELECT COUNT(ID) FROM {0}", tableName), FSharpList<string>.Empty); }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetMessagesByHostProcessId { get { return Tuple.Create(string.Format("SELECT * FROM {0} WHERE HostProcessID = @hostProcId", tableName), ListModule.OfArray(new[] { "@hostProcId" })); } }
        Tuple<string, FSharpList<string>> ISqlStatements.GetMessagesByMessageId { get { return Tuple.Create(string.Format("SELECT * FROM {0} WHERE MessageID = @msgId", tableName), ListModule.OfArray(new[] { "@msgId" })); } }
        Tuple<string, FSharpList<string>> ISqlStatements.GetRequestsByHostProcessId { get { return Tuple.Create(string.Format("SELECT Message, IsRequest, MethodName, Action, ToUrl, MessageID, CreatedDate FROM {0} WHERE  HostProcessID = @hostProcId", tableName), ListModule.OfArray(new[] { "@hostProcId" })); } }
        Tuple<string, FSharpList<string>> ISqlStatements.GetAllProcessIds { get { return Tuple.Create(string.Format("SELECT DISTINCT(HostProcessID) FROM {0}", tableName), FSharpList<string>.Empty); } }
        Tuple<string, FSharpList<string>> ISqlStatements.DeleteLogsByHostProcessId { get { return Tuple.Create(string.Format("DELETE FROM {0} WHERE HostProcessID = @hostProcId", tableName), ListModule.OfArray(new[] { "@hostProcId" })); } }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                // Doubling "]" keeps the name inside its bracket quoting.
                return string.Format("            \r\n                    CREATE TABLE [dbo].[{0}](\r\n\t                    [ID] [int] IDENTITY(1,1) NOT NULL,\r\n\t                    [HostProcessID] [int] NOT NULL,\r\n\t                    [Message] [ntext] NULL,\r\n\t                    [Action] [varchar](500) NULL,\r\n\t                    [MessageID] [varchar](100) NULL,\r\n\t                    [IsRequest] [bit] NOT NULL,\r\n\t                    [ToUrl] [varchar](500) NULL,\r\n\t                    [CreatedDate] [datetime] NULL,\r\n\t                    [MethodName] [varchar](200) NULL,\r\n                     CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED \r\n                    (\r\n\t                    [ID] ASC\r\n                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]\r\n                ", (tableName ?? string.Empty).Replace("]", "]]"));
            }
        }

        /// <summary>
        /// Checks only the dbo schema. Example: the name O'Log is written as 'O''Log' in the query.
        /// </summary>
        string ITableCheckSqlStatement.TableExist
        {
            get
            {
                // Doubling "'" keeps the name inside its string literal; the result is the text
                // 'true' or 'false', not a bit.
                return string.Format("                    \r\n                IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = '{0}'))\r\n\t                BEGIN\r\n                        SELECT 'true'\r\n                    END\r\n                ELSE\r\n                    BEGIN\r\n                        SELECT 'false'\r\n                    END\r\n                    ", (tableName ?? string.Empty).Replace("'", "''"));
            }
        }
    }
}
