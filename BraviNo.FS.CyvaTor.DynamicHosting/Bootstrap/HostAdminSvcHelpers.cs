/*
 * Helpers and F# function objects that HostAdminSvc uses to set up hosting state, load and report
 * plugins, start and stop service hosts, and describe hosted services. SetupTask fills
 * ServiceHostingContext.Instance and the HostAdminSvc fields that the other tasks later read: the
 * group names keyed by context type, the current services table, the log manager and the message
 * inspector tables. LoadPluginsTask checks each plugin listing without a host, drops empty
 * listings, then queues a host start and a table-name registration for every service context.
 * Plugin load results travel as (success, message, Plugins option) tuples through
 * PartitionPluginResults, GetPluginElements and CreatePluginStatuses.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DataAccess.MessageInspector;
using BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Plugins;
using BraviNo.FS.CyvaTor.Interfaces;

namespace Bootstrap
{
    internal static class HostAdminSvcHelpers
    {
        /// <summary>
        /// Both fields are set in the static constructor. FaultDetailBehavior is an object of its
        /// own, apart from HostAdminSvcOps.DebugBehaviorOverride.
        /// </summary>
        internal static readonly ServiceDebugBehavior FaultDetailBehavior;
        internal static ServiceDebugBehavior DefaultDebugBehavior;

        /// <summary>
        /// IncludeExceptionDetailInFaults is set on FaultDetailBehavior only; the default behavior
        /// that HostAdminSvcOps.DebugBehaviorOverride holds keeps the flag off.
        /// </summary>
        static HostAdminSvcHelpers()
        {
            DefaultDebugBehavior = new ServiceDebugBehavior();
            FaultDetailBehavior = new ServiceDebugBehavior();
            FaultDetailBehavior.IncludeExceptionDetailInFaults = true;
        }

        /// <summary>
        /// Reads the database provider and connection string from the shared hosting context, so it
        /// gives useful values only after ServiceHostingContext.Instance.Setup has run; SetupTask
        /// calls it for each context only after that call.
        /// </summary>
        internal static BraviNo.FS.CyvaTor.DataAccess.MessageInspector.Table GetMessageInspectorTable(ServiceContext ctx)
        {
            return MessageInspectorTableOps.getInstance.Invoke(Tuple.Create(ServiceHostingContext.Instance.DbProvider.Value, ServiceHostingContext.Instance.TSqlConstring.Value, ctx.RepositoryName));
        }

        /// <summary>
        /// The three checks run in order: a faulted host fails with one message, a host in any
        /// other non-closed state (such as Opened) fails with another, and only a closed host
        /// reaches loadPlugins. For example, an Opened host passes the first check and throws at
        /// the second. Only Item1 of the loadPlugins result, the status array, is returned.
        /// </summary>
        internal static PluginStatus[] LoadHostPlugins(HostAdminSvc adminSvc, XmlElement[] plugins, string file, ServiceContext ctx)
        {
            FSharpOption<IHostArtifact> hostArtifactOpt =
                HostCollection.Instance.GetHostOf(
                    ctx.AssemblyQualifiedName,
                    ServiceHostingContext.Instance.Path.Value
                );

            // An F# None option is null in C#, so a null here means no host is registered for this
            // service under the current path.
            if (hostArtifactOpt != null) // host exist for service
            {
                var hostExist = hostArtifactOpt.Value;
                
                if (hostExist.ServiceHost.Value.State == CommunicationState.Faulted)
                    throw new Exception("The service host is Faulted. Please terminate and re-load the service");
            }

            // Reached only when the host is not faulted, so every non-closed state left here
            // (opening, opened, closing) is rejected with this message.
            if (hostArtifactOpt != null) // host exist for service
            {
                var hostExist = hostArtifactOpt.Value;
                
                if (hostExist.ServiceHost.Value.State != CommunicationState.Closed)
                    throw new Exception("The service host must be closed before a plugin can be loaded");
            }
            
            // At this point a present host must be closed, so this branch always returns for a
            // hosted service.
            if (hostArtifactOpt != null) // host exist for service
            {
                var hostExist = hostArtifactOpt.Value;
                
                if (hostExist.ServiceHost.Value.State == CommunicationState.Closed)
                {
                    return adminSvc.loadPlugins(hostExist.ServiceHost, file, plugins).Item1;
                }
            }
            
            // Reached only when hostArtifactOpt is None, because every hosted case either throws
            // above or returns.
            throw new Exception("Unexpected error.  Service is not hosted.");
        }

        /// <summary>
        /// Copies a WCF endpoint into the entity type: name, binding name, full contract type name,
        /// address URI as text, and one OperationDesc per contract operation carrying its
        /// initiating, terminating and one-way flags.
        /// </summary>
        internal static BraviNo.FS.CyvaTor.Entities.EndPoint CreateEndPoint(ServiceEndpoint ep)
        {
            return new BraviNo.FS.CyvaTor.Entities.EndPoint(ep.Name, ep.Binding.Name, ep.Contract.ContractType.FullName, ep.Address.Uri.ToString(), ep.Contract.Operations.Select(o => new OperationDesc(o.Name, o.IsInitiating, o.IsTerminating, o.IsOneWay)).ToArray());
        }

        /// <summary>
        /// Passes a null host to loadPlugins, so the listing is processed without attaching plugins
        /// to a running host; Item2 pairs each service qualified name with its plugin elements and
        /// is returned together with the listing's file.
        /// </summary>
        internal static Tuple<string, Tuple<string, XmlElement[]>[]> LoadPluginListing(HostAdminSvc adminSvc,
            PluginListing p)
        {
            var result = adminSvc.loadPlugins(null, p.File, p.Plugins);
            return new Tuple<string, Tuple<string, XmlElement[]>[]>(p.File, result.Item2);
        }

        internal static IProcessCredentials WrapCredentials(ProcessCredentials credentials)
        {
            return new ProcessCredentialsAdapter(credentials);
        }

        /// <summary>
        /// Choose keeps the element array of every pair whose name equals thisQName, giving one
        /// array per match. For example, pairs ("A",[e1]), ("B",[e2]), ("A",[e3]) with thisQName
        /// "A" give [[e1],[e3]], which StartServiceHostTask flattens to [e1,e3].
        /// </summary>
        internal static Tuple<string, XmlElement[][]> SelectPluginElements(string thisQName, string file, Tuple<string, XmlElement[]>[] elems)
        {
            return new Tuple<string, XmlElement[][]>(file, ArrayModule.Choose(new SelectElementsByQName(thisQName), elems));
        }

        /// <summary>
        /// Pairs the context's assembly-qualified name with the per-plugin results that the remote
        /// loader returns for the given plugin XML and that service type.
        /// </summary>
        internal static Tuple<string, Tuple<bool, string, FSharpOption<Plugins>>[]> LoadContextPlugins(RemoteTypeLoader loaderProxyToTemp, string xmlElemString, ServiceContext ctx)
        {
            var hostPlugins = loaderProxyToTemp.LoadServiceHostPlugins(xmlElemString, ctx.AssemblyQualifiedName);
            return new Tuple<string, Tuple<bool, string, FSharpOption<Plugins>>[]>(ctx.AssemblyQualifiedName, hostPlugins);
        }

        internal static Tuple<string, Tuple<bool, string, FSharpOption<Plugins>>[]>[] LoadPluginsForAllContexts(RemoteTypeLoader loaderProxyToTemp, XmlElement elem)
        {
            // The element is serialized to text once and the same string is sent to the loader for
            // every context; the result has one entry per context, in ServiceContexts order.
            string xmlElemString = elem.OuterXml;
            return Array.ConvertAll(
                ServiceHostingContext.Instance.ServiceContexts.Value,
                ctx => LoadContextPlugins(loaderProxyToTemp, xmlElemString, ctx));
        }

        internal static Tuple<string, Tuple<bool, string, FSharpOption<Plugins>>[], Tuple<bool, string, FSharpOption<Plugins>>[]> PartitionPluginResults(string qName,
          Tuple<bool, string, FSharpOption<Plugins>>[] loadRes)
        {
            // Partition puts results that pass IsEnabledPluginPredicate in Item1 and all others in
            // Item2, each in input order. For example, a successful result whose first host plugin
            // is disabled goes to Item2.
            var part = ArrayModule.Partition(new IsEnabledPluginPredicate(), loadRes);
            return new Tuple<string, Tuple<bool, string, FSharpOption<Plugins>>[], Tuple<bool, string, FSharpOption<Plugins>>[]>(qName, part.Item1, part.Item2);
        }

        internal static Tuple<string, XmlElement[]> GetPluginElements(string qname,
            Tuple<bool, string, FSharpOption<Plugins>>[] okPlugins)
        {
            // Expects results from the enabled side of PartitionPluginResults, where Item3 is
            // always Some; each Plugins value is turned into an XmlDocument, and results whose
            // parse gives None are left out, so the output can be shorter than the input.
            XmlDocument[] documents = ArrayModule.Choose(new PluginToXmlDocument(), okPlugins);
            return new Tuple<string, XmlElement[]>(qname, Array.ConvertAll(documents, xmlDoc => xmlDoc.DocumentElement));
        }

        /// <summary>
        /// Without a Plugins value the name is reported as "Unknown"; otherwise only the first host
        /// plugin is reported, and an empty plugin list yields an empty name and a disabled flag.
        /// The fourth status flag is always false here, unlike PluginStatusMapper, which sets it to
        /// true.
        /// </summary>
        internal static PluginStatus CreatePluginStatus(string file, bool success, string err,
            FSharpOption<Plugins> pBase)
        {
            if (pBase == null)
                return new PluginStatus(file, "Unknown", false, false, err);

            var plugins = pBase.Value;
            var plugin = plugins.ServiceHostPlugins.FirstOrDefault();

            // Both anonymous objects have the same property names and types in the same order, so
            // they share one type and the conditional compiles.
            var reported = plugin != null ? new
            {
                AssemblyName = plugin.AssemblyQualifiedName,
                IsEnabled = plugin.IsEnabled
            } : new
            {
                AssemblyName = "",
                IsEnabled = false
            };

            return new PluginStatus(file, reported.AssemblyName, reported.IsEnabled, false,
                err);
        }

        internal static PluginStatus[] CreatePluginStatuses(string file, string qname,
            Tuple<bool, string, FSharpOption<Plugins>>[] invPlugins)
        {
            // One status per result, in the same order, all tagged with the given file.
            return Array.ConvertAll(invPlugins, x => CreatePluginStatus(file, x.Item1, x.Item2, x.Item3));
        }

        /// <summary>
        /// Wraps doCleanupTask as an F# unit-to-unit function; returning null is how F# unit is
        /// represented in C#, which is the same reason the other unit tasks here return null.
        /// </summary>
        internal class CleanupTask : FSharpFunc<Unit, Unit>
        {
            public HostAdminSvc adminSvc;

            internal CleanupTask(HostAdminSvc adminSvc)
            {
                this.adminSvc = adminSvc;
            }

            public override Unit Invoke(Unit unitVar)
            {
                adminSvc.doCleanupTask();
                return null;
            }
        }

        internal class UpdateGroupTask : FSharpFunc<Unit, Unit>
        {
            public HostAdminSvc adminSvc;
            public string newGroupName;
            public string svcName;

            internal UpdateGroupTask(HostAdminSvc adminSvc, string newGroupName, string svcName)
            {
                this.adminSvc = adminSvc;
                this.newGroupName = newGroupName;
                this.svcName = svcName;
            }

            public override Unit Invoke(Unit unitVar)
            {
                // Uses the current services table, which SetupTask sets only when a non-empty
                // dbProvider was given; the group is updated for svcName under the shared hosting
                // path.
                adminSvc._curSvctbl.Value.UpdateServiceGroup(newGroupName, svcName, ServiceHostingContext.Instance.Path.Value);
                return null;
            }
        }

        internal class SetupTask : FSharpFunc<Unit, Unit>
        {
            public HostAdminSvc adminSvc;
            public string groupName;
            public string adminUrl;
            public string[] svcAssemblyQualifiedNames;
            public string path;
            public string dbProvider;
            public string tsqlConString;

            internal SetupTask(HostAdminSvc adminSvc, string groupName, string adminUrl, string[] svcAssemblyQualifiedNames, string path, string dbProvider, string tsqlConString)
            {
                this.adminSvc = adminSvc;
                this.groupName = groupName;
                this.adminUrl = adminUrl;
                this.svcAssemblyQualifiedNames = svcAssemblyQualifiedNames;
                this.path = path;
                this.dbProvider = dbProvider;
                this.tsqlConString = tsqlConString;
            }

            /// <summary>
            /// Setup must run first, because the loop below and GetMessageInspectorTable read
            /// ServiceContexts, DbProvider and TSqlConstring from the context it fills.
            /// </summary>
            public override Unit Invoke(Unit unitVar)
            {
                ServiceHostingContext.Instance.Setup(adminUrl, path, svcAssemblyQualifiedNames, dbProvider, tsqlConString); 
                foreach (var ctx in ServiceHostingContext.Instance.ServiceContexts.Value)
                {
                    // Every context gets the same group name, keyed by its Type;
                    // StartServiceHostTask and ServiceDetailsBuilder later look it up with the
                    // same key.
                    adminSvc._groupNames[ctx.Type] = groupName;
                }
                    
                adminSvc._logMgr.SetOnce(new LogManager(dbProvider, tsqlConString));

                // With a null or empty provider no current services table is created, so
                // _curSvctbl is not filled by this task.
                if(!String.IsNullOrEmpty(dbProvider))
                {
                    adminSvc._curSvctbl.SetOnce(CurrentServiceTableOps.getInstance.Invoke(Tuple.Create(dbProvider, tsqlConString)));
                }
                    
                // One message inspector table per context, in ServiceContexts order, stored as an
                // F# list.
                adminSvc._msgInspTables.SetOnce(
                    ArrayModule.ToList(Array.ConvertAll(ServiceHostingContext.Instance.ServiceContexts.Value, ctx => GetMessageInspectorTable(ctx)))
                );
                
                Logger.logDebug("IHostAdmin.Setup() called"); 
                return null;
            }
        }

        internal class LoadAllPluginsTask : FSharpFunc<Unit, PluginStatus[]>
        {
            public HostAdminSvc adminSvc;
            public string file;
            public XmlElement[] plugins;

            internal LoadAllPluginsTask(HostAdminSvc adminSvc, string file, XmlElement[] plugins)
            {
                this.adminSvc = adminSvc;
                this.file = file;
                this.plugins = plugins;
            }

            /// <summary>
            /// Contexts are handled one after another; an exception from any of them, such as an
            /// unhosted or open service, stops the whole call, and no statuses are returned.
            /// Otherwise the per-context arrays are joined in context order.
            /// </summary>
            public override PluginStatus[] Invoke(Unit unitVar)
            {
                PluginStatus[][] statuses = Array.ConvertAll(
                    ServiceHostingContext.Instance.ServiceContexts.Value,
                    ctx => LoadHostPlugins(adminSvc, plugins, file, ctx));
                return ArrayModule.Concat(statuses);
            }
        }

        internal class ServiceDetailsBuilder : FSharpFunc<ServiceContext, FSharpOption<ServiceDetails>>
        {
            public HostAdminSvc adminSvc;

            internal ServiceDetailsBuilder(HostAdminSvc adminSvc)
            {
                this.adminSvc = adminSvc;
            }

            /// <summary>
            /// Returns None for a context with no registered host, so unhosted services give no
            /// details instead of an error.
            /// </summary>
            public override FSharpOption<ServiceDetails> Invoke(ServiceContext ctx)
            {
                var hostArtifact = HostCollection.Instance.GetHostOf(
                    ctx.AssemblyQualifiedName,
                    ServiceHostingContext.Instance.Path.Value
                );
                
                if (hostArtifact == null) 
                    return null;
                
                var host = hostArtifact.Value;
                // Each endpoint of the running host is converted with CreateEndPoint, keeping the
                // description's order.
                var endpoints = Array.ConvertAll(host.ServiceHost.Value.Description.Endpoints.ToArray(), ep => CreateEndPoint(ep));
                var loadedPlugins = adminSvc.getAllLoadedPlugins();
                // The parsed assembly-qualified name provides the "Type" and "Version" parts; the
                // type part also gives the table name and the CRC below.
                var assemblyParts = Utils.parseAssemblyQualifiedName(ctx.AssemblyQualifiedName);

                // The contract name comes from the first endpoint, so First() throws when the host
                // describes no endpoints; the process id is that of the current process.
                return FSharpOption<ServiceDetails>.Some(
                    new ServiceDetails(
                        host.ServiceHost.Value.Description.Namespace, 
                        adminSvc._groupNames[ctx.Type], 
                        endpoints, 
                        StateOps.convertCommState(host.ServiceHost.Value.State), 
                        ServiceHostingContext.Instance.Path.Value, 
                        host.ServiceHost.Value.Description.Endpoints.First().Contract.ContractType.Name, 
                        assemblyParts["Type"], 
                        ctx.AssemblyQualifiedName, 
                        assemblyParts["Version"], 
                        host.ConfigFullPath, 
                        Utils.getTableName(assemblyParts["Type"]), 
                        Utils.computeCrc(assemblyParts["Type"]), 
                        host.CreatedDate, 
                        Process.GetCurrentProcess().Id, 
                        new ProcessCredentials(host.HostProcessIdentity.Username, host.HostProcessIdentity.Password, host.HostProcessIdentity.Domain), 
                        loadedPlugins));
            }
        }

        /// <summary>
        /// Wraps an array that has already been built as a unit-to-array F# function; each call
        /// returns that same array instance.
        /// </summary>
        internal class ConstantServiceDetails : FSharpFunc<Unit, ServiceDetails[]>
        {
            public ServiceDetails[] svcDetailsArray;

            internal ConstantServiceDetails(ServiceDetails[] svcDetailsArray)
            {
                this.svcDetailsArray = svcDetailsArray;
            }

            public override ServiceDetails[] Invoke(Unit unitVar)
            {
                return svcDetailsArray;
            }
        }

        internal class StopAllServiceHostsTask : FSharpFunc<Unit, Unit>
        {
            internal StopAllServiceHostsTask()
            {
            }

            public override Unit Invoke(Unit unitVar)
            {
                // Stops the host of each context under the shared path, one after another, in
                // ServiceContexts order.
                foreach (var svcCtx in ServiceHostingContext.Instance.ServiceContexts.Value)
                {
                    HostCollection.StopServiceHost(svcCtx.AssemblyQualifiedName, ServiceHostingContext.Instance.Path.Value);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns None for a listing whose element-pair array is empty, so Choose drops it; for
        /// example ("plugins.config", []) is dropped, while a listing with one pair is kept with
        /// its file and elements unchanged.
        /// </summary>
        internal class NonEmptyPluginFilter : FSharpFunc<Tuple<string, Tuple<string, XmlElement[]>[]>, FSharpOption<Tuple<string, Tuple<string, XmlElement[]>[]>>>
        {
            internal NonEmptyPluginFilter()
            {
            }

            public override FSharpOption<Tuple<string, Tuple<string, XmlElement[]>[]>> Invoke(Tuple<string, Tuple<string, XmlElement[]>[]> tupledArg)
            {
                string file = tupledArg.Item1;
                Tuple<string, XmlElement[]>[] elements = tupledArg.Item2;
                if (elements.Length > 0)
                    return FSharpOption<Tuple<string, Tuple<string, XmlElement[]>[]>>.Some(new Tuple<string, Tuple<string, XmlElement[]>[]>(file, elements));
                return null;
            }
        }

        /// <summary>
        /// Each property reads the wrapped ProcessCredentials when it is called; nothing is copied
        /// at construction.
        /// </summary>
        internal sealed class ProcessCredentialsAdapter : IProcessCredentials
        {
            public ProcessCredentials credentials;

            public ProcessCredentialsAdapter(ProcessCredentials credentials)
            {
                this.credentials = credentials;
            }

            public string Username
            {
                get { return credentials.Username; }
            }

            public string Password
            {
                get { return credentials.Password; }
            }

            public string Domain
            {
                get { return credentials.Domain; }
            }
        }

        internal class SelectElementsByQName : FSharpFunc<Tuple<string, XmlElement[]>, FSharpOption<XmlElement[]>>
        {
            public string thisQName;

            internal SelectElementsByQName(string thisQName)
            {
                this.thisQName = thisQName;
            }

            /// <summary>
            /// Compares with string.Equals, an ordinal and case-sensitive match, so names differing
            /// only in case do not match.
            /// </summary>
            public override FSharpOption<XmlElement[]> Invoke(Tuple<string, XmlElement[]> tupledArg)
            {
                string qName = tupledArg.Item1;
                XmlElement[] elems = tupledArg.Item2;
                if (string.Equals(qName, thisQName))
                    return FSharpOption<XmlElement[]>.Some(elems);
                return null;
            }
        }

        internal class StartServiceHostTask : FSharpFunc<Unit, Unit>
        {
            public HostAdminSvc adminSvc;
            public Tuple<string, Tuple<string, XmlElement[]>[]>[] validPlugins;
            public IProcessCredentials processCredentials;
            public ServiceContext svcCtx;

            internal StartServiceHostTask(HostAdminSvc adminSvc, Tuple<string, Tuple<string, XmlElement[]>[]>[] validPlugins, IProcessCredentials processCredentials, ServiceContext svcCtx)
            {
                this.adminSvc = adminSvc;
                this.validPlugins = validPlugins;
                this.processCredentials = processCredentials;
                this.svcCtx = svcCtx;
            }

            /// <summary>
            /// For this context, each valid file keeps only the element arrays tagged with its
            /// qualified name, flattened into one array. For example,
            /// [("f1",[("A",[e1]),("B",[e2])])] gives [("f1",[e1])] for "A" and [("f1",[])] for
            /// "C"; a file without a match stays in the list with an empty array.
            /// </summary>
            public override Unit Invoke(Unit unitVar)
            {
                var fqName = svcCtx.AssemblyQualifiedName;

                var pluginsPerFile = Array.ConvertAll(validPlugins, plugin => SelectPluginElements(fqName, plugin.Item1, plugin.Item2));

                var pluginsToLoad = Array.ConvertAll(pluginsPerFile, plugin => new Tuple<string, XmlElement[]>(plugin.Item1, ArrayModule.Concat(plugin.Item2)));

                // The group name lookup expects SetupTask to have stored an entry for this
                // context's Type.
                HostCollection.StartServiceHost(
                    svcCtx, 
                    processCredentials, 
                    adminSvc._groupNames[svcCtx.Type], 
                    ServiceHostingContext.Instance.Path.Value, 
                    ServiceHostingContext.Instance.AdminUrl.Value, 
                    pluginsToLoad
                    );
                return null;
            }
        }

        internal class AddTableNameTask : FSharpFunc<Unit, Unit>
        {
            public HostAdminSvc adminSvc;
            public ServiceContext svcCtx;

            internal AddTableNameTask(HostAdminSvc adminSvc, ServiceContext svcCtx)
            {
                this.adminSvc = adminSvc;
                this.svcCtx = svcCtx;
            }

            public override Unit Invoke(Unit unitVar)
            {
                // Registers the context's repository name with the process statistics monitor.
                adminSvc.processStatMon.tableNames.Add(svcCtx.RepositoryName);
                return null;
            }
        }

        internal class LoadPluginsTask : FSharpFunc<Unit, Unit>
        {
            public HostAdminSvc adminSvc;
            public ProcessCredentials cred;
            public PluginListing[] allPlugins;

            internal LoadPluginsTask(HostAdminSvc adminSvc, ProcessCredentials cred, PluginListing[] allPlugins)
            {
                this.adminSvc = adminSvc;
                this.cred = cred;
                this.allPlugins = allPlugins;
            }

            /// <summary>
            /// Every listing is first processed without a host, and listings that give no element
            /// pairs are dropped; the credentials are wrapped once and shared by every start task.
            /// </summary>
            public override Unit Invoke(Unit unitVar)
            {
                var filter = new NonEmptyPluginFilter();
                var valResults = Array.ConvertAll(allPlugins, plugin => LoadPluginListing(adminSvc, plugin));
                var validPlugins = ArrayModule.Choose(filter, valResults);
                var processCredentials = WrapCredentials(cred);

                // The queue is created with the number of contexts and started before any task is
                // added.
                IQueuedTasks tasks = QueuedTasks.queue(ServiceHostingContext.Instance.ServiceContexts.Value.Length, false);
                tasks.Start();
                
                // Each context adds two tasks, its host start followed by its table-name
                // registration.
                foreach (var svcCtx in ServiceHostingContext.Instance.ServiceContexts.Value)
                {
                    FSharpFunc<Unit, Unit> hostCall = new StartServiceHostTask(adminSvc, validPlugins, processCredentials, svcCtx);
                    tasks.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(hostCall));
                    FSharpFunc<Unit, Unit> addTableAction = new AddTableNameTask(adminSvc, svcCtx);
                    tasks.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(addTableAction));
                }
                // Called only after every task has been added for all contexts.
                tasks.Shutdown(true);
                return null;
            }
        }

        internal class PluginStatusMapper : FSharpFunc<Tuple<string, PluginBase, FSharpOption<Exception>>, PluginStatus>
        {
            internal PluginStatusMapper()
            {
            }

            /// <summary>
            /// The fourth flag is always true here; the message is empty when there is no error,
            /// otherwise the exception's ToString text, which includes its type, message and stack
            /// trace.
            /// </summary>
            public override PluginStatus Invoke(Tuple<string, PluginBase, FSharpOption<Exception>> tupledArg)
            {
                string file = tupledArg.Item1;
                PluginBase plugin = tupledArg.Item2;
                FSharpOption<Exception> error = tupledArg.Item3;
                if (error == null)
                    return new PluginStatus(file, plugin.PluginInfo.Name, plugin.IsEnabled, true, "");
                return new PluginStatus(file, plugin.PluginInfo.Name, plugin.IsEnabled, true, error.Value.ToString());
            }
        }

        internal class IsEnabledPluginPredicate : FSharpFunc<Tuple<bool, string, FSharpOption<Plugins>>, bool>
        {
            internal IsEnabledPluginPredicate()
            {
            }

            public override bool Invoke(Tuple<bool, string, FSharpOption<Plugins>> tupledArg)
            {
                bool success = tupledArg.Item1;
                FSharpOption<Plugins> plugins = tupledArg.Item3;

                // Reads Value only when the option is Some, since Value on None would throw; an
                // empty plugin list gives a null first plugin.
                var firstPlugin = plugins != null ? plugins.Value.ServiceHostPlugins.FirstOrDefault() : null;
                
                // True only when the load succeeded, Plugins is present, at least one host plugin
                // exists and the first one is enabled; for example (true, "", Some with a disabled
                // first plugin) gives false.
                return success && plugins != null 
                && firstPlugin != null && firstPlugin.IsEnabled;
            }
        }

        internal class PluginToXmlDocument : FSharpFunc<Tuple<bool, string, FSharpOption<Plugins>>, FSharpOption<XmlDocument>>
        {
            internal PluginToXmlDocument()
            {
            }

            /// <summary>
            /// Item3 must be Some, or .Value throws. The Plugins value is serialized and parsed
            /// back, and the result is None when tryParseXml yields nothing.
            /// </summary>
            public override FSharpOption<XmlDocument> Invoke(Tuple<bool, string, FSharpOption<Plugins>> tupledArg)
            {
                Plugins plugins = tupledArg.Item3.Value;
                return Utils.tryParseXml(Utils.serialize<Plugins>(plugins));
            }
        }

        internal class FindElementsByQName : FSharpFunc<Tuple<string, XmlElement[]>, FSharpOption<XmlElement[]>>
        {
            public string thisQName;

            internal FindElementsByQName(string thisQName)
            {
                this.thisQName = thisQName;
            }

            /// <summary>
            /// Matches the same way as SelectElementsByQName: ordinal, case-sensitive equality of
            /// the name returns that name's elements, and any other name returns None.
            /// </summary>
            public override FSharpOption<XmlElement[]> Invoke(Tuple<string, XmlElement[]> tupledArg)
            {
                string qName = tupledArg.Item1;
                XmlElement[] elems = tupledArg.Item2;
                if (string.Equals(qName, thisQName))
                    return FSharpOption<XmlElement[]>.Some(elems);
                return null;
            }
        }
    }
}
