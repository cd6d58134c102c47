using System;
using System.Data;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;
using Statement = System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>;

// LOG statements for T-SQL
namespace BraviNo.FS.CyvaTor.DataAccess.LogTable
{
    /// <summary>
    /// SQL Server dialect of the Log statements. It overrides only the table checks, the insert and
    /// the ID-bounded error query.
    /// </summary>
    [Serializable]
    public class TSqlStatement : ISqlStatements
    {
        /// <summary>
        /// Queries not overridden here come from the ANSI statements, so their text has to run on
        /// both engines.
        /// </summary>
        private readonly ISqlStatements ansi = new AnsiSqlStatement();

        string ITableCheckSqlStatement.TableName
        {
            get { return "Log"; }
        }

        Statement ISqlStatements.GetErrorsAfter
        {
            get
            {
                // Ascending from a given ID lets a caller pass the last ID it saw. For example, 42
                // returns errors 43 and up, and 0 returns all of them.
                return Tuple.Create("SELECT * FROM Log WHERE LogLevel = 'Error' AND ID > @id ORDER BY ID ASC",
                                    ListModule.OfArray(new[] { "@id" }));
            }
        }

        Statement ISqlStatements.InsertRow
        {
            get
            {
                // No column list is given, so VALUES follows the table's column order after the
                // IDENTITY ID. The name list below is in a different order. Its order is the one
                // callers' values follow.
                return Tuple.Create("INSERT INTO Log VALUES(@procId,@logLevel,@msg, @dtNow,@procName,@domainName)",
                                    ListModule.OfArray(new[] { "@procName", "@procId", "@logLevel", "@msg", "@dtNow", "@domainName" }));
            }
        }

        /// <summary>
        /// Shared with the SQLite dialect. A change here changes both.
        /// </summary>
        Statement ISqlStatements.GetLogsByHostProcessId { get { return ansi.GetLogsByHostProcessId; } }
        Statement ISqlStatements.GetAllProcessIds { get { return ansi.GetAllProcessIds; } }
        Statement ISqlStatements.GetErrorLogsByHostProcessId { get { return ansi.GetErrorLogsByHostProcessId; } }
        Statement ISqlStatements.GetWarningLogsByHostProcessId { get { return ansi.GetWarningLogsByHostProcessId; } }
        Statement ISqlStatements.DeleteLogsByHostProcessId { get { return ansi.DeleteLogsByHostProcessId; } }
        Statement ISqlStatements.DeleteAllLogs { get { return ansi.DeleteAllLogs; } }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                return @"
                    CREATE TABLE [dbo].[Log](
                    [ID] [int] IDENTITY(1,1) NOT NULL,
                    [HostProcessID] [int] NULL,
                    [LogLevel] [varchar](15) NOT NULL,
                    [LogMessage] [ntext] NULL,
                    [CreatedDate] [datetime] NULL,
                    [ProcessName] [varchar](30) NULL,
                    [DomainName] [varchar](500) NOT NULL
                    CONSTRAINT [PK_CyvaTorLog] PRIMARY KEY CLUSTERED 
                (
                    [ID] ASC
                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                ) ON [PRIMARY]
                ";
            }
        }

