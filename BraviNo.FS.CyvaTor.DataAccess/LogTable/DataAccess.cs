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

            bool isSQLite = SqlTypeProvider.isUsingSQLite(dbProvider);
            if (isSQLite)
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
                    return SeqModule.ToArray(new Bootstrap.LogTableSupport.RowIdSequence(dt, null, null, 0, 0));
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

        public void DeletAllLogs()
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

// SERVICE ERROR statements for ansi and T-SQL
namespace BraviNo.FS.CyvaTor.DataAccess.ServiceError
{
    /// <summary>
    /// SQLite dialect of the ServiceError statements, with a fixed table name.
    /// </summary>
    [Serializable]
    public class AnsiSqlStatement : ISqlStatements
    {
        /// <summary>
        /// The SQLite statements hard-code ServiceError, so this name must stay in step with them.
        /// </summary>
        string ITableCheckSqlStatement.TableName
        {
            get { return "ServiceError"; }
        }

        Statement ISqlStatements.InsertRow
        {
            get
            {
                // {0} must be filled with a row count before this runs. The DELETE keeps the
                // newest {0} rows and the INSERT then adds one, so up to {0}+1 rows remain. NULL
                // lets AUTOINCREMENT assign the ID. @topMsg goes into Error and @error into
                // FullError, following the column order.
                return Tuple.Create(@"
                    DELETE FROM ServiceError WHERE ID NOT IN (SELECT ID FROM ServiceError ORDER BY ID DESC LIMIT {0});
                    INSERT INTO ServiceError VALUES(NULL,@hostProcId, @method, @isWcfMethod, @excType, @topMsg,  @error, @dtNow)
                    ", ListModule.OfArray(new[] { "@hostProcId", "@method", "@isWcfMethod", "@excType", "@topMsg", "@error", "@dtNow" }));
            }
        }

        Statement ISqlStatements.GetRows
        {
            // Newest first, by descending ID.
            get { return Tuple.Create("SELECT * FROM ServiceError order by ID DESC", FSharpList<string>.Empty); }
        }

        Statement ISqlStatements.GetDistinctMethods
        {
            // DISTINCT applies to the pair, so a method recorded with both IsWcfMethod values
            // gives two rows.
            get { return Tuple.Create("SELECT DISTINCT(Method), IsWcfMethod FROM ServiceError", FSharpList<string>.Empty); }
        }

        Statement ISqlStatements.GetDistinctExceptionTypes
        {
            get { return Tuple.Create("SELECT DISTINCT(ExceptionType) FROM ServiceError", FSharpList<string>.Empty); }
        }

        Statement ISqlStatements.GetRowsByDate
        {
            get
            {
                string columnName = "CreatedDate";
                // On SQLite the date is text. strftime normalises it and, with 'localtime', treats
                // it as UTC and shifts it to local time. The bounds are compared as text, so they
                // must use the same 'YYYY-MM-DD HH:MM:SS.SSS' layout to order correctly.
                string dateColumn = string.Format("strftime('%Y-%m-%d %H:%M:%f' , {0} , 'localtime')", columnName);
                return Tuple.Create(string.Format("SELECT * FROM ServiceError WHERE {0} >= @fromDate AND {0} <= @toDate ", dateColumn),
                                    ListModule.OfArray(new[] { "@fromDate", "@toDate" }));
            }
        }

        Statement ISqlStatements.GetRowsByMethod
        {
            get { return Tuple.Create("SELECT * FROM ServiceError where Method = @method", ListModule.OfArray(new[] { "@method" })); }
        }

        Statement ISqlStatements.GetRowsByExceptionType
        {
            get { return Tuple.Create("SELECT * FROM ServiceError where ExceptionType = @excType", ListModule.OfArray(new[] { "@excType" })); }
        }

        Statement ISqlStatements.GetRowById
        {
            get { return Tuple.Create("SELECT * FROM ServiceError where ID = @id", ListModule.OfArray(new[] { "@id" })); }
        }

        Statement ISqlStatements.DeleteRowById
        {
            get { return Tuple.Create("DELETE FROM ServiceError where ID = @id", ListModule.OfArray(new[] { "@id" })); }
        }

        Statement ISqlStatements.DeleteAllRows
        {
            get { return Tuple.Create("DELETE FROM ServiceError", FSharpList<string>.Empty); }
        }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                return @"
                CREATE TABLE IF NOT EXISTS [ServiceError] (
                    [ID] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT ,
                    [HostProcessID] INTEGER  NOT NULL,
                    [Method] VARCHAR(200) NULL,
                    [IsWcfMethod] [BIT] NULL,
                    [ExceptionType] VARCHAR(500) NOT NULL,
                    [Error] TEXT NOT NULL,
                    [FullError] TEXT NOT NULL,
                    [CreatedDate]  VARCHAR(50) NOT NULL
                    )
                ";
            }
        }

