/*
 * Hosts the configured services in a separate AppDomain for one worker process. Ops.runmain hooks
 * unhandled-exception logging and the database log writer. With two arguments it reads the
 * settings file named by the second argument, prepares SQLite files and builds a SingleSvcHost.
 * With one argument it queues a task that just logs a warning and starts a timeout timer. On a
 * SingleSvcHost, Setup must run before Initialize: Setup creates the service domain, the remote
 * proxies and the flat plugin list, and Initialize starts the admin host before the services. Both
 * paths then block in keepAlive.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml.XPath;
using System.Timers;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using BraviNo.CS.CyvaTor.Display;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.DataAccess;

using Hosting;

namespace BraviNo.FS.CyvaTor.ProcessHost {
    /// <summary>
    /// Process-side host for one service group: it owns the service AppDomain, the proxies created
    /// inside it, the directory watchers and a startup-timeout timer.
    /// </summary>
    [Serializable]
    public class SingleSvcHost : TransparentHost2 {
        internal CmdArgs _args;
        /// <summary>
        /// The FSharpOption fields below are null (None) until Setup and StartRemoteProxies fill
        /// them.
        /// </summary>
        internal FSharpOption<AppDomain> _svcDomain;
        internal FSharpOption<RemoteTypeLoader> _loaderProxy;
        internal FSharpOption<RemoteServiceHost> _remoteSvcHostProxy;
        internal IDirectoryWatcher _wcfPathWatcher;
        internal IDirectoryWatcher _exePathWatcher;
        /// <summary>
        /// Stays empty until StartAdminHostService stores the URL returned by the remote admin
        /// host; StartService and StopService use it, so they need the admin host started first.
        /// </summary>
        internal string _adminUrl;
        internal DelayedTrigger _delayedTrigger;
        /// <summary>
        /// Created disabled; StartAdminHostService subscribes the startup-timeout check and then
        /// starts it.
        /// </summary>
        internal Timer _timerChecker;
        /// <summary>
        /// Starts empty and is replaced by Setup with the plugin entries of every configured
        /// service, flattened into one array.
        /// </summary>
        internal PluginXmlData[] _plugins;
        internal string _logDbFullPath;

        /// <summary>
        /// The base receives the requested admin URL, while _adminUrl starts empty and later takes
        /// the URL actually returned by the remote host.
        /// </summary>
        public SingleSvcHost(CmdArgs args) : base(args.AdminUrl) {
            string logDbFullPath = Path.Combine(Utils.appDataPath, "host.db");
            PluginXmlData[] plugins = { };
            // Timeout is turned into milliseconds for the timer, e.g. a Timeout of 30 gives an
            // Interval of 30000.
            Timer timerChecker = new Timer {
                Enabled = false,
                Interval = Convert.ToDouble(args.Timeout * 1000)
            };
            DelayedTrigger delayedTrigger = new DelayedTrigger();
            // One watcher covers the service folder from the arguments and one covers the
            // executable's own folder; Close stops both.
            IDirectoryWatcher wcfPathWatcher = Watcher.watcherForFile(args.Path, "*.*");
            IDirectoryWatcher exePathWatcher = Watcher.watcherForFile(Utils.exePath, "*.*"); 
            _args = args;
            _svcDomain = null;
            _loaderProxy = null;
            _remoteSvcHostProxy = null;
            _wcfPathWatcher = wcfPathWatcher;
            _exePathWatcher = exePathWatcher;
            _adminUrl = "";
            _delayedTrigger = delayedTrigger;
            _timerChecker = timerChecker;
            _plugins = plugins;
            _logDbFullPath = logDbFullPath;
        }

        /// <summary>
        /// Times Setup for the log; Setup's exceptions are not caught here and reach the caller.
        /// </summary>
        public void SetupProcessHost() {
            Stopwatch sw = Stopwatch.StartNew();
            Setup();
            sw.Stop();
            Logger.logInfo(string.Format("Service AppDomain Setup time: {0} msec", sw.ElapsedMilliseconds));
        }

        /// <summary>
        /// Later Setup and StartService calls read the new arguments; the timer keeps running with
        /// the new interval if already started.
        /// </summary>
        public void OverwriteSettings(CmdArgs newArgs) {
            _args = newArgs;
            _timerChecker.Interval = Convert.ToDouble(newArgs.Timeout * 1000);
        }

        public void Initialize() {
            Stopwatch sw = Stopwatch.StartNew();
            sw.Start();
            StartAdminHost();
            sw.Stop();
            Logger.logInfo(string.Format("Start Admin Host time: {0} msec", sw.ElapsedMilliseconds));
            // The stopwatch is reset so the second log line measures only the service start.
            sw.Reset();
            sw.Start();
            // Must follow StartAdminHost, because StartService calls the admin endpoint at the URL
            // that step stored.
            StartSvcHost();
            sw.Stop();
            Logger.logInfo(string.Format("Start Service Host time: {0} msec", sw.ElapsedMilliseconds));
            Logger.logInfo(string.Format("{0} started in .NET Runtime {1}. ", Utils.exeName, Utils.curDotNetRuntime));
        }

        /// <summary>
        /// Locks on the host instance so that concurrent reload requests run one at a time.
        /// </summary>
        public void RecreateDomain() {
            lock (this) {
                ServiceHostHelpers.ReloadDomain(this, null);
            }
        }

        /// <summary>
        /// Each proxy is created only when its field is still None, so repeated calls keep the
        /// existing proxies; _svcDomain must already hold a domain.
        /// </summary>
        public void StartRemoteProxies() {
            if (this._loaderProxy == null) {
                this._loaderProxy = FSharpOption<RemoteTypeLoader>.Some(DomainManager.domainMgr.CreateTypeInDomain<RemoteTypeLoader>(this._svcDomain.Value, "BraviNo.FS.CyvaTor.DynamicHosting.dll", "BraviNo.FS.CyvaTor.DynamicHosting.RemoteTypeLoader"));
            }
            if (this._remoteSvcHostProxy == null) {
                this._remoteSvcHostProxy = FSharpOption<RemoteServiceHost>.Some(DomainManager.domainMgr.CreateTypeInDomain<RemoteServiceHost>(this._svcDomain.Value, "BraviNo.FS.CyvaTor.DynamicHosting.dll", "BraviNo.FS.CyvaTor.DynamicHosting.RemoteServiceHost"));
            }
        }

        /// <summary>
        /// Stops and starts the services through the same admin URL; the service domain is left as
        /// it is.
        /// </summary>
        public void RestartServices() {
            StopService();
            StartService();
        }

        public void StartService() {
            string adminUrl = this._adminUrl;
            // Sends the group name, services, path and database settings to the admin endpoint
            // before the plugins are started.
            IHostAdmin client = HostAdminSvcOps.client(adminUrl);
            client.Setup(_args.GroupName, adminUrl, _args.ServiceAssemblyQualifiedNames, _args.Path, DBHelper.dbProviderName, DBHelper.tsqlConString);
            string user = Process.GetCurrentProcess().StartInfo.UserName;
            // Groups the plugin entries by the key PluginFileSelector gives and builds one
            // PluginListing per group: three entries where two share a key give two listings.
            PluginListing[] plgList = 
                SeqModule.ToArray<PluginListing>(  SeqModule.Map<Tuple<string, IEnumerable<PluginXmlData>>, PluginListing>(  new ServiceHostHelpers.PluginListingBuilder(), 
                                                    SeqModule.GroupBy<PluginXmlData, string>(  new ServiceHostHelpers.PluginFileSelector(),
                                                                        _plugins
                                                                    )
                                                 )
                                 ); 
            client.Start(new ProcessCredentials(user, "p", "d"), plgList, DBHelper.dbProviderName, DBHelper.tsqlConString);
        }

        public void StopService() {
            IHostAdminOperations client = HostAdminSvcOps.client(_adminUrl);
            client.Stop();
        }

        public void StartAdminHostService() {
            // The remote host may return a URL other than the one requested, so the returned one
            // is kept.
            _adminUrl = _remoteSvcHostProxy.Value.StartAdminHost(_args.AdminUrl);
            string svcNames = ArrayModule.Fold<Dictionary<string, string>, string>(new ServiceHostHelpers.TypeKeyAccumulator(), "", Array.ConvertAll(_args.ServiceAssemblyQualifiedNames, a => Utils.parseAssemblyQualifiedName(a)));
            string adminUrl = _adminUrl;
            Timer timer = _timerChecker;
            // Wraps the timer's Elapsed event as an F# event so the startup check can be
            // subscribed as an observer.
            IEvent<ElapsedEventHandler, ElapsedEventArgs> elapsed = RuntimeHelpers.CreateEvent<ElapsedEventHandler, ElapsedEventArgs>(
                new ServiceHostHelpers.TimerElapsedAdder(timer),
                new ServiceHostHelpers.TimerElapsedRemover(timer),
                new ServiceHostHelpers.ElapsedHandlerFactory());
            // The check is bound to this host and to the admin URL captured just above.
            CommonExtensions.AddToObservable<ElapsedEventArgs>(elapsed, new ServiceHostHelpers.HostStartupTimeoutCheck(this, adminUrl));
            // The timer is started only after the subscription, so the first tick already reaches
            // the check.
            _timerChecker.Start();
        }
       
        public override void Setup() {
            // The config file path is passed twice, and the private probing paths are given as
            // "bin;extensions;plugins".
            _svcDomain = FSharpOption<AppDomain>.Some(DomainManager.domainMgr.Create(_args.ConfigFullPath, _args.Path, _args.ConfigFullPath, "bin;extensions;plugins", DBHelper.dbProviderName, DBHelper.tsqlConString));
            // The domain must exist before StartRemoteProxies, which creates its types inside
            // _svcDomain.
            Logger.logDebug("wcfhost.Setup() called");
            PluginManifestOps.checkPluginsBasePath();
            StartRemoteProxies();
            // Plugin data is loaded once per configured service and then concatenated, e.g.
            // services with two and zero entries give a two-entry list.
            PluginXmlData[][] listOfArrayOfPlugins = Array.ConvertAll(_args.ServiceAssemblyQualifiedNames, a => ServiceHostHelpers.LoadPluginXmlData(a));
            _plugins = ArrayModule.Collect<PluginXmlData[], PluginXmlData>(new ServiceHostHelpers.PluginArrayIdentity(), listOfArrayOfPlugins);
        }

        /// <summary>
        /// Starts the admin service before watching for assembly changes.
        /// </summary>
        public override void StartAdminHost() {
            Logger.logDebug("StartAdminHost: Begin");
            StartAdminHostService();
            ServiceHostHelpers.WatchAssemblyChanges(this, null);
            Logger.logDebug("StartAdminHost: End");
        }

        /// <summary>
        /// Runs after StartAdminHost in Initialize, which has set _adminUrl by then.
        /// </summary>
        public override void StartSvcHost() {
            StartService();
            Logger.logDebug("StartSvcHost: End");
        }

        /// <summary>
        /// Stops both directory watchers set up in the constructor.
        /// </summary>
        public override void Close() {
            _wcfPathWatcher.StopWatch();
            _exePathWatcher.StopWatch();
        }
    }

    public static partial class Ops {
        /// <summary>
        /// Reads the settings file named by the second argument; the first argument is not used
        /// here.
        /// </summary>
        public static CmdArgs parseArgs(string[] args) {
            return CmdArgsOps.readFromFile(args[1]);
        }

        /// <summary>
        /// These properties forward to shared state on Startup; hostTask holds the task queue that
        /// runmain stores once in the one-argument case.
        /// </summary>
        public static Readonly<IQueuedTasks> hostTask {
            get { return Startup.QueuedTasks; }
        }
        public static Timer timeoutTimer {
            get { return Startup.ActiveTimer; }
        }
        internal static Timer ElapsedSource {
            get { return Startup.TimeoutTimer; }
        }
        internal static IEvent<ElapsedEventHandler, ElapsedEventArgs> ElapsedEvent {
            get { return Startup.ElapsedEvent; }
        }
        internal static FSharpFunc<ElapsedEventArgs, Unit> ElapsedHandler {
            get { return Startup.ElapsedArgsHandler; }
        }
        internal static IEvent<ElapsedEventHandler, ElapsedEventArgs> ElapsedEventSource {
            get { return Startup.HostElapsedEvent; }
        }

        /// <summary>
        /// Only SQLite providers need per-service database files; for any other provider nothing is
        /// set up here.
        /// </summary>
        public static void setupDb(CmdArgs hostArgs) {
            if (SqlTypeProvider.isUsingSQLite(DBHelper.dbProviderName)) {
                Tuple<string, string>[] repoIdsAndDbFiles = 
                    Array.ConvertAll( hostArgs.ServiceAssemblyQualifiedNames,
                                        a => getRepoIdAndDbFile(hostArgs, a) 
                                    );
                SQLiteDBList.Instance.Setup(repoIdsAndDbFiles);
            }
        }

        /// <summary>The repository of a hosted service and its SQLite file.</summary>
        public static Tuple<string, string> getRepoIdAndDbFile(CmdArgs hostArgs, string svcAssemblyQualifiedName) {
            // ServiceContext is built from the assembly-qualified service name and supplies the
            // repository name, type and unique id.
            var c = new ServiceContext(svcAssemblyQualifiedName);
            return Tuple.Create(c.RepositoryName, DBHelper.getSqliteSvcDbFile(c.Type, c.UniqueId));
        }

        /// <summary>A worker started without its settings file has nothing to host.</summary>
        public static void execNoArgs(string mmfId) {
            Logger.logWarn("wcfhost started without a settings file: " + mmfId);
        }

        public static void execWithArgs<TDbProvider>(string[] args, TDbProvider dbProv) {
            // Settings come from the file named by the second argument, and the databases are
            // prepared before the host is built.
            CmdArgs hostArgs = CmdArgsOps.readFromFile(args[1]);
            setupDb(hostArgs);
            SingleSvcHost host = new SingleSvcHost(hostArgs);
            // Startup runs at High process priority and is set back to Normal afterwards, also
            // when startup throws: the catch block then closes the watchers and logs the error.
            try {
                Stopwatch sw = Stopwatch.StartNew();
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
                host.SetupProcessHost();
                host.Initialize();
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;
                sw.Stop();
                Logger.logInfo(string.Format("Host startup time: {0} msec", sw.ElapsedMilliseconds));
            }
            catch (Exception exn) {
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;
                host.Close();
                Logger.logError(exn.ToString());
            }
        }

        /// <summary>
        /// Blocks until a line reading "exit", after trimming, is entered. If standard input
        /// closes, it blocks for good: the parent ends the process.
        /// </summary>
        public static void keepAlive() {
            // Prints a prompt and then reads standard input line by line.
            Console.WriteLine(">> ");
            GC.Collect();
            string input = Console.ReadLine();
            // A null line means input has closed, so the thread sleeps forever and Trim is never
            // called on null.
            while (true) {
                if (input == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
                // The comparison is case-sensitive after trimming: " exit " ends the loop, "EXIT"
                // does not.
                if (string.Equals(input.Trim(), "exit")) {
                    break;
                }
                input = Console.ReadLine();
            }
        }

        public static void runmain(string[] args) {
            AppDomain curDomain = AppDomain.CurrentDomain;
            // Routes the current domain's UnhandledException event into UnhandledExceptionLogger
            // before anything else runs, so startup failures outside execWithArgs are still
            // recorded.
            CommonExtensions.AddToObservable<UnhandledExceptionEventArgs>(
                RuntimeHelpers.CreateEvent<UnhandledExceptionEventHandler, UnhandledExceptionEventArgs>(
                    new UnhandledExceptionAddHandlerSubscriber(curDomain),
                    new UnhandledExceptionRemoveHandlerSubscriber(curDomain),
                    new UnhandledExceptionEventHandlerFactory()),
                new UnhandledExceptionLogger());
            // Logging goes to the database, tagged with this process id.
            IWriter writer = DbLogWriter.writer("wcfhost.exe", DBHelper.dbProviderName, DBHelper.tsqlConString, Process.GetCurrentProcess().Id);
            Logger.setup(writer);
            // With two arguments the host runs until keepAlive returns; the one-argument check
            // below is then false, so the method ends.
            if (args.Length == 2) {
                execWithArgs<string>(args, DBHelper.dbProviderName);
                keepAlive();
            }
            if (args.Length == 1) {
                // hostTask can be set only once, so this branch must run at most once per process.
                IQueuedTasks tasks = QueuedTasks.queue(1, true);
                hostTask.SetOnce(tasks);
                string mmfId = args[0];
                tasks.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(new ExecuteNoArgsTask(mmfId)));
                tasks.Start();
                // Starts the shared timeout timer alongside the queued task before blocking on
                // input.
                timeoutTimer.Start();
                keepAlive();
                return;
            }
        }

        /// <summary>
        /// Adds a handler to the Elapsed event of Startup.TimeoutTimer; the add, remove and factory
        /// classes below form the triple that RuntimeHelpers.CreateEvent expects.
        /// </summary>
        [Serializable]
        internal class ElapsedAddHandlerSubscriber : FSharpFunc<ElapsedEventHandler, Unit> {
            internal ElapsedAddHandlerSubscriber() {
            }
            public override Unit Invoke(ElapsedEventHandler eventDelegate) {
                Ops.ElapsedSource.Elapsed += eventDelegate;
                return null;
            }
        }

        [Serializable]
        internal class ElapsedRemoveHandlerSubscriber : FSharpFunc<ElapsedEventHandler, Unit> {
            internal ElapsedRemoveHandlerSubscriber() {
            }
            public override Unit Invoke(ElapsedEventHandler eventDelegate) {
                Ops.ElapsedSource.Elapsed -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Adapts a curried F# callback to the (sender, args) shape of a .NET event delegate.
        /// </summary>
        [Serializable]
        internal sealed class ElapsedEventForwarder {
            public FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback;
            public ElapsedEventForwarder(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object sender, ElapsedEventArgs e) {
                FSharpFunc<object, ElapsedEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        /// <summary>
        /// Builds an ElapsedEventHandler that forwards each tick to the given F# callback.
        /// </summary>
        [Serializable]
        internal class ElapsedEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>>, ElapsedEventHandler> {
            internal ElapsedEventHandlerFactory() {
            }
            public override ElapsedEventHandler Invoke(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback) {
                return new ElapsedEventHandler(new ElapsedEventForwarder(callback).Invoke);
            }
        }

        /// <summary>
        /// Aborts the queue stored in hostTask; hostTask.Value is only available after runmain has
        /// set it.
        /// </summary>
        [Serializable]
        internal class HostTaskAbortHandler : FSharpFunc<ElapsedEventArgs, Unit> {
            internal HostTaskAbortHandler() {
            }
            public override Unit Invoke(ElapsedEventArgs args) {
                Ops.hostTask.Value.Abort();
                return null;
            }
        }

        /// <summary>
        /// Adds a handler to the target domain's UnhandledException event.
        /// </summary>
        internal class UnhandledExceptionAddHandlerSubscriber : FSharpFunc<UnhandledExceptionEventHandler, Unit> {
            public AppDomain eventTarget;
            internal UnhandledExceptionAddHandlerSubscriber(AppDomain eventTarget) {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(UnhandledExceptionEventHandler eventDelegate) {
                eventTarget.UnhandledException += eventDelegate;
                return null;
            }
        }

        internal class UnhandledExceptionRemoveHandlerSubscriber : FSharpFunc<UnhandledExceptionEventHandler, Unit> {
            public AppDomain eventTarget;
            internal UnhandledExceptionRemoveHandlerSubscriber(AppDomain eventTarget) {
                this.eventTarget = eventTarget;
            }
            public override Unit Invoke(UnhandledExceptionEventHandler eventDelegate) {
                eventTarget.UnhandledException -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Forwards UnhandledException calls to a curried F# callback, as ElapsedEventForwarder
        /// does for timer ticks.
        /// </summary>
        [Serializable]
        internal sealed class UnhandledExceptionEventForwarder {
            public FSharpFunc<object, FSharpFunc<UnhandledExceptionEventArgs, Unit>> callback;
            public UnhandledExceptionEventForwarder(FSharpFunc<object, FSharpFunc<UnhandledExceptionEventArgs, Unit>> callback) {
                this.callback = callback;
            }
            internal void Invoke(object sender, UnhandledExceptionEventArgs e) {
                FSharpFunc<object, UnhandledExceptionEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        [Serializable]
        internal class UnhandledExceptionEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<UnhandledExceptionEventArgs, Unit>>, UnhandledExceptionEventHandler> {
            internal UnhandledExceptionEventHandlerFactory() {
            }
            public override UnhandledExceptionEventHandler Invoke(FSharpFunc<object, FSharpFunc<UnhandledExceptionEventArgs, Unit>> callback) {
                return new UnhandledExceptionEventHandler(new UnhandledExceptionEventForwarder(callback).Invoke);
            }
        }

        /// <summary>
        /// Writes the exception text to UnhandledException.log in the app data folder, replacing
        /// any earlier content.
        /// </summary>
        [Serializable]
        internal class UnhandledExceptionLogger : FSharpFunc<UnhandledExceptionEventArgs, Unit> {
            internal UnhandledExceptionLogger() {
            }
            public override Unit Invoke(UnhandledExceptionEventArgs args) {
                // The file is written first, so if this write throws, the database log entry below
                // is not made.
                File.WriteAllText(Path.Combine(Utils.appDataPath, "UnhandledException.log"), args.ExceptionObject.ToString());
                Logger.logError(args.ExceptionObject.ToString());
                return null;
            }
        }

        /// <summary>
        /// Queued task for the one-argument start; it passes the argument to execNoArgs.
        /// </summary>
        [Serializable]
        internal class ExecuteNoArgsTask : FSharpFunc<Unit, Unit> {
            public string mmfId;
            internal ExecuteNoArgsTask(string mmfId) {
                this.mmfId = mmfId;
            }
            public override Unit Invoke(Unit unitVar0) { 
                Ops.execNoArgs(mmfId); return null; 
            }
        }
    }
}
