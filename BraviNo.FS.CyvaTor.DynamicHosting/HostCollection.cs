/*
 * Keeps the process-wide registry of hosted WCF services and of loaded plugins, reached through
 * the lazily created Instance singleton. StartServiceHost creates a host, records it in the
 * services table, registers it under a "name-path" key and then opens it. StopServiceHost,
 * AbortServiceHost and StopAllHosts later shut hosts down through that same key. Plugin results
 * are stored by AddPluginInstance, and ExecutePlugin chains plugin loaders over a host.
 * StopPlugins and GetAllLoadedPlugins then read those results back. Both dictionaries are shared
 * by all callers of Instance, and the code does no locking of its own.
 */
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;
using Microsoft.FSharp.Core;
using Utils = BraviNo.FS.CyvaTor.Common.Utils;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    [Serializable]
    public class HostCollection
    {
        /// <summary>
        /// Keyed by the plugin's AssemblyQualifiedName; the tuple holds the instance (None if not
        /// created), the plugin metadata, the plugin file and any load exception.
        /// </summary>
        internal Dictionary<string, Tuple<FSharpOption<IServiceHostPlugin>, PluginBase, string, FSharpOption<Exception>>> _pluginInstances = new Dictionary<string, Tuple<FSharpOption<IServiceHostPlugin>, PluginBase, string, FSharpOption<Exception>>>();
        /// <summary>
        /// Keyed by createKey(service name, path), so one service type can be hosted once per path.
        /// </summary>
        internal Dictionary<string, IHostArtifact> _hosts = new Dictionary<string, IHostArtifact>();
        internal static IServiceHostEventHandle serviceHostEventHandle = null;

        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the singleton once, on first read of
        /// Instance.
        /// </summary>
        internal static Lazy<HostCollection> _instance =
            new Lazy<HostCollection>(() =>
                    new HostCollection());

        internal HostCollection()
        {
        }

        public static HostCollection Instance
        {
            get { return HostCollection._instance.Value; }
        }

        /// <summary>
        /// Scans assemblies already loaded into the current AppDomain; assemblies loaded later are
        /// not seen until the property is read again.
        /// </summary>
        public static IEnumerable<Type> AllClassTypes
        {
            get
            {
                IEnumerable<Type> allClassTypes;
                try
                {
                    DataAccess.Logger.logDebug("In AllClassTypes()");

                    var assemblyFilter = new Bootstrap.HostingOps.AssemblyFilter();
                    var typeLister = new Bootstrap.HostingOps.AssemblyTypeLister();
                    var classTypeFilter = new Bootstrap.HostingOps.ClassTypeFilter();
                    var allAssms = AppDomain.CurrentDomain.GetAssemblies().Where(a => assemblyFilter.Invoke(a)).ToArray();
                    var allTypes = allAssms.SelectMany(a => typeLister.Invoke(a)).ToArray();
                    // Distinct drops types that were listed twice. The final Where is deferred, so
                    // classTypeFilter runs when the caller enumerates the result, after this try
                    // has exited.
                    allClassTypes = allTypes.Distinct().Where(t => classTypeFilter.Invoke(t));
                }
                catch (ReflectionTypeLoadException ex)
                {
                    var loaderMessages = ex.LoaderExceptions.Select(le => le.ToString()).ToArray();
                    var lineAppender = new Bootstrap.HostingOps.LineAppender();
                    // LineAppender is curried: it takes the builder, then a message, and its
                    // result is the accumulator for the next message.
                    var sb = loaderMessages.Aggregate(new StringBuilder(), (acc, m) => lineAppender.Invoke(acc).Invoke(m));
                    DataAccess.Logger.logError(sb.ToString());
                    // The combined loader messages are both logged and carried as the message of
                    // the thrown exception.
                    throw new Exception(sb.ToString());
                }

                return allClassTypes;
            }
        }

        /// <summary>
        /// Returns Some(host) when the key exists; otherwise it returns null, which is how F#
        /// represents None, so callers test the result against null.
        /// </summary>
        public FSharpOption<IHostArtifact> GetHostOf(string svcAssemblyQualifiedName, string path)
        {
            var key = this.createKey(svcAssemblyQualifiedName, path);
            IHostArtifact host = null;
            if (_hosts.TryGetValue(key, out host))
            {
                return new FSharpOption<IHostArtifact>(host);
            }
            return null;
        }

        /// <summary>
        /// svcType is used only in the log line; the entry is keyed by the plugin alone.
        /// </summary>
        public void AddPluginInstance(PluginBase pluginBase, FSharpOption<IServiceHostPlugin> instance, string pluginFile, string svcType, FSharpOption<Exception> exc)
        {
            Tuple<FSharpOption<IServiceHostPlugin>, PluginBase, string, FSharpOption<Exception>> val;
            // A plugin registered again replaces its earlier tuple, so one entry per plugin
            // AssemblyQualifiedName is kept.
            if(_pluginInstances.TryGetValue(pluginBase.AssemblyQualifiedName, out val))
            {
                _pluginInstances.Remove(pluginBase.AssemblyQualifiedName);
            }
            _pluginInstances.Add(pluginBase.AssemblyQualifiedName, new Tuple<FSharpOption<IServiceHostPlugin>, PluginBase, string, FSharpOption<Exception>>(instance, pluginBase, pluginFile, exc));
            DataAccess.Logger.logDebug(string.Format("Added instance of plugin {0} to svc {1}", pluginBase.AssemblyQualifiedName, svcType));
        }

        public FSharpOption<ServiceHost> ExecutePlugin(string group, 
            string svcType, 
            string svcVersion,
            string path, 
            ServiceHost defaultHost, 
            Tuple<string, XmlElement[]> plugins)
        {
            var pluginElements = plugins.Item2;
            var pluginFile = plugins.Item1;
            var pluginLoader = new Bootstrap.HostingOps.PluginXmlLoader(this, group, svcType, svcVersion, path, pluginFile);
            // Folds left from Some(defaultHost): with elements e1 and e2 the result is
            // loader(loader(Some(h))(e1))(e2). An empty array returns Some(defaultHost) unchanged.
            return pluginElements.Aggregate(new FSharpOption<ServiceHost>(defaultHost), (acc, t) =>
            {
                return pluginLoader.Invoke(acc).Invoke(t);
            });
        }

        /// <summary>
        /// Entries stay in _pluginInstances after stopping, so GetAllLoadedPlugins still lists
        /// them.
        /// </summary>
        public void StopPlugins()
        {
            foreach (var it in _pluginInstances)
            {
                var tup = it.Value;
                var pluginBase = tup.Item2;
                var pluginInterface = tup.Item1;
                // A null option is None, meaning the plugin has no live instance to close.
                if (pluginInterface != null)
                {
                    pluginInterface.Value.Close();
                }
                pluginBase.IsEnabled = false;
                DataAccess.Logger.logWarn(string.Concat("Stopped plugin:", it.Key));
            }
        }

        /// <summary>
        /// Returns true only if the key was present and removed; a missing key gives false rather
        /// than an exception.
        /// </summary>
        public bool Remove<TName, TPath>(TName svcFullName, TPath path)
        {
            var key = this.createKey(svcFullName, path);
            IHostArtifact host = null;
            if (_hosts.TryGetValue(key, out host))
            {
                return _hosts.Remove(key);
            }
            return false;
        }

        /// <summary>
        /// An existing key is overwritten, so Add also serves as replace.
        /// </summary>
        public void Add<TName, TPath>(TName svcFullName, TPath path, IHostArtifact host)
        {
            var key = this.createKey(svcFullName, path);

            if (String.Equals(key, null)) throw new Exception("key null");
            if (_hosts == null) throw new Exception("_hosts null");
            if (host == null) throw new Exception("IHostArtifact null");

            if (_hosts.ContainsKey(key))
            {
                _hosts[key] = host;
            }
            else
            {
                _hosts.Add(key, host);
            }
        }

        /// <summary>
        /// Hands back the dictionary's live value collection, so later Add or Remove calls show
        /// through it.
        /// </summary>
        public IEnumerable<IHostArtifact> GetAllServiceHosts()
        {
            return _hosts.Values.AsEnumerable();
        }

        /// <summary>
        /// Each result is (plugin file, plugin metadata, load exception); the Select is lazy, so it
        /// reflects _pluginInstances at enumeration time.
        /// </summary>
        public IEnumerable<Tuple<string, PluginBase, FSharpOption<Exception>>> GetAllLoadedPlugins()
        {
            var vals = _pluginInstances.Values;
            return vals.Select(it =>
            {
                var pluginBase = it.Item2;
                var name = it.Item3;
                var exc = it.Item4;
                return new Tuple<string, PluginBase, FSharpOption<Exception>>(name, pluginBase, exc);
            });
        }

        /// <summary>
        /// Hosts are closed first, then the registry is emptied, and then every plugin is stopped.
        /// </summary>
        public void StopAllHosts()
        {
            var allHosts = _hosts.Values;
            foreach (var host in allHosts)
            {
                // Reads ServiceHost.Value, so each registered artifact is expected to carry Some
                // host.
                WCFCustomizations.BraviNoServiceHostOps.closeServiceHost(host.ServiceHost.Value);
            }
            _hosts.Clear();
            this.StopPlugins();
        }

        /// <summary>
        /// Enumerates _hosts.Values twice, once here and once in Zip, and relies on both passes
        /// seeing the same order. The collection must not change while the result is being
        /// enumerated.
        /// </summary>
        public IEnumerable<ServiceDetails> GetAllServiceHostsDetails()
        {
            var endPointConverter = new Bootstrap.HostingOps.EndPointArrayConverter();
            var detailsBuilder = new Bootstrap.HostingOps.ServiceDetailsBuilder(this);
            var endPoints = _hosts.Values.
                    Select(it => it.ServiceHost.Value.Description).
                    Select(it => it.Endpoints).
                    Select(it => endPointConverter.Invoke(it));
            // Zip pairs the n-th artifact with the n-th endpoint array, so each artifact's details
            // are built with its own endpoints.
            return _hosts.Values.
                    Zip(endPoints, (artifact, eps) =>
                        detailsBuilder.Invoke(new Tuple<IHostArtifact, EndPoint[]>(artifact, eps)));
        }

        /// <summary>
        /// Creates, records, registers and opens a host for ctx at path, unless one is already
        /// usable there.
        /// </summary>
        public static void StartServiceHost(
            ServiceContext ctx,
            IProcessCredentials cred,
            string groupName, 
            string path, 
            string adminHostUrl,
            Tuple<string, XmlElement[]>[] plugins)
        {
            // The loop runs again only after a closed, closing or faulted host has been removed, so
            // the second pass creates a fresh host under the same key.
            while (true)
            {
                var hostwrapperMaybe = Instance.GetHostOf(ctx.AssemblyQualifiedName, path);
                if (hostwrapperMaybe == null)
                {
                    // The service type is resolved from the context's assembly-qualified name, so
                    // its assembly must be resolvable by Type.GetType.
                    var serviceType = Type.GetType(ctx.AssemblyQualifiedName);
                    var h = Bootstrap.HostingOps.CreateServiceHost(ctx, groupName, path, plugins, serviceType, null);
                    var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    var installedOn = DateTime.Now;
                    // The services table is reached with the provider and connection string from
                    // ServiceHostingContext.
                    var tableInst = DataAccess.CurrentServicesTable.CurrentServiceTableOps
                                    .getInstance.Invoke(new Tuple<string,string>(ServiceHostingContext.Instance.DbProvider.Value, ServiceHostingContext.Instance.TSqlConstring.Value));
                    var assemblyFile = System.IO.Path.GetFileName(serviceType.Assembly.Location);
                    tableInst.InsertRow(groupName,
                                        adminHostUrl,
                                        HostState.Hosting,
                                        ctx.Type,
                                        path,
                                        "", //Comment
                                        ctx.RepositoryName,
                                        ctx.UniqueId,
                                        assemblyFile);
                    // Pauses briefly between inserting the row and reading it back through
                    // GetService by admin URL and type. The ID from that read becomes the
                    // artifact's record ID.
                    System.Threading.Thread.Sleep(100);
                    var dbSvcMaybe = tableInst.GetService(adminHostUrl, ctx.Type);
                    if (dbSvcMaybe == null)
                    {
                        var errStr = String.Format("Unable to find a record of the service in the database. {0}:{1}", ctx.Type, path);
                        throw new Exception(errStr);
                    }
                    var hostwrapper = HostArtifactOps.createWithHost(
                                                groupName,
                                                dbSvcMaybe.Value.ID,
                                                serviceType.FullName,
                                                serviceType.AssemblyQualifiedName,
                                                serviceType.Assembly.GetName().Version.ToString().Substring(0, serviceType.Assembly.GetName().Version.ToString().LastIndexOf(".")),
                                                "Not Needed",
                                                path,
                                                configFile,
                                                installedOn,
                                                new FSharpOption<ServiceHost>(h),
                                                cred.Username,
                                                cred.Password,
                                                cred.Domain,
                                                Common.WCFUtils.isRESTService(serviceType),
                                                serviceType.Assembly.ImageRuntimeVersion);
                    // The wrapper is registered before Open, so if opening fails it stays in
                    // _hosts and the inserted row remains.
                    Instance.Add(serviceType.AssemblyQualifiedName, path, hostwrapper);
                    // openServiceHost returns a tuple whose first item reports success and whose
                    // third item carries the error option.
                    var result = WCFCustomizations.BraviNoServiceHostOps.openServiceHost(h);
                    var successfulOpen = result.Item1;
                    var err = result.Item3;
                    if (successfulOpen)
                    {
                        var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                        var fName = AppDomain.CurrentDomain.FriendlyName;
                        DataAccess.Logger.logInfo(String.Format("WCF Service host started in domain {0}. ServiceName:{1} ", fName, ctx.Type));
                        return;
                    }
                    else
                    {
                        // On failure the error is logged and then rethrown to the caller.
                        DataAccess.Logger.logError((err.Value).ToString());
                        throw err.Value;
                    }
                }
                else
                {
                    var hostwrapper = hostwrapperMaybe.Value;
                    // Only a closing, closed or faulted host is replaced (a faulted one is aborted
                    // first); a host in any other state is left as it is and the call returns.
                    switch (hostwrapper.ServiceHost.Value.State)
                    {
                    case CommunicationState.Closing:
                    case CommunicationState.Closed:
                    break;
                    case CommunicationState.Faulted:
                    hostwrapper.ServiceHost.Value.Abort();
                    break;
                    default:
                    return;
                    }
                    // Once the stale entry is removed, the next pass of the loop finds no host
                    // under the key and takes the creation branch.
                    Instance.Remove(ctx.AssemblyQualifiedName, path);
                }
            }
        }

        /// <summary>
        /// Closes the host but leaves it registered. A later StartServiceHost then sees it Closed,
        /// removes it and creates a fresh host under the same key.
        /// </summary>
        public static void StopServiceHost(string svcAssemblyQualifiedName, string path)
        {
            var hostwrapperMaybe = HostCollection.Instance.GetHostOf(svcAssemblyQualifiedName, path);
            // For a missing host, the error names only the "Type" part parsed from the
            // assembly-qualified name.
            if (hostwrapperMaybe == null)
            {
                var tableInst = DataAccess.CurrentServicesTable.CurrentServiceTableOps
                                .getInstance.Invoke(new Tuple<string, string>(ServiceHostingContext.Instance.DbProvider.Value, ServiceHostingContext.Instance.TSqlConstring.Value));
                var hostInfo = Utils.parseAssemblyQualifiedName(svcAssemblyQualifiedName);
                var svcType = hostInfo["Type"];
                var message = String.Format("{0} was not found.", hostInfo["Type"]);
                throw new Exception(message);
            }
            var hostwrapper = hostwrapperMaybe.Value;
            WCFCustomizations.BraviNoServiceHostOps.closeServiceHost(hostwrapper.ServiceHost.Value);
            DataAccess.Logger.logWarn("WCF Service host closed. ServiceName : " + svcAssemblyQualifiedName);
            {
                var tableInst = DataAccess.CurrentServicesTable.CurrentServiceTableOps
                                .getInstance.Invoke(new Tuple<string, string>(ServiceHostingContext.Instance.DbProvider.Value, ServiceHostingContext.Instance.TSqlConstring.Value));
                var hostInfo = Utils.parseAssemblyQualifiedName(svcAssemblyQualifiedName);
                var svcType = hostInfo["Type"];
                // StopPlugins acts on every plugin in the collection, not only on those tied to
                // this service.
                Instance.StopPlugins();
            }
        }

        /// <summary>
        /// Unlike StopServiceHost, this aborts the host instead of closing it, removes it from the
        /// registry and leaves plugins running.
        /// </summary>
        public static void AbortServiceHost(string svcFullName, string path)
        {
            var hostwrapperMaybe = Instance.GetHostOf(svcFullName, path);
            if (hostwrapperMaybe == null)
            {
                var message = string.Format("{0} was not found.", svcFullName);
                throw new Exception(message);
            }
            var hostwrapper = hostwrapperMaybe.Value;
            hostwrapper.ServiceHost.Value.Abort();
            DataAccess.Logger.logWarn("WCF Service host aborted! ServiceName : " + svcFullName);
            {
                var tableInst = DataAccess.CurrentServicesTable.CurrentServiceTableOps.getInstance.Invoke(
                                    new Tuple<string, string>(
                                    ServiceHostingContext.Instance.DbProvider.Value,
                                    ServiceHostingContext.Instance.TSqlConstring.Value));
                // Removal follows the abort, so the key is free for a new StartServiceHost.
                Instance.Remove(svcFullName, path);
            }
        }

        /// <summary>
        /// Formats both values with ToString, joined by a hyphen: ("Svc", "/calc") gives
        /// "Svc-/calc". Every lookup, add and remove uses this key.
        /// </summary>
        internal string createKey<TName, TPath>(TName svcFullName, TPath path)
        {
            return String.Format("{0}-{1}", svcFullName, path);
        }

    }

}
