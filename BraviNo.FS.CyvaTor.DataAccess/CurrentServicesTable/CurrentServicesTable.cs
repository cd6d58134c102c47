/*
 * Holds the SQL for a table of hosted services in two dialects and runs it against a database.
 * AnsiSqlStatement carries the SQLite forms. TSqlStatement reuses them for every statement except
 * the insert, table creation and existence check, which it writes for SQL Server. Table picks one
 * dialect once, in its constructor, from the provider name; each public method then builds a list
 * of parameter values and hands DBHelper a query object built from the Table. Each statement pairs
 * SQL text with a list of parameter names, and each Table method builds its values in the same
 * order as that name list.
 */
namespace BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable {
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    /// <summary>
    /// SQLite dialect: every statement names the CurrentServices table directly and pairs its SQL
    /// with its parameter names.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class AnsiSqlStatement : ISqlStatements {
        public AnsiSqlStatement() {
        }

        string ITableCheckSqlStatement.TableName {
            get { return "CurrentServices"; }
        }

        /// <summary>
        /// Stamps the row found by service name and path with a host process id, a heartbeat time
        /// and a status. The name order (pid, last, svc, stat, path) is the order
        /// Table.UpdateServiceHeartbeat builds its values in, not the order the placeholders appear
        /// in the SQL.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.UpdateServiceHeartbeat {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "UPDATE CurrentServices SET HostProcessID=@pid, LastHeartbeat = @last, Status = @stat WHERE ServiceName = @svc AND Path=@path",
                    ListModule.OfArray(new[] { "@pid", "@last", "@svc", "@stat", "@path" }));
            }
        }

        /// <summary>
        /// Only GroupName changes; rows are keyed by ServiceName plus Path, the same pair that the
        /// other updates and CountService use.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.UpdateServiceGroup {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "UPDATE CurrentServices SET GroupName=@GroupName WHERE ServiceName = @ServiceName AND Path=@path ",
                    ListModule.OfArray(new[] { "@GroupName", "@ServiceName", "@path" }));
            }
        }

        /// <summary>
        /// Sets Status, AdminEndpointAddress and Message but leaves LastHeartbeat, HostProcessID
        /// and GroupName untouched, which is what Table.InsertRow falls back to when a row already
        /// exists.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.UpdateService {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "UPDATE CurrentServices SET Status=@Status, AdminEndpointAddress=@AdminEndpointAddress, Message=@Message WHERE ServiceName = @ServiceName AND Path=@path ",
                    ListModule.OfArray(new[] { "@Status", "@AdminEndpointAddress", "@Message", "@ServiceName", "@path" }));
            }
        }

        /// <summary>
        /// Yields one number that Table.InsertRow uses to choose between inserting and updating;
        /// zero means no row has this service name and path.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.CountService {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT COUNT(*) FROM CurrentServices WHERE ServiceName=@ServiceName AND Path=@path",
                    ListModule.OfArray(new[] { "@ServiceName", "@path" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "INSERT INTO CurrentServices VALUES(NULL,@adminHostUrl,@status,@svcType,@dtNow , @path, @msg,@dtNow, @procId, @groupName, @repoLocation, @uniqueID, @serviceAssembly)",
                    ListModule.OfArray(new[] { "@adminHostUrl", "@status", "@svcType", "@path", "@msg", "@dtNow", "@procId", "@groupName", "@repoLocation", "@uniqueID", "@serviceAssembly" }));
            }
        }

        /// <summary>
        /// Keys on AdminEndpointAddress and ServiceName, not on the ServiceName and Path pair that
        /// the updates use.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetService {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT * FROM CurrentServices WHERE AdminEndpointAddress=@AdminEndpointAddress AND ServiceName=@ServiceName",
                    ListModule.OfArray(new[] { "@AdminEndpointAddress", "@ServiceName" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.DeleteRowByID {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "DELETE FROM CurrentServices WHERE ID = @ID ",
                    ListModule.OfArray(new[] { "@ID" }));
            }
        }

        /// <summary>
        /// Takes no parameters, hence the empty name list; DISTINCT applies to the address and name
        /// pair together.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.GetDistinctHosts {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "SELECT DISTINCT AdminEndpointAddress, ServiceName FROM CurrentServices",
                    FSharpList<string>.Empty);
            }
        }

        /// <summary>
        /// IF NOT EXISTS makes this a no-op on a database that already has the table.
        /// RepositoryLocation and UniqueID are the only NOT NULL columns, and GroupName defaults to
        /// 'My Services'.
        /// </summary>
        string ITableCheckSqlStatement.CreateTable {
            get {
                return "\r\n                CREATE TABLE IF NOT EXISTS [CurrentServices] (\r\n                [ID] INTEGER  PRIMARY KEY AUTOINCREMENT NULL,\r\n                [AdminEndpointAddress] TEXT  NULL,\r\n                [Status] VARCHAR(20)  NULL,\r\n                [ServiceName] VARCHAR(100)  NULL,\r\n                [LastHeartbeat] VARCHAR(30)  NULL,\r\n                [Path] TEXT  NULL,\r\n                [Message] TEXT  NULL,\r\n                [DateHosted] VARCHAR(30)  NULL,\r\n                [HostProcessID] INTEGER  NULL,\r\n                [GroupName] TEXT DEFAULT 'My Services' NULL,\r\n                [RepositoryLocation] VARCHAR(256)  NOT NULL,\r\n                [UniqueID] VARCHAR(20)  NOT NULL,\r\n                [ServiceAssembly] VARCHAR(150)  NULL\r\n                )\r\n                ";
            }
        }

        /// <summary>
        /// Answers 'false' without querying; for SQLite the existence guard lives in CreateTable
        /// instead.
        /// </summary>
        string ITableCheckSqlStatement.TableExist {
            get { return "SELECT 'false'"; }
        }
    }

    /// <summary>
    /// SQL Server dialect built by delegation. Every row statement except InsertRow comes from an
    /// internal AnsiSqlStatement, because that SQL has nothing dialect-specific; only the insert,
    /// CreateTable and TableExist differ.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class TSqlStatement : ISqlStatements {
        public TSqlStatement() {
            this.ansi = new global::BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.AnsiSqlStatement();
            this.tableName = "CurrentServices";
        }

        /// <summary>
        /// Source of every delegated statement, set once in the constructor.
        /// </summary>
        internal ISqlStatements ansi;

        /// <summary>
        /// Feeds both TableName and the name check formatted into TableExist.
        /// </summary>
        internal string tableName;

        string ITableCheckSqlStatement.TableName {
            get { return this.tableName; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.UpdateServiceHeartbeat {
            get { return this.ansi.UpdateServiceHeartbeat; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.UpdateServiceGroup {
            get { return this.ansi.UpdateServiceGroup; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.UpdateService {
            get { return this.ansi.UpdateService; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.CountService {
            get { return this.ansi.CountService; }
        }

        /// <summary>
        /// The SQLite insert minus the leading NULL: SQL Server fills the IDENTITY column ID itself
        /// and skips it in a positional VALUES list, so the twelve placeholders map onto the twelve
        /// remaining columns. The name list and its order are unchanged, so Table.InsertRow builds
        /// one values list for either dialect.
        /// </summary>
        Tuple<string, FSharpList<string>> ISqlStatements.InsertRow {
            get {
                return new Tuple<string, FSharpList<string>>(
                    "INSERT INTO CurrentServices VALUES(@adminHostUrl,@status,@svcType,@dtNow , @path, @msg,@dtNow, @procId, @groupName, @repoLocation, @uniqueID, @serviceAssembly)",
                    ListModule.OfArray(new[] { "@adminHostUrl", "@status", "@svcType", "@path", "@msg", "@dtNow", "@procId", "@groupName", "@repoLocation", "@uniqueID", "@serviceAssembly" }));
            }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetService {
            get { return this.ansi.GetService; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.DeleteRowByID {
            get { return this.ansi.DeleteRowByID; }
        }

        Tuple<string, FSharpList<string>> ISqlStatements.GetDistinctHosts {
            get { return this.ansi.GetDistinctHosts; }
        }

        /// <summary>
        /// Has no existence guard, so SQL Server rejects it if the table is already there;
        /// TableExist is the check for that. The GroupName default is added by a separate ALTER
        /// TABLE in the same batch, and ID is an IDENTITY clustered primary key.
        /// </summary>
        string ITableCheckSqlStatement.CreateTable {
            get {
                return "                   \r\n                CREATE TABLE [dbo].[CurrentServices](\r\n\t                [ID] [int] IDENTITY(1,1) NOT NULL,\r\n                    [AdminEndpointAddress] [VARCHAR] (500)  NULL,\r\n                    [Status] [VARCHAR] (20)  NULL,\r\n                    [ServiceName]  [VARCHAR](200)  NULL,\r\n                    [LastHeartbeat]  [VARCHAR](30)  NULL,\r\n                    [Path]  [VARCHAR] (256)  NULL,\r\n                    [Message] [TEXT]  NULL,\r\n                    [DateHosted] [VARCHAR] (30)  NULL,\r\n                    [HostProcessID] [INT]  NULL,\r\n                    [GroupName] [TEXT]  NULL,\r\n                    [RepositoryLocation] [VARCHAR] (256)  NOT NULL,\r\n                    [UniqueID] [VARCHAR] (20)  NOT NULL,\r\n                    [ServiceAssembly] VARCHAR(150)  NULL\r\n\r\n                    CONSTRAINT [PK_CurrentServices] PRIMARY KEY CLUSTERED \r\n                (\r\n\t                [ID] ASC\r\n                )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]\r\n                ) ON [PRIMARY]\r\n\r\n                ALTER TABLE [dbo].[CurrentServices] ADD  CONSTRAINT [MyServices_CurrentServices_GroupName]  DEFAULT ('My Services') FOR [GroupName]\r\n                \r\n            ";
            }
        }

        /// <summary>
        /// Returns one row holding 'true' or 'false' according to whether a dbo table named
        /// tableName exists. tableName is formatted straight into the text and is fixed by the
        /// constructor.
        /// </summary>
        string ITableCheckSqlStatement.TableExist {
            get {
                return string.Format("                    \r\n                IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND  TABLE_NAME = '{0}'))\r\n\t                BEGIN\r\n                        SELECT 'true'\r\n                    END\r\n                ELSE\r\n                    BEGIN\r\n                        SELECT 'false'\r\n                    END\r\n                    ", this.tableName);
            }
        }
    }

    /// <summary>
    /// Runs the chosen statements through one database manager. Each method is a single DBHelper
    /// call except two: InsertRow counts and then inserts or updates, and GetDistinctHosts reads
    /// pairs and then looks each one up.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class Table {
        internal global::BraviNo.FS.CyvaTor.DataAccess.IDBManager db;
        /// <summary>
        /// Dialect chosen in the constructor and fixed for the life of the object.
        /// </summary>
        internal global::BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.ISqlStatements sql;


        internal Table(global::BraviNo.FS.CyvaTor.DataAccess.IDBManager db, string dbProvider) {
            this.db = db;
            {
                global::BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.ISqlStatements ansiSql = new global::BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.AnsiSqlStatement();
                global::BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.ISqlStatements tSql = new global::BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.TSqlStatement();
                global::BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.ISqlStatements chosen;
                // Any provider that isUsingSQLite rejects gets the SQL Server dialect; there is no
                // third choice. Both statement objects are built and the unused one is dropped.
                if (global::BraviNo.FS.CyvaTor.DataAccess.SqlTypeProvider.isUsingSQLite(dbProvider)) {
                    chosen = ansiSql;
                }
                else {
                    chosen = tSql;
                }
                this.sql = chosen;
            }
        }

        public int UpdateServiceHeartbeat<TStatus>(string svcType, string path, TStatus status, DateTime beat) {
            // The host process id is always the id of the process calling this method, never one
            // passed in.
            FSharpList<object> values = ListModule.OfArray(new object[] { System.Diagnostics.Process.GetCurrentProcess().Id, beat, svcType, status, path });
            return DBHelper.execNonQuery(this.db, new global::Bootstrap.CurrentServiceQueries.UpdateHeartbeatSql(this), values);
        }

        public int UpdateServiceGroup(string groupName, string svcType, string path) {
            FSharpList<object> values = ListModule.OfArray(new object[] { groupName, svcType, path });
            return DBHelper.execNonQuery(this.db, new global::Bootstrap.CurrentServiceQueries.UpdateGroupSql(this), values);
        }

        public int UpdateService<TStatus>(string adminHostUrl, TStatus status, string svcType, string path, string msg) {
            // A null adminHostUrl is written as an empty string rather than left null; an empty
            // input stays empty.
            string adminUrl = string.IsNullOrEmpty(adminHostUrl) ? "" : adminHostUrl;
            FSharpList<object> values = ListModule.OfArray(new object[] { status, adminUrl, msg, svcType, path });
            return DBHelper.execNonQuery(this.db, new global::Bootstrap.CurrentServiceQueries.UpdateServiceSql(this), values);
        }

        public int InsertRow<TGroup, TStatus, TRepo, TUniqueId>(TGroup groupName, string adminHostUrl, TStatus status, string svcType, string path, string msg, TRepo repoLocation, TUniqueId uniqueID, string serviceAssemblyFileName) {
            // Checks first whether a row with this svcType and path exists; svcType is what fills
            // ServiceName.
            FSharpOption<object> countResult = DBHelper.execScalar(this.db, new global::Bootstrap.CurrentServiceQueries.CountServiceSql(this), ListModule.OfArray(new object[] { svcType, path }));
            // An F# None option arrives as null and counts as zero, so an empty result leads to an
            // insert.
            int count = countResult == null ? 0 : Convert.ToInt32(countResult.Value);
            if (count == 0) {
                // Local time with milliseconds and the K offset suffix; this one string fills both
                // LastHeartbeat and DateHosted.
                string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffK");
                FSharpList<object> values = ListModule.OfArray(new object[] {
                    adminHostUrl, status, svcType, path, msg, now,
                    System.Diagnostics.Process.GetCurrentProcess().Id,
                    groupName, repoLocation, uniqueID, serviceAssemblyFileName });
                return DBHelper.execNonQuery(this.db, new global::Bootstrap.CurrentServiceQueries.InsertRowSql(this), values);
            }
            // When the count is above zero, only status, address and message are updated.
            // groupName, repoLocation, uniqueID and serviceAssemblyFileName are ignored, and the
            // existing row keeps its own values for them.
            return this.UpdateService<TStatus>(adminHostUrl, status, svcType, path, msg);
        }

        public FSharpOption<global::BraviNo.FS.CyvaTor.DataAccess.CurrentServiceDTO> GetService<TAdminUrl, TSvcName>(TAdminUrl adminUrl, TSvcName svcName) {
            FSharpList<object> values = ListModule.OfArray(new object[] { adminUrl, svcName });
            // The result is an option, so a caller has to handle the empty case when nothing
            // matches the address and name.
            return DBHelper.execReader<global::BraviNo.FS.CyvaTor.DataAccess.CurrentServiceDTO>(this.db, new global::Bootstrap.CurrentServiceQueries.GetServiceSql(this), values, new global::Bootstrap.CurrentServiceQueries.CurrentServiceMapper());
        }

        public void DeleteRowByID<TId>(TId id) {
            // The value DBHelper returns is discarded, so the caller cannot tell whether a row was
            // removed.
            DBHelper.execNonQuery(this.db, new global::Bootstrap.CurrentServiceQueries.DeleteRowByIdSql(this), ListModule.OfArray(new object[] { id }));
        }

        public FSharpList<global::BraviNo.FS.CyvaTor.DataAccess.CurrentServiceDTO> GetDistinctHosts() {
            // Reads the distinct address and name pairs; a null option maps to an empty list
            // below.
            FSharpOption<FSharpList<Tuple<string, string>>> hosts = DBHelper.execReader<FSharpList<Tuple<string, string>>>(this.db, new global::Bootstrap.CurrentServiceQueries.GetDistinctHostsSql(this), FSharpList<object>.Empty, new global::Bootstrap.CurrentServiceQueries.RowPairListFunc());
            if (hosts == null) {
                return FSharpList<global::BraviNo.FS.CyvaTor.DataAccess.CurrentServiceDTO>.Empty;
            }
            // Choose keeps only the pairs for which the lookup returns Some, so pairs without a
            // match drop out of the result.
            return ListModule.Choose<Tuple<string, string>, global::BraviNo.FS.CyvaTor.DataAccess.CurrentServiceDTO>(new global::Bootstrap.CurrentServiceQueries.ServiceLookupFunc(this), hosts.Value);
        }

        public FSharpList<global::BraviNo.FS.CyvaTor.DataAccess.CurrentServiceDTO> GetNotOpenServices() {
            // Works on a fresh GetDistinctHosts result on every call and keeps the DTOs that the
            // HostStateFilter predicate accepts.
            return ListModule.Filter<global::BraviNo.FS.CyvaTor.DataAccess.CurrentServiceDTO>(new global::Bootstrap.CurrentServiceQueries.HostStateFilter(), this.GetDistinctHosts());
        }
    }
}
