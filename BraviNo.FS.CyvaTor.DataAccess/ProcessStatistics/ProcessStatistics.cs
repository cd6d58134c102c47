/*
 * Builds the SQL for a process statistics table in two dialects and runs it through the Table
 * class. Table picks AnsiSqlStatement when the provider is SQLite and otherwise TSqlStatement with
 * the given table name. Each statement is a tuple of SQL text and parameter names, listed in the
 * order their values must be supplied. Insert trims old rows and then adds one, with the row limit
 * formatted into the template at call time. The readers pair names with values by position and
 * turn DataTable rows into DTO arrays through getRows, with dates sent as text for SQLite and as
 * DateTime otherwise.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics
{
    /// <summary>
    /// SQLite statements with the table name fixed as ProcessStatistics.
    /// </summary>
    [Serializable()]
    public class AnsiSqlStatement : ISqlStatements
    {
        /// <summary>
        /// Holds no state, since every statement below is fixed text.
        /// </summary>
        public AnsiSqlStatement()
        {
        }

        string ITableCheckSqlStatement.TableName
        {
            get { return "ProcessStatistics"; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.DeleteByProcessID
        {
            get
            {
                // The name list matches the single placeholder, and Table pairs it with values by
                // position.
                return Tuple.Create("DELETE FROM ProcessStatistics WHERE HostProcessID = @hostProcId"
                    , ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.CountRows
        {
            get
            {
                // The empty parameter list means the scalar call passes no values; Table runs this
                // only when maxRows is zero or less.
                return Tuple.Create("SELECT COUNT(ID) FROM ProcessStatistics", FSharpList<string>.Empty);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.Insert
        {
            get
            {
                // Keeps the newest {0} rows by ID and then inserts, so with a limit of 100 the
                // table holds at most 101 rows after the insert. NULL in the first column lets
                // AUTOINCREMENT assign the ID.
                return Tuple.Create("\r\n                    DELETE FROM ProcessStatistics WHERE ID NOT IN (SELECT ID FROM ProcessStatistics ORDER BY ID DESC LIMIT {0});\r\n                    INSERT INTO ProcessStatistics VALUES(NULL,@hostProcId, @processorTime, @workingSet, @createdDate)\r\n\t                "
                    , ListModule.OfArray(new[] { "@hostProcId", "@processorTime", "@workingSet", "@createdDate" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetLatestStatOfProcessID
        {
            get
            {
                // Ordering by ID rather than CreatedDate returns the row inserted last, because
                // AUTOINCREMENT IDs only grow.
                return Tuple.Create("SELECT * FROM ProcessStatistics WHERE HostProcessID = @hostProcId ORDER BY ID DESC LIMIT 1"
                    , ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetStatisticsByProcessID
        {
            get
            {
                // There is no ORDER BY, so rows come back in whatever order the database returns
                // them.
                return Tuple.Create("SELECT * FROM ProcessStatistics WHERE HostProcessID = @hostProcId"
                    , ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetStatisticsByDate
        {
            get
            {
                // Compares CreatedDate through strftime with 'localtime', so the stored text and
                // the bounds should share this shape.
                string selectByDate = string.Format("strftime('%Y-%m-%d %H:%M:%f' , {0} , 'localtime')", "CreatedDate");
                // The same strftime expression fills both {0} slots, and both bounds are inclusive
                // text comparisons against strings built by Table.
                return Tuple.Create(string.Format("SELECT * FROM ProcessStatistics WHERE {0} >= @fromDate AND {0} <= @toDate ", selectByDate)
                    , ListModule.OfArray(new[] { "@fromDate", "@toDate" }));
            }
        }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                // CreatedDate is VARCHAR, so date ordering works only through the fixed-width text
                // format.
                return "\r\n               CREATE TABLE IF NOT EXISTS [ProcessStatistics]  (\r\n                [ID] INTEGER  PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n                [HostProcessID] INTEGER  NOT NULL,\r\n                [ProcessorTime] FLOAT  NULL,\r\n                [WorkingSet] FLOAT  NULL,\r\n                [CreatedDate] VARCHAR(50)  NOT NULL )\r\n                ";
            }
        }

        string ITableCheckSqlStatement.TableExist
        {
            // Always reports 'false'; the CREATE statement uses IF NOT EXISTS, so running it again
            // is harmless.
            get { return "SELECT 'false'"; }
        }
    }

    /// <summary>
    /// T-SQL statements for any table name given at construction; the name is inserted into the SQL
    /// text directly.
    /// </summary>
    [Serializable()]
    public class TSqlStatement : ISqlStatements
    {
        internal string tableName;

        /// <summary>
        /// The name is stored as given and used in every statement; string.Format renders a null
        /// name as empty text.
        /// </summary>
        public TSqlStatement(string tableName)
        {
            this.tableName = tableName;
        }

        string ITableCheckSqlStatement.TableName
        {
            get { return tableName; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.DeleteByProcessID
        {
            get
            {
                FSharpList<string> paramNames = ListModule.OfArray(new[] { "@hostProcId" });
                return Tuple.Create(string.Format("DELETE FROM {0} WHERE HostProcessID = @hostProcId", tableName), paramNames);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.CountRows
        {
            get
            {
                return Tuple.Create(string.Format("SELECT COUNT(ID) FROM {0}", tableName), FSharpList<string>.Empty);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.Insert
        {
            // No ID value is supplied because the IDENTITY column fills it, so the four parameters
            // map to the remaining four columns in table order.
            get
            {
                // The table name is formatted in first and __LIMIT__ becomes {0} afterward, so the
                // row limit can be formatted in later without clashing with the name.
                return Tuple.Create(string.Format("\r\n                    DELETE FROM {0} WHERE ID NOT IN (SELECT TOP __LIMIT__ ID FROM {0} ORDER BY ID DESC  );\r\n                    INSERT INTO {0} VALUES(@hostProcId, @processorTime, @workingSet, @createdDate)\r\n\t                ", tableName).Replace("__LIMIT__", "{0}")
                    , ListModule.OfArray(new[] { "@hostProcId", "@processorTime", "@workingSet", "@createdDate" }));
            }
        }

        /// <summary>
        /// Returns an array holding at most one row.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetLatestStatOfProcessID
        {
            get
            {
                // TOP 1 with ORDER BY ID DESC yields the row with the highest identity value, so
                // the result holds at most one row.
                return Tuple.Create(string.Format("SELECT TOP 1 * FROM {0} WHERE HostProcessID = @hostProcId ORDER BY ID DESC", tableName)
                    , ListModule.OfArray(new[] { "@hostProcId" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetStatisticsByProcessID
        {
            get
            {
                FSharpList<string> paramNames = ListModule.OfArray(new[] { "@hostProcId" });
                return Tuple.Create(string.Format("SELECT * FROM {0} WHERE HostProcessID = @hostProcId", tableName), paramNames);
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetStatisticsByDate
        {
            get
            {
                // CreatedDate is a datetime column here, and Table passes DateTime bounds, so both
                // ends are inclusive date comparisons.
                return Tuple.Create(string.Format("SELECT * FROM {0} WHERE {1} >= @fromDate AND {1} <= @toDate ", tableName, "CreatedDate")
                    , ListModule.OfArray(new[] { "@fromDate", "@toDate" }));
            }
        }

        string ITableCheckSqlStatement.CreateTable
        {
            get
            {
                // There is no IF NOT EXISTS guard, so running this on an existing table fails in
                // SQL Server; TableExist is the check to run first. The primary key constraint is
                // named PK_ followed by the table name.
                return string.Format("                   \r\n                    CREATE TABLE [dbo].[{0}](\r\n\t                    [ID] [int] IDENTITY(1,1) NOT NULL,\r\n\t                    [HostProcessID] [int] NULL,\r\n\t                    [ProcessorTime] [float] NULL,\r\n\t                    [WorkingSet] [float] NULL,\r\n\t                    [CreatedDate] [datetime] NULL,\r\n                     CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED \r\n                    (\r\n\t                    [ID] ASC\r\n                    )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n                    ) ON [PRIMARY]\r\n                    ", tableName);
            }
        }

        /// <summary>
        /// Yields a single cell holding the text 'true' or 'false'.
        /// </summary>
        string ITableCheckSqlStatement.TableExist
        {
            get
            {
                // Single quotes in the name are doubled so the name stays inside the string
                // literal.
                return string.Format("                    \r\n                IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = '{0}'))\r\n\t                BEGIN\r\n                        SELECT 'true'\r\n                    END\r\n                ELSE\r\n                    BEGIN\r\n                        SELECT 'false'\r\n                    END\r\n                    ", (tableName ?? "").Replace("'", "''"));
            }
        }
    }

    /// <summary>
    /// Writes and reads CPU and memory samples, with provider-specific SQL chosen as in the service
    /// error table.
    /// </summary>
    [Serializable()]
    public class Table
    {
        /// <summary>
        /// Every read and write goes through this manager.
        /// </summary>
        internal IDBManager db = null;
        /// <summary>
        /// Chosen once in the constructor and never changed afterward.
        /// </summary>
        internal ISqlStatements sql = null;
        /// <summary>
        /// Kept so that selectByDbProv can pick the value shape per provider on each call.
        /// </summary>
        internal string dbProvider = null;

        internal Table(IDBManager db, string dbProvider, string tableName)
        {
            this.db = db;
            ISqlStatements ansiSql = new AnsiSqlStatement();
            ISqlStatements tSql = new TSqlStatement(tableName);
            // Both statement sets are built, but only one is kept; for SQLite the tableName
            // argument has no effect because that table name is fixed.
            this.sql = SqlTypeProvider.isUsingSQLite(dbProvider) ? ansiSql : tSql;
            this.dbProvider = dbProvider;
        }

        /// <summary>
        /// Returns the first argument for a SQLite provider and the second for any other, so dates
        /// go as text to SQLite and as DateTime elsewhere.
        /// </summary>
        internal object selectByDbProv(object sqliteValue, object otherValue)
        {
            return SqlTypeProvider.isUsingSQLite(dbProvider) ? sqliteValue : otherValue;
        }

        /// <summary>
        /// Wraps a statement getter as an F# function of unit; the getter runs when DBHelper
        /// invokes the function, not when it is wrapped.
        /// </summary>
        static FSharpFunc<Unit, Tuple<string, FSharpList<string>>> query(Func<Tuple<string, FSharpList<string>>> getStatement)
        {
            return FSharpFunc<Unit, Tuple<string, FSharpList<string>>>.FromConverter(_ => getStatement());
        }

        public void Insert(int maxRows, int hostProcId, double processorTime, double workingSet)
        {
            // Both candidate values are computed from separate DateTime.Now reads, and only one is
            // kept; the SQLite text carries the offset through the K specifier.
            object createdDate = selectByDbProv(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK"), DateTime.Now);
            // The template still contains {0}, which is filled with the row limit below.
            Tuple<string, FSharpList<string>> statement = sql.Insert;
            FSharpList<string> paramNames = statement.Item2;
            string sqlTemplate = statement.Item1;

            int rows;
            // A limit of zero or less keeps the current row count; for example, 250 rows keeps 250
            // before inserting, so the table grows by one. If the count is unavailable, 100 is
            // used.
            if (maxRows <= 0)
            {
                // A null option is F#'s None, meaning no scalar came back.
                FSharpOption<object> count = DBHelper.execScalar(db, query(() => sql.CountRows), FSharpList<object>.Empty);
                // With 250 existing rows, rows becomes 250, so the delete removes nothing and the
                // insert makes 251.
                rows = (count == null) ? 100 : Convert.ToInt32(count.Value);
            }
            else
            {
                // A positive limit is used as given; with 100, the delete keeps the 100 highest
                // IDs before the new row is added.
                rows = maxRows;
            }

            // Format puts the limit into the template, giving for example LIMIT 100 for SQLite or
            // TOP 100 for T-SQL. The value list must stay in the same order as paramNames.
            DBHelper.execNonQueryAsync(db
                , query(() => Tuple.Create(string.Format(sqlTemplate, rows), paramNames))
                , ListModule.OfArray(new object[] { hostProcId, processorTime, workingSet, createdDate }));
        }

        public ProcessStatisticsDTO[] GetStatisticsByProcessID(int id)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetStatisticsByProcessID;

            // Zip pairs names with values by position, and F# List.zip requires both lists to have
            // the same length, here one each.
            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { id })));
        }

        public ProcessStatisticsDTO[] GetLatestStatOfProcessID(int id)
        {
            Tuple<string, FSharpList<string>> statement = sql.GetLatestStatOfProcessID;

            // The statement limits the result, so the returned array has at most one element.
            return getRows(statement.Item1, ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { id })));
        }

        public ProcessStatisticsDTO[] GetStatisticsByDate(DateTime fromDate, DateTime toDate)
        {
            // The same format string as Insert is used, so SQLite compares text of the same shape
            // it stored.
            object fromValue = selectByDbProv(fromDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), fromDate);
            object toValue = selectByDbProv(toDate.ToString("yyyy-MM-dd HH:mm:ss.fffK"), toDate);
            Tuple<string, FSharpList<string>> statement = sql.GetStatisticsByDate;

            return getRows(statement.Item1
                , ListModule.Zip(statement.Item2, ListModule.OfArray(new object[] { fromValue, toValue })));
        }

        internal ProcessStatisticsDTO[] getRows(string sql, FSharpList<Tuple<string, object>> paramCollection)
        {
            // A null option here means GetDataTable returned None.
            FSharpOption<DataTable> result = db.GetDataTable(sql, paramCollection);
            if (result != null)
            {
                DataTable dt = result.Value;
                // Only a table with at least one row is mapped to DTOs through the sequence; a
                // missing or empty table falls through to the empty array.
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                    return SeqModule.ToArray(new Bootstrap.ProcessStatisticsHelpers.ProcessStatisticsSequence(dt, null, null, 0, null));
            }

            // Callers get an empty array instead of null when nothing matches.
            return new ProcessStatisticsDTO[0];

        }
    }
}
