/*
 * Supplies the SQL text and parameter names for storing and reading service error records in a
 * ServiceError table, one class for SQLite-style SQL and one for SQL Server. Each statement comes
 * back as a pair of SQL text and an F# list of the parameter names it expects, which is empty when
 * the statement takes none. Both classes implement ISqlStatements, and the explicit
 * ITableCheckSqlStatement members show that ISqlStatements inherits that interface. The SQLite
 * class always uses the table name ServiceError, while the SQL Server class puts its constructor's
 * table name into every statement.
 */
using System;
using Microsoft.FSharp.Collections;
using Statement = System.Tuple<string, Microsoft.FSharp.Collections.FSharpList<string>>;

// SERVICE ERROR statements for ansi and T-SQL
namespace BraviNo.FS.CyvaTor.DataAccess.ServiceError
{
    /// <summary>
    /// SQLite flavour with a fixed table name and no state.
    /// </summary>
    [Serializable]
    public class AnsiSqlStatement : ISqlStatements
    {
        string ITableCheckSqlStatement.TableName
        {
            get { return "ServiceError"; }
        }

        Statement ISqlStatements.InsertRow
        {
            get
            {
                // The returned text keeps a literal {0} placeholder for the row cap, so it must be
                // formatted with that count before it runs. Before each insert, the DELETE keeps
                // only the newest {0} IDs. Values bind by column position: NULL lets AUTOINCREMENT
                // assign ID, @topMsg fills Error and @error fills FullError.
                return Tuple.Create(@"
                    DELETE FROM ServiceError WHERE ID NOT IN (SELECT ID FROM ServiceError ORDER BY ID DESC LIMIT {0});
                    INSERT INTO ServiceError VALUES(NULL,@hostProcId, @method, @isWcfMethod, @excType, @topMsg,  @error, @dtNow)
                    ", ListModule.OfArray(new[] { "@hostProcId", "@method", "@isWcfMethod", "@excType", "@topMsg", "@error", "@dtNow" }));
            }
        }

        Statement ISqlStatements.GetRows
        {
            get { return Tuple.Create("SELECT * FROM ServiceError order by ID DESC", FSharpList<string>.Empty); }
        }

        Statement ISqlStatements.GetDistinctMethods
        {
            // DISTINCT applies to the pair of Method and IsWcfMethod, so a method logged with both
            // flag values yields two rows.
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
                // strftime turns the stored CreatedDate into fixed-width local-time text, so the
                // >= and <= text comparisons follow time order. The @fromDate and @toDate values
                // must use the same text layout to compare correctly.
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
                // IF NOT EXISTS makes this a no-op when the table is already there.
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

        string ITableCheckSqlStatement.TableExist
        {
            // Always reports the table as missing, and CREATE TABLE IF NOT EXISTS keeps that from
            // failing.
            get { return "SELECT 'false'"; }
        }
    }

    /// <summary>
    /// SQL Server flavour; its only state is the table name given at construction.
    /// </summary>
    [Serializable]
    public class TSqlStatement : ISqlStatements
    {
        /// <summary>
        /// Marker that holds the place of the row-cap placeholder while the table name is formatted
        /// in.
        /// </summary>
        private const string limit = "__LIMIT__";
        private const string columnDate = "CreatedDate";

        private readonly string tableName;

        /// <summary>
        /// The name is used verbatim in every statement and is not quoted. CreateTable and
        /// TableExist place it under the dbo schema.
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
                // string.Format would consume a literal {0}, so the cap is formatted in as the
                // marker and then swapped back. For example, with the table name Err the text
                // becomes "SELECT TOP {0} ID FROM Err", which the caller formats with the cap. ID
                // is left out of VALUES because IDENTITY generates it.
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
                // CreatedDate is a datetime column here, so unlike the SQLite version it is
                // compared directly with the parameters.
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
                // Lacks IF NOT EXISTS, so running it when the table already exists fails.
                // TableExist has to be checked first.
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
                // Returns one value, the text 'true' or 'false', and only tables in the dbo schema
                // count.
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