        /// <summary>
        /// Returns one row holding the text 'true' or 'false', not a boolean.
        /// </summary>
        string ITableCheckSqlStatement.TableExist
        {
            get
            {
                return @"                    
                        IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = 'Log'))
                            BEGIN
                                SELECT 'true'
                            END
                        ELSE
                            BEGIN
                                SELECT 'false'
                            END
                    ";
            }
        }
    }

    [Serializable]
    public class Table
    {
        private readonly IDBManager db;
        internal readonly ISqlStatements sql;
        /// <summary>
        /// Takes (SQLite value, SQL Server value).
        /// </summary>
        private readonly Func<object, object, object> selectByDbProv;

        /// <summary>
        /// The dialect is chosen once here. selectByDbProv returns its first argument for SQLite
        /// and its second for SQL Server.
        /// </summary>
        internal Table(IDBManager db, string dbProvider)
        {
            this.db = db;

            ISqlStatements ansi = new AnsiSqlStatement();
            ISqlStatements tsql = new TSqlStatement();
            if (SqlTypeProvider.isUsingSQLite(dbProvider))
                sql = ansi;
            else
                sql = tsql;

            if (SqlTypeProvider.isUsingSQLite(dbProvider))
                selectByDbProv = (sqliteVal, sqlserverVal) => sqliteVal;
            else
                selectByDbProv = (sqliteVal, sqlserverVal) => sqlserverVal;
        }

        public LogDTO[] GetErrorsAfter(int id)
        {
            Statement statement = sql.GetErrorsAfter;
            // Zip pairs each parameter name with its value by position. The two lists must be the
            // same length or Zip throws.
            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { id })));
        }

        public void InsertRow<T>(T procName, int procId, LogLevel logLevel, string msg)
        {
            string domainName = AppDomain.CurrentDomain.FriendlyName;
            // Note: we need to use .NET date here otherwise we get date out of range exceptions.
            object dtNow = selectByDbProv(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            // Values follow the parameter-name list of InsertRow (procName first), not its VALUES
            // clause. The level is stored as the enum member's name, which the LogLevel text
            // filters compare against.
            DBHelper.execNonQueryAsync(db, FuncConvert.ToFSharpFunc<Unit, Statement>(_ => sql.InsertRow),
                ListModule.OfArray(new object[]
                {
                    procName,
                    procId,
                    Enum.GetName(typeof(LogLevel), logLevel),
                    msg,
                    dtNow,
                    domainName
                }));
        }

        public LogDTO[] GetLogsByHostProcessId(int id)
        {
            Statement statement = sql.GetLogsByHostProcessId;
            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { id })));
        }

        public int[] GetAllProcessIds()
        {
            Statement statement = sql.GetAllProcessIds;
            FSharpOption<DataTable> result = db.GetDataTable(statement.Item1, FSharpList<Tuple<string, object>>.Empty);
            // An F# None option is null at runtime, so this is the None check. None or an empty
            // table yields an empty array.
            if (result != null)
            {
                DataTable dt = result.Value;
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return SeqModule.ToArray(new Bootstrap.LogTableSupport.ProcessIdSequence(dt, null, null, 0, 0));
            }
            return new int[0];
        }

        public LogDTO[] GetErrorLogsByHostProcessId(int id)
        {
            Statement statement = sql.GetErrorLogsByHostProcessId;
            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { id })));
        }

        public LogDTO[] GetWarningLogsByHostProcessId(int id)
        {
            Statement statement = sql.GetWarningLogsByHostProcessId;
            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { id })));
        }

        public void DeleteLogsByHostProcessId(int id)
        {
            DBHelper.execNonQueryAsync(db, FuncConvert.ToFSharpFunc<Unit, Statement>(_ => sql.DeleteLogsByHostProcessId),
                ListModule.OfArray(new object[] { id }));
        }

        public void DeleteAllLogs()
        {
            DBHelper.execNonQueryAsync(db, FuncConvert.ToFSharpFunc<Unit, Statement>(_ => sql.DeleteAllLogs),
                FSharpList<object>.Empty);
        }

        /// <summary>
        /// Rows are read by column position (LogTableSupport.LogDtoSequence), so the query must
        /// return ID, HostProcessID, LogLevel, LogMessage, CreatedDate, ProcessName and DomainName.
        /// </summary>
        internal LogDTO[] getRows(string sqlText, FSharpList<Tuple<string, object>> args)
        {
            FSharpOption<DataTable> result = db.GetDataTable(sqlText, args);
            if (result != null)
            {
                DataTable dt = result.Value;
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return SeqModule.ToArray(new Bootstrap.LogTableSupport.LogDtoSequence(dt, null, null, 0, null));
            }
            return new LogDTO[0];
        }
    }
}