        /// <summary>
        /// Always reports 'false'. CreateTable uses IF NOT EXISTS, so running it on an existing
        /// table leaves that table as is.
        /// </summary>
        string ITableCheckSqlStatement.TableExist
        {
            get { return "SELECT 'false'"; }
        }
    }

    /// <summary>
    /// SQL Server dialect of the ServiceError statements, with the table name supplied by the
    /// caller.
    /// </summary>
    [Serializable]
    public class TSqlStatement : ISqlStatements
    {
        /// <summary>
        /// Stands in for the row-limit placeholder during the first Format. A literal {0} there
        /// would be taken by the table name.
        /// </summary>
        private const string limit = "__LIMIT__";
        private const string columnDate = "CreatedDate";

        private readonly string tableName;

        /// <summary>
        /// tableName is pasted into every statement and into the quoted TABLE_NAME literal. It must
        /// be a plain identifier with no quotes or brackets.
        /// </summary>
        public TSqlStatement(string tableName)
        {
            this.tableName = tableName;
        }

        string ITableCheckSqlStatement.TableName
        {
            get { return tableName; }
        }

        Statement ISqlStatements.InsertRow
        {
            get
            {
                FSharpList<string> p = ListModule.OfArray(new[] { "@hostProcId", "@method", "@isWcfMethod", "@excType", "@topMsg", "@error", "@dtNow" });
                // Formatting replaces {0} with the table name and {1} with the marker, and the
                // marker then becomes "{0}". With table "ServiceError" the result reads "SELECT
                // TOP {0} ID FROM ServiceError ...", leaving {0} for a later Format with the row
                // limit.
                return Tuple.Create(string.Format(@"
                    DELETE FROM {0} WHERE ID NOT IN (SELECT TOP {1} ID FROM {0} ORDER BY ID DESC);
                    INSERT INTO {0} VALUES(@hostProcId, @method, @isWcfMethod, @excType, @topMsg,  @error, @dtNow)
                    ", tableName, limit).Replace(limit, "{0}"), p);
            }
        }

        Statement ISqlStatements.GetRows
        {
            get { return Tuple.Create(string.Format("SELECT * FROM {0} order by ID DESC", tableName), FSharpList<string>.Empty); }
        }

        Statement ISqlStatements.GetDistinctMethods
        {
            get { return Tuple.Create(string.Format("SELECT DISTINCT(Method), IsWcfMethod FROM {0}", tableName), FSharpList<string>.Empty); }
        }

        Statement ISqlStatements.GetDistinctExceptionTypes
        {
            get { return Tuple.Create(string.Format("SELECT DISTINCT(ExceptionType) FROM {0}", tableName), FSharpList<string>.Empty); }
        }

        Statement ISqlStatements.GetRowsByDate
        {
            get
            {
                // The SQL Server column is datetime, so the bounds compare as dates without
                // conversion.
                string dateColumn = columnDate;
                return Tuple.Create(string.Format("SELECT * FROM {0} WHERE {1} >= @fromDate AND {1} <= @toDate ", tableName, dateColumn),
                                    ListModule.OfArray(new[] { "@fromDate", "@toDate" }));
            }
        }

        Statement ISqlStatements.GetRowsByMethod
        {
            get { return Tuple.Create(string.Format("SELECT * FROM {0} where Method = @method", tableName), ListModule.OfArray(new[] { "@method" })); }
        }

        Statement ISqlStatements.GetRowsByExceptionType
        {
            get { return Tuple.Create(string.Format("SELECT * FROM {0} where ExceptionType = @excType", tableName), ListModule.OfArray(new[] { "@excType" })); }
        }

        Statement ISqlStatements.GetRowById
        {
            get { return Tuple.Create(string.Format("SELECT * FROM {0} where ID = @id", tableName), ListModule.OfArray(new[] { "@id" })); }
        }

        Statement ISqlStatements.DeleteRowById
        {
            get { return Tuple.Create(string.Format("DELETE FROM {0} where ID = @id", tableName), ListModule.OfArray(new[] { "@id" })); }
        }

        Statement ISqlStatements.DeleteAllRows
        {
            get { return Tuple.Create(string.Format("DELETE FROM {0}", tableName), FSharpList<string>.Empty); }
        }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                return string.Format(@"                   
                    CREATE TABLE [dbo].[{0}](
                        [ID] [int] IDENTITY(1,1) NOT NULL,
                        [HostProcessID] [int] NOT NULL,
                        [Method] [VARCHAR] (200) NULL,
                        [IsWcfMethod] [BIT]  NULL,
                        [ExceptionType] [VARCHAR] (500) NOT NULL,
                        [Error] [TEXT] NOT NULL,
                        [FullError] [TEXT] NOT NULL,
                        [CreatedDate] [datetime] NOT NULL,
                     CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED 
                    (
                        [ID] ASC
                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
                    ) ON [PRIMARY]
                    ", tableName);
            }
        }

        string ITableCheckSqlStatement.TableExist
        {
            get
            {
                return string.Format(@"                    
                IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = '{0}'))
                    BEGIN
                        SELECT 'true'
                    END
                ELSE
                    BEGIN
                        SELECT 'false'
                    END
                    ", tableName);
            }
        }
    }
}

namespace BraviNo.FS.CyvaTor.DataAccess
{
    /// <summary>
    /// Carries one ServiceError row. Setters are private, so values are fixed after construction.
    /// </summary>
    [Serializable]
    public class ServiceErrorDTO
    {
        public ServiceErrorDTO(int id, int hostProcId, string methodName, bool isWcfMethod, string excType, string error, string fullError, DateTime createdDate)
        {
            this.id = id;
            this.hostProcId = hostProcId;
            this.methodName = methodName;
            this.isWcfMethod = isWcfMethod;
            this.excType = excType;
            this.error = error;
            this.fullError = fullError;
            this.createdDate = createdDate;
        }

        public int id { get; private set; }

        public int hostProcId { get; private set; }

        public string methodName { get; private set; }

        public bool isWcfMethod { get; private set; }

        public string excType { get; private set; }

        public string error { get; private set; }

        public string fullError { get; private set; }

        public DateTime createdDate { get; private set; }
    }
}
