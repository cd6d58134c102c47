/*
 * Provides both sides of a host administration channel over WCF named pipes. createAdminSvcHost
 * builds a ServiceHost for HostAdminSvc that exposes IHostAdmin and a metadata-exchange endpoint
 * under a base URL. client returns a HostAdminClient that implements IHostAdmin by forwarding each
 * call to a remote host at a URL. Each forwarded call is wrapped in a small FSharpFunc subclass
 * that holds the call's arguments, and WCFUtils.execProxy applies it to a channel made from a
 * fresh ChannelFactory. The client keeps only its target URL, so no channel or factory outlives a
 * single call.
 */
using System;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using Microsoft.FSharp.Core;
using Bootstrap;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Plugins;


namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    public static partial class HostAdminSvcOps
    {
        // Admin
        public static IHostAdmin client(string adminUrl)
        { return new HostAdminClient(adminUrl); }

        /// <summary>
        /// The assembly-qualified form carries the assembly name along with the type name, so
        /// Type.GetType can resolve it from code outside this assembly.
        /// </summary>
        internal static string adminSvcName => typeof(HostAdminSvc).AssemblyQualifiedName;

        public static ServiceDebugBehavior debugBehavior { get {
            return HostAdminSvcHelpers.FaultDetailBehavior; } }

        /// <summary>
        /// Reads and writes the shared default held in HostAdminSvcHelpers, so a value set here is
        /// what every later reader of that helper property sees.
        /// </summary>
        internal static ServiceDebugBehavior DebugBehaviorOverride
        {
            get { return HostAdminSvcHelpers.DefaultDebugBehavior; }
            set { HostAdminSvcHelpers.DefaultDebugBehavior = value; }
        }

        /// <summary>
        /// The endpoint name is relative to adminUrl, so adminUrl "base" with name "svc" gives the
        /// returned key "base/svc", and the mex endpoint lands at "base/mex". The host is returned
        /// unopened, so the caller must Open it and later Close it; a malformed adminUrl throws
        /// from the Uri constructor before any host exists.
        /// </summary>
        public static Tuple<string, ServiceHost> createAdminSvcHost(string adminUrl, string name)
        {
            Type svcType = typeof(CyvaTor.DynamicHosting.HostAdminSvc);
            ServiceHost svcHost = new ServiceHost(svcType, new Uri(adminUrl));
            svcHost.Description.Behaviors.Add(WCFUtils.metadataBehavior(adminUrl));
            // Find relies on the ServiceDebugBehavior that WCF places in each new ServiceHost's
            // description. Turning on exception detail lets callers see server-side exception
            // information inside the faults they receive.
            svcHost.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            // IHostAdmin and the mex endpoint both use named-pipe bindings, which work only when
            // client and host run on the same machine.
            svcHost.AddServiceEndpoint(typeof(CyvaTor.Interfaces.IHostAdmin), WCFUtils.netnamedPipeBinding, name);
            // Add mex endpoint
            svcHost.AddServiceEndpoint(
             typeof(IMetadataExchange),
             MetadataExchangeBindings.CreateMexNamedPipeBinding(),
             "mex");
            return new Tuple<string, ServiceHost>(adminUrl + "/" + name, svcHost);
        }

        /// <summary>
        /// Each operation class is an F# function object from IHostAdmin to the call's result, so
        /// execProxy can apply it to whatever channel it opens. Constructor arguments are kept in
        /// public fields and passed unchanged to the matching IHostAdmin method on Invoke.
        /// </summary>
        [Serializable]
        internal class CleanupOperation : FSharpFunc<IHostAdmin, Unit>
        {
            internal CleanupOperation() { }

            public override Unit Invoke(IHostAdmin p)
            {
                p.Cleanup();
                // F# represents the unit value as null at runtime, so null is the Unit result that
                // execProxy expects.
                return null;
            }
        }

        [Serializable]
        internal class ChangeGroupOperation : FSharpFunc<IHostAdmin, Unit>
        {
            public string newGroupName;
            public string svcName;
            internal ChangeGroupOperation(string newGroupName, string svcName)
            {
                this.newGroupName = newGroupName;
                this.svcName = svcName;
            }

            public override Unit Invoke(IHostAdmin p)
            {
                p.ChangeGroup(newGroupName, svcName);
                return null;
            }
        }

        /// <summary>
        /// The XmlElement array is passed through untouched; the returned PluginStatus array is
        /// whatever the remote LoadPlugins reports.
        /// </summary>
        internal class LoadPluginsOperation : FSharpFunc<IHostAdmin, PluginStatus[]>
        {
            public string file;
            public System.Xml.XmlElement[] plugs;
            internal LoadPluginsOperation(string file, System.Xml.XmlElement[] plugs)
            {
                this.file = file;
                this.plugs = plugs;
            }

            public override PluginStatus[] Invoke(IHostAdmin p)
            {
                return p.LoadPlugins(file, plugs);
            }
        }

        /// <summary>
        /// Carries all six Setup arguments, including adminUrl, so the remote host receives the
        /// same URL that the client used to reach it.
        /// </summary>
        internal class SetupOperation : FSharpFunc<IHostAdmin, Unit>
        {
            public string groupName;
            public string adminUrl;
            public string[] svcAssemblyQualifiedNames;
            public string path;
            public string dbProvider;
            public string tsqlConString;
            internal SetupOperation(string groupName, string adminUrl, string[] svcAssemblyQualifiedNames, string path, string dbProvider, string tsqlConString)
            {
                this.groupName = groupName;
                this.adminUrl = adminUrl;
                this.svcAssemblyQualifiedNames = svcAssemblyQualifiedNames;
                this.path = path;
                this.dbProvider = dbProvider;
                this.tsqlConString = tsqlConString;
            }

            public override Unit Invoke(IHostAdmin p)
            {
                p.Setup(groupName, adminUrl, svcAssemblyQualifiedNames, path, dbProvider, tsqlConString);
                return null;
            }
        }

        [Serializable]
        internal class GetDetailsOperation : FSharpFunc<IHostAdmin, ServiceDetails[]>
        {
            internal GetDetailsOperation() { }

            public override ServiceDetails[] Invoke(IHostAdmin p)
            {
                return p.GetDetails();
            }
        }

        [Serializable]
        internal class PingOperation : FSharpFunc<IHostAdmin, bool>
        {
            internal PingOperation() { }

            public override bool Invoke(IHostAdmin p)
            {
                return p.Ping();
            }
        }

        [Serializable]
        internal class StopOperation : FSharpFunc<IHostAdmin, Unit>
        {
            internal StopOperation() { }

            public override Unit Invoke(IHostAdmin p)
            {
                p.Stop();
                return null;
            }
        }

        /// <summary>
        /// The plugin listing and database settings travel together in one Start call, so the
        /// remote host gets them in a single round trip.
        /// </summary>
        internal class StartOperation : FSharpFunc<IHostAdmin, Unit>
        {
            public ProcessCredentials cred;
            public PluginListing[] plugins;
            public string dbProvider;
            public string tsqlConString;
            internal StartOperation(ProcessCredentials cred, PluginListing[] plugins, string dbProvider, string tsqlConString)
            {
                this.cred = cred;
                this.plugins = plugins;
                this.dbProvider = dbProvider;
                this.tsqlConString = tsqlConString;
            }

            public override Unit Invoke(IHostAdmin p)
            {
                p.Start(cred, plugins, dbProvider, tsqlConString);
                return null;
            }
        }

        [Serializable]
        internal class DeleteAllOperation : FSharpFunc<IHostAdmin, Unit>
        {
            public int pid;
            internal DeleteAllOperation(int pid)
            { this.pid = pid; }

            public override Unit Invoke(IHostAdmin p)
            {
                p.DeleteAll(pid);
                return null;
            }
        }

        /// <summary>
        /// GetAll, GetErrors and GetWarnings differ only in which IHostAdmin method they call with
        /// the same pid.
        /// </summary>
        [Serializable]
        internal class GetAllOperation : FSharpFunc<IHostAdmin, LogEntry[]>
        {
            public int pid;
            internal GetAllOperation(int pid)
            { this.pid = pid; }

            public override LogEntry[] Invoke(IHostAdmin p)
            {
                return p.GetAll(pid);
            }
        }

        [Serializable]
        internal class GetErrorsOperation : FSharpFunc<IHostAdmin, LogEntry[]>
        {
            public int pid;
            internal GetErrorsOperation(int pid)
            { this.pid = pid; }

            public override LogEntry[] Invoke(IHostAdmin p)
            {
                return p.GetErrors(pid);
            }
        }

        [Serializable]
        internal class GetWarningsOperation : FSharpFunc<IHostAdmin, LogEntry[]>
        {
            public int pid;
            internal GetWarningsOperation(int pid)
            { this.pid = pid; }

            public override LogEntry[] Invoke(IHostAdmin p)
            {
                return p.GetWarnings(pid);
            }
        }

        [Serializable]
        internal sealed class HostAdminClient: IHostAdmin
        {
            /// <summary>
            /// The client's only state; every method builds its own binding reference and factory
            /// from it, so one instance can serve sequential calls without holding an open channel.
            /// </summary>
            public string adminUrl;
            public HostAdminClient(string adminUrl)
            { this.adminUrl = adminUrl; }

            /// <summary>
            /// All methods share one shape: take the shared named-pipe binding, create a factory
            /// for the target URL, then hand the matching operation and the factory to execProxy,
            /// which closes the channel and releases the factory. A new admin call should follow
            /// the same pattern and have its own operation class.
            /// </summary>
            public void Cleanup()
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                WCFUtils.execProxy<IHostAdmin, Unit>(new CleanupOperation(), factory);
            }

            public void ChangeGroup(string newGroupName, string svcName)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                WCFUtils.execProxy<IHostAdmin, Unit>(new ChangeGroupOperation(newGroupName, svcName), factory);
            }

            public PluginStatus[] LoadPlugins(string file, System.Xml.XmlElement[] plugins)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                return WCFUtils.execProxy<IHostAdmin, PluginStatus[]>(new LoadPluginsOperation(file, plugins), factory);
            }

            public void Setup(string groupName, string adminUrl, string[] svcAssemblyQualifiedNames, string path, string dbProvider, string tsqlConString)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                // Unlike the other methods, this factory targets the adminUrl argument rather than
                // the field, and the same value is also sent to the remote Setup.
                var factory = new ChannelFactory<IHostAdmin>(binding, adminUrl);
                WCFUtils.execProxy<IHostAdmin, Unit>(
                    new SetupOperation(groupName, adminUrl, svcAssemblyQualifiedNames, path, dbProvider, tsqlConString), factory);
            }

            public ServiceDetails[] GetDetails()
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                return WCFUtils.execProxy<IHostAdmin, ServiceDetails[]>(new GetDetailsOperation(), factory);
            }

            public bool Ping()
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                // The boolean comes straight from the remote Ping through execProxy; this method
                // adds no handling of its own.
                return WCFUtils.execProxy<IHostAdmin, bool>(new PingOperation(), factory);
            }

            public void Stop()
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                WCFUtils.execProxy<IHostAdmin, Unit>(new StopOperation(), factory);
            }

            /// <summary>
            /// allPlugins ends up in StartOperation.plugins and is forwarded to the remote Start
            /// unchanged.
            /// </summary>
            public void Start(ProcessCredentials cred, PluginListing[] allPlugins, string dbProvider, string tsqlConString)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                WCFUtils.execProxy<IHostAdmin, Unit>(
                    new StartOperation(cred, allPlugins, dbProvider, tsqlConString), factory);
            }

            public void DeleteAll(int pid)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                // pid is forwarded unchanged; this method returns nothing, so the caller gets no
                // count of removed entries.
                WCFUtils.execProxy<IHostAdmin, Unit>(new DeleteAllOperation(pid), factory);
            }

            public LogEntry[] GetAll(int pid)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                // Returns the remote LogEntry array as execProxy yields it, with no filtering or
                // sorting on this side.
                return WCFUtils.execProxy<IHostAdmin, LogEntry[]>(new GetAllOperation(pid), factory);
            }

            public LogEntry[] GetErrors(int pid)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                return WCFUtils.execProxy<IHostAdmin, LogEntry[]>(new GetErrorsOperation(pid), factory);
            }

            public LogEntry[] GetWarnings(int pid)
            {
                var binding = WCFUtils.netnamedPipeBinding;
                var factory = new ChannelFactory<IHostAdmin>(binding, this.adminUrl);
                return WCFUtils.execProxy<IHostAdmin, LogEntry[]>(new GetWarningsOperation(pid), factory);
            }
        }
    }
}
