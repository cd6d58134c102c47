/*
 * Checks each data-access table against a SQLite database kept in a temporary data folder.
 * TestData's static constructor runs before any table is opened: it redirects XDG_DATA_HOME,
 * creates the app data folder, takes the connection string and installs a logger that writes to
 * the Log table as a random process id. Tests call the empty TestData.Init only to trigger that
 * constructor. Each test writes rows under the fixed host id 7 or a fresh Guid, reads them back
 * through the table's queries, and usually deletes them again.
 */
using System;
using System.IO;
using System.Linq;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable;
using BraviNo.FS.CyvaTor.DataAccess.LogTable;
using BraviNo.FS.CyvaTor.DataAccess.MessageInspector;
using BraviNo.FS.CyvaTor.DataAccess.MessageStatistics;
using BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics;
using BraviNo.FS.CyvaTor.DataAccess.RecentPaths;
using BraviNo.FS.CyvaTor.DataAccess.ServiceError;
using BraviNo.FS.CyvaTor.DataAccess.StoredServiceConfig;
using BraviNo.FS.CyvaTor.Entities;
using Xunit;

// The data folder is redirected for the whole process, which the other tests' programs inherit.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A temporary data folder (set before the code first reads it) and the logger, writing as process Pid.</summary>
    static class TestData
    {
        public const string Prov = "System.Data.SQLite";
        public static readonly string Con;
        /// <summary>
        /// Drawn from [100000, 999999), so log rows from another run rarely share the id.
        /// </summary>
        public static readonly int Pid = new Random().Next(100000, 999999);

        static TestData()
        {
            // Set first, so that appDataPath and the connection string read just after point into
            // the temporary folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Install.TempDir());
            Utils.createDir(Utils.appDataPath);
            Con = DBHelper.tsqlConString;
            // From here on, Logger lines go to the Log table under the "Tests" name and Pid.
            Logger.setup(DbLogWriter.writer("Tests", Prov, Con, Pid));
        }

        /// <summary>
        /// Has no body; calling it only makes sure the static constructor has run.
        /// </summary>
        public static void Init() { }

        /// <summary>The repository of a service, its data folder made as the GUI does after hosting.</summary>
        public static Tuple<string, string, string> Repo(string svc)
        {
            // Creates the service's data file as hosting does; the tuple is provider, connection
            // string and table name, the form the table factories take.
            DBHelper.setupDbFile(svc, "");
            return Tuple.Create(Prov, Con, Utils.getTableName(svc));
        }
    }

    public class DataAccessTests
    {
        /// <summary>
        /// The host process id that the table tests store and query by.
        /// </summary>
        const int Host = 7;

        public DataAccessTests() { TestData.Init(); }

        [Fact]
        public void Logger_lines_reach_the_Log_table_and_are_read_by_process_and_level_and_deleted()
        {
            var log = LogTableOps.getInstanceForCS(TestData.Prov, TestData.Con);
            // Cleared first so rows left by an earlier run with the same Pid are not counted.
            log.DeleteLogsByHostProcessId(TestData.Pid);
            Logger.logError("e");
            Logger.logWarn("w");
            Logger.logInfo("i");
            Logger.logDebug("d");
            var all = log.GetLogsByHostProcessId(TestData.Pid);
            // Error, warning and info lines are stored in order, while the debug line is not.
            Assert.Equal(new[] { "e", "w", "i" }, all.Select(l => l.Message));
            Assert.Equal(new[] { "Error", "Warning", "Info" }, all.Select(l => l.LogLevel.ToString()));
            Assert.Equal("Tests", all[0].ProcessName);
            Assert.Equal("e", log.GetErrorLogsByHostProcessId(TestData.Pid).Single().Message);
            Assert.Equal("w", log.GetWarningLogsByHostProcessId(TestData.Pid).Single().Message);
            Assert.Contains(TestData.Pid, log.GetAllProcessIds());
            log.DeleteLogsByHostProcessId(TestData.Pid);
            Assert.Empty(log.GetLogsByHostProcessId(TestData.Pid));
        }

        [Fact]
        public void CurrentServices_stores_updates_and_deletes_a_service()
        {
            var t = CurrentServiceTableOps.getInstance.Invoke(Tuple.Create(TestData.Prov, TestData.Con));
            string url = "net.pipe://localhost/" + Guid.NewGuid();
            // Inserted in the Hosting state; the group is then changed by service name and path.
            t.InsertRow("G", url, HostState.Hosting, "Echo.Service", "/svc", "", "Echo.Service-1", "1", "echo.dll");
            t.UpdateServiceGroup("G2", "Echo.Service", "/svc");
            // GetService returns an option looked up by admin url and service name; after the
            // delete it is null.
            var row = t.GetService(url, "Echo.Service").Value;
            Assert.Equal(new object[] { "/svc", "G2", "echo.dll" }, new object[] { row.Path, row.group, row.svcAssemblyFile });
            // A service in the Hosting state counts as not open.
            Assert.Contains(t.GetNotOpenServices(), s => s.AdminUrl == url);
            t.DeleteRowByID(row.ID);
            Assert.Null(t.GetService(url, "Echo.Service"));
        }

        [Fact]
        public void MessageStatistics_counts_a_request_and_its_response()
        {
            var t = MessageStatisticsTableOps.getInstance.Invoke(TestData.Repo("Echo.Stats"));
            t.SaveRequest(10, Host, "act", "m1", "http://x", "text", 100, "Echo");
            // The response is matched to its request by the message id m1.
            t.SaveResponse("m1", "text", 200, false);
            var c = t.GetMessageCounts(Host).Single();
            // The counts are grouped by method: one request, one response and no faults for Echo.
            Assert.Equal(new object[] { "Echo", 1, 1, 0 }, new object[] { c.methodName, c.requestCount, c.responseCount, c.faultsCount });
            var m = t.GetMessageStatByProcId(Host).Single();
            Assert.Equal(new object[] { "m1", 100L, 200L, false }, new object[] { m.msgId, m.reqSize, m.respSize, m.isFault });
        }

        [Fact]
        public void MessageInspector_stores_and_deletes_messages_of_a_process()
        {
            var repo = TestData.Repo("Echo.Inspector");
            var t = MessageInspectorTableOps.getInstanceForCS(repo.Item1, repo.Item2, repo.Item3);
            t.InsertRow(10, "m1", Host, "<a/>", "act", "http://x", true, "Echo");
            var m = t.GetMessagesByHostProcessId(Host).Single();
            // Fields come back as stored, with the request flag kept true.
            Assert.Equal(new object[] { "m1", "<a/>", "http://x", true, "Echo" }, new object[] { m.MessageID, m.Message, m.To, m.IsRequest, m.MethodName });
            Assert.Single(t.GetMessagesByMessageId("m1"));
            t.DeleteLogsByHostProcessId(Host);
            Assert.Empty(t.GetMessagesByHostProcessId(Host));
        }

        [Fact]
        public void ProcessStatistics_stores_samples_of_a_process()
        {
            var t = ProcessStatisticsTableOps.getInstance.Invoke(TestData.Repo("Echo.Process"));
            t.Insert(10, Host, 12.5, 2048);
            var s = t.GetLatestStatOfProcessID(Host).Single();
            // CPU 12.5 and memory 2048 KB come back unchanged as the latest sample.
            Assert.Equal(new[] { 12.5, 2048 }, new[] { s.CpuUsage, s.MemoryUsageKB });
            Assert.Single(t.GetStatisticsByProcessID(Host));
        }

        [Fact]
        public void ServiceError_stores_and_deletes_errors()
        {
            var t = ServiceErrorTableOps.getInstance.Invoke(TestData.Repo("Echo.Errors"));
            t.InsertRow(10, Host, new InvalidOperationException("boom"));
            var e = t.GetRows().Single();
            Assert.Equal(new object[] { Host, "InvalidOperationException", "boom" }, new object[] { e.hostProcId, e.excType, e.error });
            // The distinct exception types list each type once.
            Assert.Equal(new[] { "InvalidOperationException" }, t.GetDistinctExceptionTypes());
            t.DeleteAllRows();
            Assert.Empty(t.GetRows());
            // A thrown exception's trace without a SyncInvoke frame gives no method name.
            try { throw new InvalidOperationException("boom"); } catch (Exception x) { t.InsertRow(10, Host, x); }
            Assert.Equal("", t.GetRows().Single().methodName);
            t.DeleteAllRows();
        }

        [Fact]
        public void RecentPaths_keeps_one_row_per_path_on_this_machine()
        {
            var t = RecentPathsTableOps.getInstance.Invoke(Tuple.Create(TestData.Prov, TestData.Con));
            string path = "/svc/" + Guid.NewGuid();
            t.InsertRow(path);
            // The same path inserted twice must leave one row for this machine.
            t.InsertRow(path);
            Assert.Single(t.GetAllPathsOnThisServer(), p => p.path == path && p.machineName == Environment.MachineName);
            t.DeleteLogsByPathAndMachineName(path);
            Assert.DoesNotContain(t.GetAllPaths(), p => p.path == path);
        }

        [Fact]
        public void StoredServiceConfig_inserts_updates_and_deletes_a_config()
        {
            var t = StoredServiceConfigTableOps.getInstanceForCS(TestData.Prov, TestData.Con);
            int id = t.InsertRow("Echo.Service", "1.0.0", "Echo.Service, Echo", "<configuration />", "first", "me");
            var created = t.GetConfigByID(id);
            Assert.Equal("<configuration />", created.content);
            // The 20 ms pause lets the update time differ from the creation time at the clock's
            // resolution.
            System.Threading.Thread.Sleep(20);
            t.UpdateRow(id, "<configuration><appSettings /></configuration>", "second", "me");
            var updated = t.GetConfigByID(id);
            // An update changes the description and the updated date but keeps the creation date.
            Assert.Equal(new object[] { "second", created.createdDate }, new object[] { updated.desc, updated.createdDate });
            Assert.True(updated.updatedDate > created.updatedDate);
            Assert.Contains(id, t.GetStoredConfigIds());
            t.DeleteByID(id);
            // A lookup of a deleted id throws ArgumentException.
            Assert.Throws<ArgumentException>(() => t.GetConfigByID(id));
        }

        [Fact]
        public void A_repository_name_without_its_table_number_is_refused()
        {
            // Repo passes Utils.getTableName(svc); a plain service name without its table number
            // makes the factory throw IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => MessageInspectorTableOps.getInstanceForCS(TestData.Prov, TestData.Con, "Echo.Service"));
        }
    }
}
