/*
 * Starts the process and supports live reloading of a hosted service. Main opens the host admin
 * service, then Initialize sets up a one-shot three-minute timer and its elapsed event and hands
 * the command-line arguments to Ops.runmain. For a SingleSvcHost, file watchers on assemblies and
 * config feed triggers that run a reload through the host's delayed trigger under one shared key.
 * The reload asks the admin service whether this host is Opened, and only then recreates the
 * domain, restarts the admin host, loads assemblies and starts the service. The remaining classes
 * are F# closures used for plugin listings, timer event wiring and a startup timeout check.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Xml;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.ProcessHost;
using Logger = BraviNo.FS.CyvaTor.DataAccess.Logger;
using Utils = BraviNo.FS.CyvaTor.Common.Utils;

namespace Hosting
{
    internal static class Startup
    {
        internal static Readonly<IQueuedTasks> QueuedTasks;
        /// <summary>
        /// Assigned Ops.ElapsedSource at the end of Initialize, so it is the same timer configured
        /// there.
        /// </summary>
        internal static Timer ActiveTimer;
        internal static Timer TimeoutTimer;
        internal static IEvent<ElapsedEventHandler, ElapsedEventArgs> ElapsedEvent;
        internal static FSharpFunc<ElapsedEventArgs, Unit> ElapsedArgsHandler;
        internal static IEvent<ElapsedEventHandler, ElapsedEventArgs> HostElapsedEvent;
        internal static int RetryCount;

        static void Main()
        {
            Stubs.NetPipeOverTcpBinding.OpenHostOnce(typeof(HostAdminSvc), typeof(IHostAdmin));
            Initialize();
        }

        public static void Initialize()
        {
            QueuedTasks = new Readonly<IQueuedTasks>();
            TimeoutTimer = new Timer();
            // With AutoReset false the timer raises Elapsed once per Start and must be started
            // again to fire again.
            Ops.ElapsedSource.AutoReset = false;
            // 60 × 1000 × 3 = 180000 ms, that is three minutes.
            Ops.ElapsedSource.Interval = 60d * 1000d * 3d;
            // CreateEvent builds an F# event from an add-handler function, a remove-handler
            // function and a factory that wraps an F# callback as an ElapsedEventHandler.
            ElapsedEvent = Microsoft.FSharp.Core.CompilerServices.RuntimeHelpers.CreateEvent<ElapsedEventHandler, ElapsedEventArgs>(
                new Ops.ElapsedAddHandlerSubscriber(),
                new Ops.ElapsedRemoveHandlerSubscriber(),
                new Ops.ElapsedEventHandlerFactory());
            ElapsedArgsHandler = new Ops.HostTaskAbortHandler();
            HostElapsedEvent = Ops.ElapsedEvent;
            // Subscribes Ops.ElapsedHandler to the elapsed source through the observable
            // interface.
            CommonExtensions.AddToObservable<ElapsedEventArgs>(Ops.ElapsedEventSource, Ops.ElapsedHandler);
            ActiveTimer = Ops.ElapsedSource;
            // GetCommandLineArgs returns the executable path as its first element, followed by the
            // actual arguments.
            Ops.runmain(Environment.GetCommandLineArgs());
        }
    }

    internal static class ServiceHostHelpers
    {
        /// <summary>
        /// _svcDomain must hold a domain: a None option is null in .NET, so .Value would fail. Both
        /// proxies are cleared after the unload, so no reference into the unloaded domain is left
        /// before StartRemoteProxies creates new ones.
        /// </summary>
        internal static void ReloadDomain(SingleSvcHost host, Unit unitVar0)
        {
            DomainManager.domainMgr.Unload(host._svcDomain.Value);
            host._loaderProxy = null;
            host._remoteSvcHostProxy = null;
            // The new domain gets ConfigFullPath in two argument positions, the host path, the
            // list "bin;extensions;plugins", and the provider name and connection string from
            // DBHelper.
            host._svcDomain = FSharpOption<AppDomain>.Some(DomainManager.domainMgr.Create(
                host._args.ConfigFullPath,
                host._args.Path,
                host._args.ConfigFullPath,
                "bin;extensions;plugins",
                DBHelper.dbProviderName,
                DBHelper.tsqlConString));
            host.StartRemoteProxies();
        }

        internal static PluginXmlData[] LoadPluginXmlData(string qName)
        {
            // The dictionary indexer throws KeyNotFoundException if the parsed name has no "Type"
            // entry.
            Dictionary<string, string> nameParts = Utils.parseAssemblyQualifiedName(qName);
            string svcType = nameParts["Type"];
            Tuple<string, Plugins>[] plugins = PluginManifestOps.getValidPlugins(new ServiceTypeFilter(svcType));
            // Each matching plugin is paired with the service type name so that createFrom2 gets
            // triples of plugin key, manifest and type.
            Tuple<string, Plugins, string>[] items = Array.ConvertAll(
                plugins,
                plugin => new Tuple<string, Plugins, string>(plugin.Item1, plugin.Item2, nameParts["Type"]));
            return PluginXmlDataOps.createFrom2(items);
        }

        /// <summary>
        /// This does nothing when the admin service does not list this host's admin URL. It also
        /// does nothing when the service is not Opened, so a service that never came up is not
        /// reloaded by file changes.
        /// </summary>
        internal static void ReloadAssemblies(SingleSvcHost host, Unit unitVar0)
        {
            // Queries the admin service at its fixed URL for every hosted service and looks for
            // the one whose admin URL matches this host.
            IHostAdminAll adminClient = HostAdminSvcAllOps.client(HostAdminSvcAllOps.url);
            FSharpOption<HostedServiceDetails> hosted = ArrayModule.TryFind<HostedServiceDetails>(
                new AdminUrlMatcher(host),
                adminClient.GetAllHostedServices());
            // TryFind returns None when there is no match, and None is null in .NET.
            if (hosted == null)
            {
                return;
            }

            HostedServiceDetails details = hosted.Value;
            if (details.ServiceDetails.HostState == HostState.Opened)
            {
                // Order matters: LoadAllAssemblies goes through _loaderProxy, so it runs only
                // after the domain is recreated and the admin host restarted, and the service
                // starts last.
                host.RecreateDomain();
                host.StartAdminHostService();
                Logger.logDebug("Re-loading assemblies from path:" + host._args.Path);
                host._loaderProxy.Value.LoadAllAssemblies(host._args.Path);
                host.StartService();
            }
        }

        internal static void WatchAssemblyChanges(SingleSvcHost host, Unit unitVar0)
        {
            // Both subscriptions are made before the watchers start, so a change raised right
            // after StartWatch already has a handler.
            CommonExtensions.AddToObservable<FileChangedArgs>(
                Watcher.getAssemblyChangedEvent(host._wcfPathWatcher),
                new AssemblyChangedTrigger(host));
            CommonExtensions.AddToObservable<FileChangedArgs>(
                Watcher.getConfigFileChangedEvent(host._wcfPathWatcher),
                new ConfigChangedTrigger(host));
            // Assembly and config changes come from _wcfPathWatcher. _exePathWatcher is started
            // here with no handler added in this method.
            host._wcfPathWatcher.StartWatch();
            host._exePathWatcher.StartWatch();
        }

        internal class ComputeElementCrc : FSharpFunc<XmlElement, string>
        {
            internal ComputeElementCrc()
            {
            }

            public override string Invoke(XmlElement elem)
            {
                // Elements with identical markup produce the same CRC, which is what makes them
                // duplicates in PluginListingBuilder.
                return Utils.computeCrc(elem.OuterXml);
            }
        }

        internal class PluginContentSelector : FSharpFunc<PluginXmlData, XmlElement>
        {
            internal PluginContentSelector()
            {
            }

            public override XmlElement Invoke(PluginXmlData item)
            {
                return item.Content;
            }
        }

        internal class PluginListingBuilder : FSharpFunc<Tuple<string, IEnumerable<PluginXmlData>>, PluginListing>
        {
            internal PluginListingBuilder()
            {
            }

            /// <summary>
            /// For one (name, items) group, takes each item's Content element and keeps only the
            /// first element for each OuterXml CRC. For example, three items where two have the
            /// same markup give a listing with two elements.
            /// </summary>
            public override PluginListing Invoke(Tuple<string, IEnumerable<PluginXmlData>> tupledArg)
            {
                string name = tupledArg.Item1;
                IEnumerable<PluginXmlData> items = tupledArg.Item2;
                IEnumerable<XmlElement> contents = SeqModule.Map<PluginXmlData, XmlElement>(new PluginContentSelector(), items);
                IEnumerable<XmlElement> distinct = SeqModule.DistinctBy<XmlElement, string>(new ComputeElementCrc(), contents);
                return new PluginListing(name, SeqModule.ToArray<XmlElement>(distinct), false);
            }
        }

        internal class PluginFileSelector : FSharpFunc<PluginXmlData, string>
        {
            internal PluginFileSelector()
            {
            }

            public override string Invoke(PluginXmlData plugin)
            {
                return plugin.File;
            }
        }

        internal class TypeKeyAccumulator : OptimizedClosures.FSharpFunc<string, Dictionary<string, string>, string>
        {
            internal TypeKeyAccumulator()
            {
            }

            public override string Invoke(string acc, Dictionary<string, string> nameParts)
            {
                // Used as a fold: starting from "" with types "A" then "B" gives "|A|B".
                return acc + "|" + nameParts["Type"];
            }
        }

        internal class TimerElapsedAdder : FSharpFunc<ElapsedEventHandler, Unit>
        {
            public Timer eventTarget;

            internal TimerElapsedAdder(Timer eventTarget)
            {
                this.eventTarget = eventTarget;
            }

            public override Unit Invoke(ElapsedEventHandler eventDelegate)
            {
                // Add function for the F# event over Timer.Elapsed. Unit is represented by null,
                // hence the return value.
                eventTarget.Elapsed += eventDelegate;
                return null;
            }
        }

        internal class TimerElapsedRemover : FSharpFunc<ElapsedEventHandler, Unit>
        {
            public Timer eventTarget;

            internal TimerElapsedRemover(Timer eventTarget)
            {
                this.eventTarget = eventTarget;
            }

            public override Unit Invoke(ElapsedEventHandler eventDelegate)
            {
                // Remove counterpart of TimerElapsedAdder. It must be given the same delegate
                // instance that was added, or nothing is detached.
                eventTarget.Elapsed -= eventDelegate;
                return null;
            }
        }

        internal sealed class ElapsedCallbackAdapter
        {
            public FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback;

            public ElapsedCallbackAdapter(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, ElapsedEventArgs e)
            {
                // InvokeFast applies the curried callback to sender and then e in a single call.
                FSharpFunc<object, ElapsedEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        internal class ElapsedHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>>, ElapsedEventHandler>
        {
            internal ElapsedHandlerFactory()
            {
            }

            public override ElapsedEventHandler Invoke(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback)
            {
                // Each call creates a new adapter and delegate, so every subscription has its own
                // handler instance.
                return new ElapsedEventHandler(new ElapsedCallbackAdapter(callback).Invoke);
            }
        }

        internal class HostStartupTimeoutCheck : FSharpFunc<ElapsedEventArgs, Unit>
        {
            public SingleSvcHost host;
            public string adminUrl;

            internal HostStartupTimeoutCheck(SingleSvcHost host, string adminUrl)
            {
                this.host = host;
                this.adminUrl = adminUrl;
            }

            /// <summary>
            /// The check timer is stopped first, so this runs once per start of the timer. If any
            /// listed service is not Opened, the host is closed. An empty details list
            /// counts as started and leaves the host running.
            /// </summary>
            public override Unit Invoke(ElapsedEventArgs e)
            {
                host._timerChecker.Stop();
                IHostAdmin adminClient = HostAdminSvcOps.client(adminUrl);
                Logger.logDebug(string.Format("In Timer Auto Check:{0}", adminUrl));
                // Besides recording a failure, this flag keeps the catch filter from catching the
                // exception thrown below, so that exception propagates unchanged and Close is not
                // called a second time.
                bool notHosted = false;
                try
                {
                    ServiceDetails[] allDetails = adminClient.GetDetails();
                    // There is no break, so one error is logged for each service that is not
                    // Opened.
                    foreach (ServiceDetails details in allDetails)
                    {
                        if (details.HostState != HostState.Opened)
                        {
                            Logger.logError("Host auto-closed by timer. HostServiceTimeout has elapsed but the service has not yet been hosted");
                            notHosted = true;
                        }
                    }

                    if (notHosted)
                    {
                        host.Close();
                        throw new Exception("Host did not start within the configured timeout");
                    }
                }
                catch (Exception ex) when (!notHosted)
                {
                    // Covers other failures, such as GetDetails throwing: the host is closed and a
                    // new exception carries the original message.
                    Logger.logError("Host auto-closed by timer. HostServiceTimeout has elapsed but the service has not yet been hosted." + ex.ToString());
                    host.Close();
                    throw new Exception("Host did not start within the configured timeout. " + ex.Message);
                }

                return null;
            }
        }

        internal class PluginArrayIdentity : FSharpFunc<PluginXmlData[], PluginXmlData[]>
        {
            internal PluginArrayIdentity()
            {
            }

            public override PluginXmlData[] Invoke(PluginXmlData[] items)
            {
                // Returns the same array instance, not a copy.
                return items;
            }
        }

        internal class ServiceTypeFilter : FSharpFunc<Plugins, bool>
        {
            public string svcType;

            internal ServiceTypeFilter(string svcType)
            {
                this.svcType = svcType;
            }

            public override bool Invoke(Plugins plugins)
            {
                // Delegates to the manifest matcher with the service type captured at
                // construction.
                return PluginManifestOps.serviceMatchedFilter(svcType, plugins);
            }
        }

        /// <summary>
        /// The URLs are compared ignoring case: the admin service reports them through Uri, which
        /// lower-cases the host name.
        /// </summary>
        internal class AdminUrlMatcher : FSharpFunc<HostedServiceDetails, bool>
        {
            public SingleSvcHost host;

            internal AdminUrlMatcher(SingleSvcHost host)
            {
                this.host = host;
            }

            public override bool Invoke(HostedServiceDetails details)
            {
                // The static string.Equals accepts null on either side, and two null URLs count as
                // a match.
                return string.Equals(details.HostAdminUrl, host._adminUrl, StringComparison.OrdinalIgnoreCase);
            }
        }

        internal class AssemblyChangedHandler : FSharpFunc<Unit, Unit>
        {
            public SingleSvcHost host;
            public FileChangedArgs args;

            internal AssemblyChangedHandler(SingleSvcHost host, FileChangedArgs args)
            {
                this.host = host;
                this.args = args;
            }

            public override Unit Invoke(Unit unitVar0)
            {
                // Logs the changed file and change type, then runs the same full reload used for
                // config changes.
                Logger.logInfo(string.Format("AssemblyChangedEvent: {0}:{1}", args.FileInfo.FullName, args.ChangeType));
                ReloadAssemblies(host, null);
                return null;
            }
        }

        internal class AssemblyChangedTrigger : FSharpFunc<FileChangedArgs, Unit>
        {
            public SingleSvcHost host;

            internal AssemblyChangedTrigger(SingleSvcHost host)
            {
                this.host = host;
            }

            public override Unit Invoke(FileChangedArgs args)
            {
                // Assembly and config triggers both use "reloadKey", so both kinds of change go
                // through the same delayed-trigger slot. A new handler is built for each event so
                // that it carries that event's arguments.
                host._delayedTrigger.Run("reloadKey", new AssemblyChangedHandler(host, args));
                return null;
            }
        }

        internal class ConfigChangedHandler : FSharpFunc<Unit, Unit>
        {
            public SingleSvcHost host;
            public FileChangedArgs args;

            internal ConfigChangedHandler(SingleSvcHost host, FileChangedArgs args)
            {
                this.host = host;
                this.args = args;
            }

            public override Unit Invoke(Unit unitVar0)
            {
                // A config change does not get a lighter path: it performs the full assembly
                // reload.
                Logger.logInfo(string.Format("ConfigChangedEvent: {0}:{1}", args.FileInfo.FullName, args.ChangeType));
                ReloadAssemblies(host, null);
                return null;
            }
        }

        internal class ConfigChangedTrigger : FSharpFunc<FileChangedArgs, Unit>
        {
            public SingleSvcHost host;

            internal ConfigChangedTrigger(SingleSvcHost host)
            {
                this.host = host;
            }

            public override Unit Invoke(FileChangedArgs args)
            {
                // Shares "reloadKey" with AssemblyChangedTrigger, so a config change and an
                // assembly change use the same delayed-trigger slot.
                host._delayedTrigger.Run("reloadKey", new ConfigChangedHandler(host, args));
                return null;
            }
        }
    }
}
