/*
 * Tests that a folder holding a compiled WCF service is found, hosted in an application domain of
 * its own through an admin service, customised by plugins from manifests, and stopped.
 * SampleFolder copies the service assembly into a temp folder and writes a config that points at a
 * free loopback port. The Host helper builds the domain, creates a RemoteServiceHost inside it and
 * returns an admin client, which each test starts with plugin listings and always stops in
 * finally. Listings come either from the manifests on disk (Listings) or from an XML template
 * filled in per test (Listing). The last tests call the message plugins and the tracing invoker
 * directly, without any host.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DataAccess.MessageInspector;
using BraviNo.FS.CyvaTor.DataAccess.MessageStatistics;
using BraviNo.FS.CyvaTor.DataAccess.ServiceError;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Plugins;
using BraviNo.FS.CyvaTor.WCFCustomizations;
using Microsoft.FSharp.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Name "ICalc" makes this client contract match the service's Sample.ICalc on the wire
    /// without a reference to the service assembly, so Add and Fail must keep the service's
    /// operation names.
    /// </summary>
    [ServiceContract(Name = "ICalc")]
    public interface ICalcClient
    {
        [OperationContract] int Add(int a, int b);
        [OperationContract] string Fail(string message);
    }

    /// <summary>A folder holding the sample service and its config, on a free port of 127.0.0.1.</summary>
    public class SampleFolder
    {
        /// <summary>
        /// Type.GetType resolves this only where SampleService can be loaded; LoadDir is expected
        /// to report its version as the three parts "1.2.3" of 1.2.3.4.
        /// </summary>
        public const string Aqn = "Sample.Calc, SampleService, Version=1.2.3.4, Culture=neutral, PublicKeyToken=null";
        /// <summary>
        /// Each instance gets a folder of its own, so tests never share a service copy or a config.
        /// </summary>
        public readonly string Dir = Install.TempDir();
        public readonly string Config;
        public readonly string Url;

        public SampleFolder(string assembly = "SampleService")
        {
            // Binding to port 0 lets the OS choose a free port; it is read from the bound endpoint
            // and released at once, so the hosted service can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Url = "http://127.0.0.1:" + port + "/calc";
            // The assembly comes from a subfolder named after it under the test base directory,
            // e.g. SampleService/SampleService.dll.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly, assembly + ".dll"), Path.Combine(Dir, assembly + ".dll"));
            // The config is named after the dll ("SampleService.dll.config"); the LoadDir test
            // expects it among the found ConfigFiles.
            Config = Path.Combine(Dir, assembly + ".dll.config");
            // The single endpoint has an empty address, so the service answers at exactly Url, the
            // address the clients and the endpoint assertions use.
            File.WriteAllText(Config, @"<?xml version='1.0' encoding='utf-8'?>
<configuration><system.serviceModel><behaviors><serviceBehaviors><behavior name='' /></serviceBehaviors></behaviors><services>
  <service name='Sample.Calc'><host><baseAddresses><add baseAddress='" + Url + @"' /></baseAddresses></host>
    <endpoint address='' binding='basicHttpBinding' contract='Sample.ICalc' /></service>
</services></system.serviceModel></configuration>");
        }

        public ICalcClient Client()
        {
            // A new factory and channel on every call, so a client made after a Stop or a restart
            // talks to whatever host is listening then.
            return new ChannelFactory<ICalcClient>(new BasicHttpBinding(), Url).CreateChannel();
        }
    }

    /// <summary>A plugin that builds the sample service's host itself, with one more endpoint at "/own" on its base address's port.</summary>
    public class OwnHostPlugin : IServiceHostPlugin
    {
        /// <summary>
        /// Setup ignores its arguments; only CreateHost changes the hosting.
        /// </summary>
        public void Setup(IMatchedService matchedSvc, NameValueCollection cfg) { }
        public virtual ServiceHost CreateHost()
        {
            // The type is resolved inside the domain that runs the plugin, where the copied
            // SampleService.dll can be loaded.
            var host = BraviNoServiceHostOps.createWcfHost(Type.GetType(SampleFolder.Aqn));
            host.AddServiceEndpoint("Sample.ICalc", new BasicHttpBinding(), new Uri(host.BaseAddresses[0], "/own"));
            return host;
        }
        public bool AddCustomBehavior(ServiceHost host) { return true; }
        public void Close() { }
    }

    /// <summary>A plugin whose host faults a moment after it first opens in the service's domain.</summary>
    public class FaultOnceHostPlugin : OwnHostPlugin
    {
        /// <summary>
        /// Static, so it holds across every Host in the domain: only the first host to open faults.
        /// </summary>
        static bool faulted;
        class Host : ServiceHost
        {
            public Host() : base(Type.GetType(SampleFolder.Aqn)) { }
            /// <summary>
            /// The fault is queued on the thread pool so that OnOpened returns and Open completes
            /// first; the flag is set before Fault, so the host that replaces it stays open.
            /// </summary>
            protected override void OnOpened() { base.OnOpened(); if (!faulted) System.Threading.ThreadPool.QueueUserWorkItem(_ => { faulted = true; Fault(); }); }
        }
        public override ServiceHost CreateHost() { return new Host(); }
    }

    public class HostingTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so TestData.Init runs before every test.
        /// </summary>
        public HostingTests() { TestData.Init(); }

        [Fact]
        public void LoadDir_finds_the_service_of_a_folder_and_none_in_a_folder_without_services()
        {
            var svc = new SampleFolder();
            var found = HostLoader.loader.LoadDir("Group", svc.Dir, SearchOption.TopDirectoryOnly);
            var artifact = found.ServiceArtifacts.Single();
            Assert.Equal(new[] { "Sample.Calc", "Sample.ICalc", "1.2.3", SampleFolder.Aqn },
                new[] { artifact.ServiceName, artifact.Contract, artifact.ServiceVersion, artifact.ServiceAssemblyQualifiedName });
            Assert.Contains(svc.Config, found.ConfigFiles);

            var none = Install.TempDir();
            // Stubs.dll holds no service, so LoadDir is expected to throw ArgumentException
            // instead of returning an empty result.
            File.Copy(Path.Combine(Utils.exePath, "Stubs.dll"), Path.Combine(none, "Stubs.dll"));
            Assert.Throws<ArgumentException>(() => HostLoader.loader.LoadDir("Group", none, SearchOption.TopDirectoryOnly));
        }

        /// <summary>The service domain, its admin service and a channel to it, as the worker builds them.</summary>
        static Tuple<AppDomain, IHostAdmin> Host(SampleFolder svc)
        {
            // The service's database file is set up before the domain starts, as the worker does.
            DBHelper.setupDbFile("Sample.Calc", "");
            // The subfolders "bin;extensions;plugins" are passed for probing; the config-reload
            // test in ProcessHostingTests relies on the plugins folder being probed.
            var domain = DomainManager.domainMgr.Create(svc.Config, svc.Dir, svc.Config, "bin;extensions;plugins", DBHelper.dbProviderName, DBHelper.tsqlConString);
            // RemoteServiceHost is created inside the new domain; calls on it cross the domain
            // boundary.
            var remote = DomainManager.domainMgr.CreateTypeInDomain<RemoteServiceHost>(domain, "BraviNo.FS.CyvaTor.DynamicHosting.dll", "BraviNo.FS.CyvaTor.DynamicHosting.RemoteServiceHost");
            // The pipe address combines the machine name, a CRC of the config path and a new GUID,
            // so two hosts of the same config never share an admin address.
            var adminUrl = remote.StartAdminHost(string.Format("net.pipe://{0}/{1}/{2}", Environment.MachineName, Utils.computeCrc(svc.Config), Guid.NewGuid().ToString("N")));
            var admin = HostAdminSvcOps.client(adminUrl);
            // Setup must come before Start: it gives the admin its group, its own URL, the service
            // types, the folder and the database.
            admin.Setup("Group", adminUrl, new[] { SampleFolder.Aqn }, svc.Dir, DBHelper.dbProviderName, DBHelper.tsqlConString);
            return Tuple.Create(domain, admin);
        }

        /// <summary>The listings of the manifests that match the sample service, grouped by file as the worker sends them.</summary>
        static PluginListing[] Listings()
        {
            // Keeps only the valid manifest plugins whose matching rule matches "Sample.Calc".
            var matched = PluginManifestOps.getValidPlugins(FSharpFunc<Plugins, bool>.FromConverter(p => PluginManifestOps.serviceMatchedFilter("Sample.Calc", p)));
            var data = PluginXmlDataOps.createFrom2(matched.Select(m => Tuple.Create(m.Item1, m.Item2, "Sample.Calc")).ToArray());
            // Groups the entries by manifest file, giving one listing per file with all its
            // elements.
            return data.GroupBy(d => d.File).Select(g => new PluginListing(g.Key, g.Select(d => d.Content).ToArray(), false)).ToArray();
        }

        [Fact]
        public void A_hosted_service_starts_answers_is_listed_and_stops()
        {
            var svc = new SampleFolder();
            var host = Host(svc);
            var admin = host.Item2;
            try
            {
                // Empty credentials and no plugin listings, so the service runs with only what its
                // own config sets up.
                admin.Start(new ProcessCredentials("", "", ""), new PluginListing[0], DBHelper.dbProviderName, DBHelper.tsqlConString);
                Assert.Equal(5, svc.Client().Add(2, 3));
                Assert.True(admin.Ping());
                var details = admin.GetDetails().Single();
                Assert.Equal("Sample.Calc", details.ServiceName);
                Assert.Equal(HostState.Opened, details.HostState);
                Assert.Contains(details.Endpoints, e => e.Address == svc.Url && e.Contract == "Sample.ICalc");
                // The log is looked up by the process id from the details; the domain runs in this
                // test process, so it is this process's id.
                Assert.Contains(admin.GetAll(details.ProcessEnvironment.ProcessID), l => l.Message.StartsWith("WCF Service host started"));

                // After Stop nothing listens at Url, so a new client fails; the finally calls Stop
                // again on the stopped host.
                admin.Stop();
                Assert.ThrowsAny<CommunicationException>(() => svc.Client().Add(2, 3));
            }
            finally { host.Item2.Stop(); }
        }

        /// <summary>
        /// {0} takes the plugin elements placed under ServiceHostPlugins.
        /// </summary>
        const string Manifest = @"<Plugins><ServiceHostPlugins>{0}</ServiceHostPlugins></Plugins>";
        /// <summary>
        /// {0} is both the type-name suffix in WCFCustomizations and the plugin's Name; it matches
        /// Sample.Calc exactly and carries one maxRows setting.
        /// </summary>
        const string Plugin = @"<ServiceHostPlugin type='BraviNo.FS.CyvaTor.WCFCustomizations.{0}, BraviNo.FS.CyvaTor.WCFCustomizations' enabled='true'>
  <Info><Name>{0}</Name></Info><MatchingRule><MatchType>ExactMatch</MatchType><Value>Sample.Calc</Value></MatchingRule>
  <Configuration><Settings><ConfigSetting><Key>maxRows</Key><Value>100</Value></ConfigSetting></Settings></Configuration>
</ServiceHostPlugin>";

        /// <summary>The listing of a manifest file under plugins/DIR holding one plugin, or one of the tests' plugin types.</summary>
        static PluginListing Listing(string dir, string plugin, Type type = null)
        {
            var doc = new XmlDocument();
            doc.LoadXml(string.Format(Manifest, string.Format(Plugin, plugin)));
            // DocumentElement is Plugins, its FirstChild ServiceHostPlugins, and that one's
            // FirstChild the plugin, whose type becomes e.g. "Tests.OwnHostPlugin, Tests".
            if (type != null) doc.DocumentElement.FirstChild.FirstChild.Attributes["type"].Value = type.FullName + ", Tests";
            // The element goes into the listing itself; the manifest path is only built here and
            // nothing is written to it.
            return new PluginListing(Path.Combine(Utils.exePath, "plugins", dir, "Plugins.xml"), new[] { doc.DocumentElement }, false);
        }

        /// <summary>Two manifests' entries: the host that the first one's plugin builds is the one that the second one's plugin customises and that opens.</summary>
        [Fact]
        public void Plugin_entries_chain_the_host_that_an_earlier_entry_built()
        {
            var svc = new SampleFolder();
            var host = Host(svc);
            try
            {
                // The order matters: the "own" listing builds the host and the "stat" listing,
                // after it, customises that same host.
                host.Item2.Start(new ProcessCredentials("", "", ""), new[] { Listing("own", "Own", typeof(OwnHostPlugin)), Listing("stat", "MessageStatisticsPlugin") },
                    DBHelper.dbProviderName, DBHelper.tsqlConString);
                // The /own endpoint exists only on OwnHostPlugin's host, so this call succeeds
                // only if that host is the one that opened.
                Assert.Equal(3, new ChannelFactory<ICalcClient>(new BasicHttpBinding(), svc.Url.Replace("/calc", "/own")).CreateChannel().Add(1, 2));
            }
            finally { host.Item2.Stop(); }
        }

        [Fact]
        public void Starting_a_service_whose_host_faulted_replaces_the_host()
        {
            var svc = new SampleFolder();
            var host = Host(svc);
            var plugins = new[] { Listing("fault", "FaultOnce", typeof(FaultOnceHostPlugin)) };
            try
            {
                host.Item2.Start(new ProcessCredentials("", "", ""), plugins, DBHelper.dbProviderName, DBHelper.tsqlConString);
                // The fault happens on a thread-pool thread after Start returns, so the state is
                // polled.
                ProcessHostingTests.Eventually(() => host.Item2.GetDetails().Single().HostState == HostState.Faulted);
                // The same listings again: this Start must see the faulted host and build a new
                // one, which stays open because the static flag is already set.
                host.Item2.Start(new ProcessCredentials("", "", ""), plugins, DBHelper.dbProviderName, DBHelper.tsqlConString);
                Assert.Equal(HostState.Opened, host.Item2.GetDetails().Single().HostState);
            }
            finally { host.Item2.Stop(); }
        }

        [Fact]
        public void A_plugin_manifest_that_is_not_XML_gives_an_invalid_manifest_entry()
        {
            // An unclosed "<Plugins>" is not well-formed XML; the single entry's second item
            // carries the error text.
            Assert.StartsWith("Invalid manifest.", new RemoteTypeLoader().LoadServiceHostPlugins("<Plugins>", SampleFolder.Aqn).Single().Item2);
        }

        /// <summary>The shipped plugins/ServiceHost/Plugins.xml, and a manifest of the test's that enables MexForAllPlugin, which it ships off.</summary>
        [Fact]
        public void Manifest_plugins_log_errors_record_messages_and_statistics_and_serve_metadata()
        {
            // The manifest is written under the exe's plugins folder, where Listings picks it up
            // beside the shipped one; finally deletes the folder, so other tests never see
            // MexForAllPlugin.
            var manifest = Path.Combine(Utils.exePath, "plugins", "sample", "Plugins.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(manifest));
            File.WriteAllText(manifest, string.Format(Manifest, string.Format(Plugin, "MexForAllPlugin")));
            var svc = new SampleFolder();
            var host = Host(svc);
            try
            {
                host.Item2.Start(new ProcessCredentials("", "", ""), Listings(), DBHelper.dbProviderName, DBHelper.tsqlConString);
                Assert.Equal(4, svc.Client().Add(2, 2));
                // The service turns Fail into a fault, which gives the error plugin a "boom" to
                // record.
                Assert.ThrowsAny<FaultException>(() => svc.Client().Fail("boom"));
                // The WSDL is served only because the test's manifest enables MexForAllPlugin.
                Assert.Contains("ICalc", new WebClient().DownloadString(svc.Url + "?wsdl"));

                // The repository is keyed by provider, connection string and a table name derived
                // from the service name.
                var repo = Tuple.Create(DBHelper.dbProviderName, DBHelper.tsqlConString, Utils.getTableName("Sample.Calc"));
                // The service domain runs in this process, so its messages are stored under this
                // process's id.
                int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
                Assert.Contains(ServiceErrorTableOps.getInstance.Invoke(repo).GetRows(), e => e.fullError.Contains("boom"));
                Assert.Contains(MessageInspectorTableOps.getInstance.Invoke(repo).GetMessagesByHostProcessId(pid), m => m.MethodName == "Add");
                Assert.Contains(MessageStatisticsTableOps.getInstance.Invoke(repo).GetMessageStatByProcId(pid), m => m.methodName == "Add");
            }
            finally
            {
                host.Item2.Stop();
                Directory.Delete(Path.GetDirectoryName(manifest), true);
            }
        }

        [ServiceContract]
        public class Echo { [OperationContract] public string Say(string s) { return s; } }

        /// <summary>In a domain of its own, kept: under Mono a host opened in the tests' domain upsets the config of later tests, and an unload can crash.</summary>
        [Fact]
        public void A_host_that_creates_its_metadata_endpoint_serves_metadata()
        {
            // DoCallBack runs ServeMetadata in a new domain with the same setup; that domain is
            // never unloaded.
            AppDomain.CreateDomain("mex", null, AppDomain.CurrentDomain.SetupInformation).DoCallBack(ServeMetadata);
        }

        static void ServeMetadata()
        {
            var svc = new SampleFolder();
            // Constructed with true and only one endpoint added here, the host is expected to
            // serve WSDL by itself.
            var host = new BraviNoServiceHost(true, typeof(Echo), new[] { new Uri(svc.Url) });
            host.AddServiceEndpoint(typeof(Echo), new BasicHttpBinding(), "");
            host.Open();
            try { Assert.Contains("Echo", new WebClient().DownloadString(svc.Url + "?wsdl")); }
            finally { host.Close(); }
        }

        [Fact]
        public void The_message_plugins_pass_the_missing_reply_of_a_one_way_operation()
        {
            // A null reply is what a one-way operation leaves; the test passes if neither plugin
            // throws on it.
            Message reply = null;
            MessageStatisticsOps.messageStat(null, new NameValueCollection(), new Dictionary<string, string>()).BeforeSendReply(ref reply, new CorrelationState("id", "Add"));
            MessageTracerOps.messageInspector(null, new NameValueCollection(), new Dictionary<string, string>()).BeforeSendReply(ref reply, new CorrelationState("id", "Add"));
        }

        class FailingInvoker : IOperationInvoker
        {
            /// <summary>
            /// Both the synchronous and the end path throw "boom"; InvokeBegin returns null, so
            /// InvokeEnd gets a null result.
            /// </summary>
            public object[] AllocateInputs() { return new object[0]; }
            public object Invoke(object instance, object[] inputs, out object[] outputs) { throw new InvalidOperationException("boom"); }
            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) { return null; }
            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) { throw new InvalidOperationException("boom"); }
            public bool IsSynchronous { get { return true; } }
        }

        /// <summary>A failing operation, called synchronously and then ended asynchronously: its fault reaches the caller, and the trace records it once.</summary>
        [Fact]
        public void A_traced_operation_that_fails_throws_and_is_traced_once_as_failed()
        {
            var traced = new List<FSharpOption<Exception>>();
            // The first function is a do-nothing before-hook; the second records the exception
            // option of each traced call.
            var invoker = TracingInvokerOps.createTraceInvoker(FuncConvert.FromAction<object, object[]>((i, a) => { }),
                FuncConvert.FromAction<object, object, object[], FSharpOption<Exception>, long>((i, r, a, e, ms) => traced.Add(e)), new FailingInvoker());
            Assert.Throws<InvalidOperationException>(() => invoker.Invoke(null, new object[0], out _));
            Assert.Throws<InvalidOperationException>(() => invoker.InvokeEnd(null, out _, null));
            // Two failing calls give exactly two entries, so neither call is traced twice.
            Assert.Equal(2, traced.Count);
            Assert.All(traced, e => Assert.Equal("boom", e.Value.Message));
        }
    }
}
