/*
 * Tests that run the CyvaTor.exe host from a copy of the install folder and drive it through its
 * admin service, hosting sample folders in worker processes. CentralHost is an xUnit class
 * fixture: it copies the install, shortens hostServiceTimeout, creates the licence files, starts
 * the exe, waits for the admin service and calls Setup; Dispose kills every worker and then the
 * central process. Tests host folders through CentralHost.Host, find their worker by admin URL,
 * and poll with Eventually, because workers open services asynchronously and admin calls can fail
 * while connections reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml.Linq;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A copy of the install folder, with the two licence files the hosts check for created by the
    /// test, and CyvaTor.exe running from it.
    /// </summary>
    public class CentralHost : IDisposable
    {
        public readonly string Dir = Install.TempDir();
        public readonly Process Process;
        public readonly IHostAdminAll Admin;

        public CentralHost() : this(null) { }

        /// <summary>With dataHome, CyvaTor.exe keeps its data there (XDG_DATA_HOME) instead of the tests' folder.</summary>
        internal CentralHost(string dataHome)
        {
            TestData.Init();
            // Copies every file, recreating its subfolder path; the +1 skips the separator after
            // Install.Dir.
            foreach (var f in Directory.GetFiles(Install.Dir, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Dir, f.Substring(Install.Dir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            var config = Path.Combine(Dir, "CyvaTor.exe.config");
            // The replacement matches the exact text, and the config stays unchanged if the
            // shipped value is not 120; the 20 lets the watchdog test finish within Eventually's
            // 60 s.
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"hostServiceTimeout\" value=\"120\"", "\"hostServiceTimeout\" value=\"20\""));
            // Only the files' existence matters; the refusal test shows the exe exits with 1
            // without them.
            File.WriteAllText(Path.Combine(Dir, "License.lic"), "test");
            File.WriteAllText(Path.Combine(Dir, "LicenseAgreement.rtf"), "test");
            Process = Install.Start(Path.Combine(Dir, "CyvaTor.exe"), dataHome == null ? null : new Dictionary<string, string> { { "XDG_DATA_HOME", dataHome } });
            Admin = (IHostAdminAll)HostAdminSvcAllOps.client(HostAdminSvcAllOps.url);
            // Waits up to 60 × 500 ms = 30 s for the admin service and goes on quietly if it never
            // runs; Eventually then retries Setup for up to 60 s more.
            for (int i = 0; i < 60 && !HostAdminSvcAllOps.isAdminSvcAllRunning(); i++) Thread.Sleep(500);
            ProcessHostingTests.Eventually(() => { Admin.Setup(DBHelper.dbProviderName, DBHelper.tsqlConString); return true; });
        }

        /// <summary>
        /// Hosts the sample folder in a worker, as the console does once a config is chosen; with opened, waits
        /// until the service is open (the worker's admin service answers before its services open).
        /// </summary>
        public Uri Host(SampleFolder svc, string group, bool opened = true)
        {
            // Single: the folder must hold exactly one service.
            var found = Admin.LoadDir(group, svc.Dir, SearchOption.TopDirectoryOnly).ServiceArtifacts.Single();
            var artifact = new HostArtifact(group, 0, found.ServiceName, found.ServiceFullName, found.ServiceVersion, found.Contract,
                svc.Dir, svc.Config, "", "", "", found.IsREST, found.RuntimeVersion);
            DBHelper.setupDbFile(found.ServiceName, "");
            // The returned URL is the worker's admin address; later calls and listings identify
            // the worker by it.
            var url = Admin.HostService(svc.Config, svc.Dir, new[] { artifact });
            if (opened)
                ProcessHostingTests.Eventually(() => Admin.GetAllHostedServices().Any(h => h.HostAdminUrl == url.ToString() && h.ServiceDetails.HostState == HostState.Opened));
            return url;
        }

        public void Dispose()
        {
            // Workers are killed first; ArgumentException means a worker has already gone.
            foreach (var h in Admin.GetAllHostedServices())
                try { Process.GetProcessById(h.ServiceDetails.ProcessEnvironment.ProcessID).Kill(); } catch (ArgumentException) { }
            // The central host reports its process, which may have been restarted by a test.
            Process.GetProcessById(((IHostAdminAllOperations)Admin).GetAdminEnvironment().ProcessID).Kill();
        }
    }

    /// <summary>Tests against running hosts: they run in a test process of their own (Run=Processes).</summary>
    [Trait("Run", "Processes")]
    public class ProcessHostingTests : IClassFixture<CentralHost>
    {
        /// <summary>
        /// One central host is shared by every test in the class, so each test uses its own
        /// SampleFolder and finds its worker by URL.
        /// </summary>
        readonly CentralHost central;

        public ProcessHostingTests(CentralHost central) { this.central = central; }

        [Fact]
        public void A_folder_is_hosted_in_a_worker_and_listed_with_its_group_endpoints_state_and_worker()
        {
            var svc = new SampleFolder();
            var url = central.Host(svc, "Group1");
            Assert.Equal(5, svc.Client().Add(2, 3));
            var hosted = central.Admin.GetAllHostedServices().Single(h => h.HostAdminUrl == url.ToString());
            Assert.Equal("Group1", hosted.ServiceDetails.GroupName);
            Assert.Equal(HostState.Opened, hosted.ServiceDetails.HostState);
            Assert.Contains(hosted.ServiceDetails.Endpoints, e => e.Address == svc.Url);
            Assert.NotEqual(central.Process.Id, hosted.ServiceDetails.ProcessEnvironment.ProcessID);
        }

        static int WorkerOf(CentralHost central, Uri url)
        {
            HostedServiceDetails hosted = null;
            // The assignment inside the lambda keeps the match from the last poll, which is
            // non-null once Eventually succeeds.
            Eventually(() => (hosted = central.Admin.GetAllHostedServices().SingleOrDefault(h => h.HostAdminUrl == url.ToString())) != null);
            return hosted.ServiceDetails.ProcessEnvironment.ProcessID;
        }

        /// <summary>Whether a process (not necessarily a child of this one) has ended.</summary>
        internal static bool Exited(int pid)
        {
            // GetProcessById throws ArgumentException when no process has the id, which counts as
            // exited.
            try { return Process.GetProcessById(pid).HasExited; } catch (ArgumentException) { return true; }
        }

        /// <summary>Waits up to 60 s for done, taking a failed admin call (a reset connection) as not yet.</summary>
        internal static void Eventually(Func<bool> done)
        {
            // Only CommunicationException counts as not yet; any other exception ends the wait at
            // once.
            Func<bool> check = () => { try { return done(); } catch (CommunicationException) { return false; } };
            // 120 × 500 ms = 60 s; the final done() runs outside check, so a
            // CommunicationException then fails the test with that exception.
            for (int i = 0; i < 120 && !check(); i++) Thread.Sleep(500);
            Assert.True(done());
        }

        [Fact]
        public void Stop_and_Start_close_and_reopen_the_service_and_Kill_ends_the_worker()
        {
            var svc = new SampleFolder();
            var url = central.Host(svc, "Group1");
            // Stop closes only the named service; the worker keeps running, so Start can reopen it
            // at the same URL.
            central.Admin.Stop(url, "Sample.Calc");
            Assert.ThrowsAny<CommunicationException>(() => svc.Client().Add(1, 1));
            central.Admin.Start(url, "Sample.Calc");
            Assert.Equal(2, svc.Client().Add(1, 1));
            var worker = WorkerOf(central, url);
            central.Admin.Kill(url);
            Eventually(() => Exited(worker));
        }

        [Fact]
        public void KillByPID_ends_the_worker_and_drops_it_from_the_list()
        {
            var svc = new SampleFolder();
            var url = central.Host(svc, "Group1");
            var worker = WorkerOf(central, url);
            central.Admin.KillByPID(new[] { worker });
            Eventually(() => Exited(worker));
            Assert.DoesNotContain(central.Admin.GetAllHostedServices(), h => h.HostAdminUrl == url.ToString());
        }

        [Fact]
        public void A_group_served_by_two_workers_is_listed_once_with_both_services()
        {
            // Two folders give two workers in one group; the server view groups them by name, so
            // "Shared" appears once with two members.
            central.Host(new SampleFolder(), "Shared");
            central.Host(new SampleFolder(), "Shared");
            Eventually(() => BraviNo.FS.CyvaTor.Plugins.IHostServerOps.create(central.Admin).GetHostedServices().Single(g => g.Name == "Shared").Members.Count() == 2);
        }

        [Fact]
        public void ChangeGroup_moves_the_service_to_another_group()
        {
            var svc = new SampleFolder();
            var url = central.Host(svc, "Group1");
            // The service is named by its assembly-qualified name, while Stop and Start take the
            // plain service name.
            central.Admin.ChangeGroup(url, SampleFolder.Aqn, "Group2");
            Assert.Equal("Group2", central.Admin.GetAllHostedServices().Single(h => h.HostAdminUrl == url.ToString()).ServiceDetails.GroupName);
        }

        [Fact]
        public void GetAllLogsByProcessId_returns_the_workers_log()
        {
            var svc = new SampleFolder();
            var url = central.Host(svc, "Group1");
            var logs = central.Admin.GetAllLogsByProcessId(WorkerOf(central, url));
            Assert.Contains(logs, l => l.Message.StartsWith("WCF Service host started"));
        }

        [Fact]
        public void A_changed_config_reloads_the_domain_which_probes_the_plugins_folder()
        {
            var svc = new SampleFolder();
            central.Host(svc, "Group1");
            // This folder only supplies a config with another free port; its own dll is never
            // hosted.
            var moved = new SampleFolder();
            Directory.CreateDirectory(Path.Combine(svc.Dir, "plugins"));
            // After the move, the domain can find the assembly only through the plugins probing
            // folder.
            File.Move(Path.Combine(svc.Dir, "SampleService.dll"), Path.Combine(svc.Dir, "plugins", "SampleService.dll"));
            // Rewriting the config triggers the reload; the new config's base address is
            // moved.Url, so only the reloaded domain answers there.
            File.WriteAllText(svc.Config, File.ReadAllText(moved.Config));
            // Every exception counts as not yet, since the old domain may still be closing.
            Eventually(() => { try { return moved.Client().Add(1, 2) == 3; } catch (Exception) { return false; } });
        }

        [Fact]
        public void A_host_that_does_not_open_is_closed_by_the_watchdog()
        {
            var blocked = new SampleFolder();
            // Holding the service's port keeps its host from opening, leaving it to the watchdog,
            // whose timeout the fixture set to 20.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, new Uri(blocked.Url).Port);
            listener.Start();
            try
            {
                // opened is false because this host is expected never to open.
                var stuck = central.Host(blocked, "Group1", false);
                Eventually(() => central.Admin.GetAllLogsByProcessId(WorkerOf(central, stuck)).Any(l => l.Message.StartsWith("Host auto-closed by timer")));
            }
            finally { listener.Stop(); }
        }

        /// <summary>Hosts the folder with the config that the product generates from its template; gives a base address by scheme.</summary>
        Func<string, string> HostWithTemplate(SampleFolder svc, string contract, string service, bool isREST)
        {
            // The folder's config is overwritten with the one the template generates for the
            // contract and service.
            WCFConfigTemplateOps.template.WriteToFile(svc.Config, WCFConfigTemplateOps.template.GetConfig(contract, service, isREST));
            central.Host(svc, "Group1");
            // Reads every baseAddress from the add elements of the generated config.
            var bases = XDocument.Load(svc.Config).Descendants("add").Select(a => a.Attribute("baseAddress").Value).ToArray();
            // Single: each scheme must have exactly one base address.
            return scheme => bases.Single(b => b.StartsWith(scheme + "://"));
        }

        [Fact]
        public void A_service_with_the_SOAP_template_config_answers_over_basic_ws_tcp_and_pipe()
        {
            var at = HostWithTemplate(new SampleFolder(), "Sample.ICalc", "Sample.Calc", false);
            // Each binding is paired with its endpoint path under the base address of its scheme;
            // security mode None is given to WSHttpBinding and NetTcpBinding.
            var calls = new Dictionary<Binding, string>
            {
                { new BasicHttpBinding(), at("http") + "/basic" },
                { new WSHttpBinding(SecurityMode.None), at("http") + "/ws" },
                { new NetTcpBinding(SecurityMode.None), at("net.tcp") + "/tcp" },
                { WCFUtils.netnamedPipeBinding, at("net.pipe") + "/pipe" },
            };
            foreach (var call in calls)
                Assert.Equal(5, new ChannelFactory<ICalcClient>(call.Key, call.Value).CreateChannel().Add(2, 3));
        }

        [Fact]
        public void A_REST_service_with_the_REST_template_config_answers_over_HTTP()
        {
            var at = HostWithTemplate(new SampleFolder("RestService"), "Sample.IRestCalc", "Sample.RestCalc", true);
            // The sum is expected as element text in the reply body.
            Assert.Contains(">5<", new WebClient().DownloadString(at("http") + "/add?a=2&b=3"));
        }

        [Fact]
        public void CyvaTor_refuses_to_start_without_the_licence_files()
        {
            // Runs the exe from the install folder itself, which lacks the licence files that only
            // CentralHost's copy gets.
            var run = Install.Run("CyvaTor.exe", null);
            // Item1 is the exit code and Item2 the output.
            Assert.Equal(1, run.Item1);
            Assert.Contains("License.lic file is missing.", run.Item2);
            Assert.Contains("LicenseAgreement.rtf file is missing.", run.Item2);
        }
    }

    [Trait("Run", "Processes")]
    public class FirstRunTests
    {
        [Fact]
        public void CyvaTor_starts_for_a_new_user_without_a_data_folder_and_answers()
        {
            // A new empty folder stands in for a user who has no data folder yet.
            var dataHome = Install.TempDir();
            // The constructor returns only after Setup succeeds, so disposing right away still
            // proves that the host started and answered.
            new CentralHost(dataHome).Dispose();
            // The database file is expected under the data home, in a CyvaTor folder.
            Assert.True(File.Exists(Path.Combine(dataHome, "CyvaTor", "host.db")));
        }
    }
}
