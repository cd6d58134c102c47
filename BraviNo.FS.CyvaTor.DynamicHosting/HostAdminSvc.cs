/*
 * Configures and controls the services hosted in this process through a single-instance WCF admin
 * service, and answers queries on this process's logs. Most operations run their work inside
 * withLog, which logs any exception and rethrows it to the client as a FaultException. _groupNames
 * maps each service name to its group: Setup and ChangeGroup write to it, and loadPlugins reads it
 * for each hosted service. Plugin types are loaded through a loader in a temporary AppDomain,
 * which is unloaded after each call. The plugins that load are then applied to the default host
 * through HostCollection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Bootstrap;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    [Serializable]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class HostAdminSvc : IHostAdmin
    {
        /// <summary>
        /// Keyed by the admin service name or by a service's assembly-qualified name. loadPlugins
        /// looks up svc.Type, so a type that was never registered makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal Dictionary<string, string> _groupNames = new Dictionary<string, string>();
        internal Readonly<LogManager> _logMgr = new Readonly<LogManager>();
        internal Readonly<DataAccess.CurrentServicesTable.Table> _curSvctbl = new Readonly<DataAccess.CurrentServicesTable.Table>();
        internal Readonly<FSharpList<DataAccess.MessageInspector.Table>> _msgInspTables = new Readonly<FSharpList<DataAccess.MessageInspector.Table>>();
        internal HostProcessInfo processStatMon = HostProcessInfo.Instance;

        /// <summary>
        /// Invokes f with unit and passes its result through. Any exception is logged with its full
        /// text and rethrown as a FaultException carrying that text, so the original exception type
        /// never reaches the WCF client.
        /// </summary>
        internal T withLog<T>(FSharpFunc<Unit, T> f)
        {
            try
            {
                return f.Invoke(null);
            }
            catch (Exception e)
            {
                Logger.logError(e.ToString());
                throw new FaultException(e.ToString());
            }
        }

        void IHostAdminOperations.Cleanup()
        {
            withLog<Unit>(FSharpFunc<Unit, Unit>.FromConverter(_ =>
            {
                doCleanupTask();
                return null;
            }));
        }

        void IHostAdminOperations.ChangeGroup(string newGroupName, string svcName)
        {
            // The new group is stored before the update task runs and outside withLog, so the
            // entry stays even if the task fails.
            _groupNames[svcName] = newGroupName;
            withLog<Unit>(new HostAdminSvcHelpers.UpdateGroupTask(this, newGroupName, svcName));
        }

        void IHostAdminOperations.Setup(string groupName, string adminUrl, string[] svcAssemblyQualifiedNames, string path, string dbProvider, string tsqlConString)
        {
            withLog<Unit>(FSharpFunc<Unit, Unit>.FromConverter(_ =>
            {
                // The admin service and every listed service are registered under groupName before
                // SetupTask runs. If the task then throws, these entries remain.
                _groupNames[HostAdminSvcOps.adminSvcName] = groupName;
                foreach (string svcAssemblyQualifiedName in svcAssemblyQualifiedNames)
                {
                    _groupNames[svcAssemblyQualifiedName] = groupName;
                }

                new HostAdminSvcHelpers.SetupTask(this, groupName, adminUrl, svcAssemblyQualifiedNames, path, dbProvider, tsqlConString).Invoke(null);
                return null;
            }));
        }

        PluginStatus[] IHostAdminOperations.LoadPlugins(string file, XmlElement[] plugins)
        {
            return withLog<PluginStatus[]>(new HostAdminSvcHelpers.LoadAllPluginsTask(this, file, plugins));
        }

        /// <summary>
        /// ArrayModule.Choose keeps only the contexts for which ServiceDetailsBuilder returns Some,
        /// so the array can be shorter than the list of service contexts.
        /// </summary>
        ServiceDetails[] IHostAdminOperations.GetDetails()
        {
            // The details are built inside withLog, so a failure while building them is logged and
            // returned as a fault.
            return withLog<ServiceDetails[]>(FSharpFunc<Unit, ServiceDetails[]>.FromConverter(_ => ArrayModule.Choose<ServiceContext, ServiceDetails>(
                new HostAdminSvcHelpers.ServiceDetailsBuilder(this),
                ServiceHostingContext.Instance.ServiceContexts.Value)));
        }

        bool IHostAdminOperations.Ping()
        {
            // Touches no state, so a true reply only shows that the admin endpoint answers.
            return true;
        }

        void IHostAdminOperations.Stop()
        {
            withLog<Unit>(FSharpFunc<Unit, Unit>.FromConverter(_ =>
            {
                new HostAdminSvcHelpers.StopAllServiceHostsTask().Invoke(null);
                return null;
            }));
        }

        void IHostAdminOperations.Start(ProcessCredentials cred, PluginListing[] allPlugins, string dbProvider, string tsqlConString)
        {
            FSharpFunc<Unit, Unit> f = new HostAdminSvcHelpers.LoadPluginsTask(this, cred, allPlugins);
            Common.Utils.getCurProcessInfo();
            // If plugin loading throws, withLog rethrows it as a fault and the process monitor
            // below is never started.
            withLog<Unit>(f);

            // Kick off HostProcessInfo monitor
            processStatMon.Start(dbProvider, tsqlConString);
        }

        void IHostLog.DeleteAll(int pid)
        {
            // The log operations are not wrapped in withLog, so their exceptions are neither
            // logged here nor turned into faults.
            LogManager lm = _logMgr.Value;
            lm.logTable.DeleteLogsByHostProcessId(pid);
        }

        LogEntry[] IHostLog.GetAll(int pid)
        {
            LogManager lm = _logMgr.Value;
            return lm.dtoToLogEntry(lm.logTable.GetLogsByHostProcessId(pid));
        }

        LogEntry[] IHostLog.GetErrors(int pid)
        {
            LogManager lm = _logMgr.Value;
            return lm.dtoToLogEntry(lm.logTable.GetErrorLogsByHostProcessId(pid));
        }

        LogEntry[] IHostLog.GetWarnings(int pid)
        {
            LogManager lm = _logMgr.Value;
            return lm.dtoToLogEntry(lm.logTable.GetWarningLogsByHostProcessId(pid));
        }

        internal PluginStatus[] getAllLoadedPlugins()
        {
            // Covers every plugin that HostCollection reports as loaded, not only those loaded by
            // the latest call.
            var mapper = new HostAdminSvcHelpers.PluginStatusMapper();
            return HostCollection.Instance.GetAllLoadedPlugins()
                .Select(loaded => mapper.Invoke(loaded))
                .ToArray();
        }

        /// <summary>
        /// Removes every occurrence of path2 from path1, not just a leading one, then drops one
        /// leading separator. Example: "c:\app\plugins\sales" minus "c:\app\plugins" gives
        /// "\sales", which is returned as "sales". If path2 does not occur in path1, path1 is
        /// returned unchanged.
        /// </summary>
        internal string subtractPaths(string path1, string path2)
        {
            string diff = path1.Replace(path2, "");
            if (diff.StartsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return diff.Substring(1);
            }
            return diff;
        }

        internal Tuple<PluginStatus[], Tuple<string, XmlElement[]>[]> loadPlugins(FSharpOption<ServiceHost> defaultHost, string file, XmlElement[] plugins)
        {
            FSharpOption<Tuple<string, XmlElement[]>> newPlugins;
            // Null and empty plugin arrays are both treated as no new plugins. The temporary
            // domain is still created and unloaded before two empty arrays are returned.
            if (plugins == null)
            {
                newPlugins = null;
            }
            else if (plugins.Length == 0)
            {
                newPlugins = null;
            }
            else
            {
                newPlugins = FSharpOption<Tuple<string, XmlElement[]>>.Some(Tuple.Create(file, plugins));
            }

            // Both paths are lowercased and trimmed so the replace in subtractPaths is
            // case-insensitive. pluginLoc is the file's folder relative to exePath\plugins; for
            // example, ...\plugins\sales\p.xml gives "sales".
            string pluginsPath = Path.Combine(Common.Utils.exePath, "plugins").ToLowerInvariant().Trim();
            string pluginLoc = subtractPaths(Path.GetDirectoryName(file).ToLowerInvariant().Trim(), pluginsPath);

            AppDomain tempDomain = DomainManager.domainMgr.Create(
                "TempDomain" + ServiceHostingContext.Instance.Path.Value,
                Common.Utils.exePath,
                "",
                pluginLoc,
                ServiceHostingContext.Instance.DbProvider.Value,
                ServiceHostingContext.Instance.TSqlConstring.Value);

            try
            {
                // The loader is created inside tempDomain, so the plugin assemblies are loaded
                // there and not in this domain.
                RemoteTypeLoader remoteTypeLoader = DomainManager.domainMgr.CreateTypeInDomain<RemoteTypeLoader>(tempDomain, RemoteTypeLoaderOps.typeAssembly, RemoteTypeLoaderOps.typeFullName);

                if (newPlugins != null)
                {
                    // Each plugin element is loaded for all contexts. Each result is split by
                    // service key (Item1) into successful elements (Item2) and failures (Item3).
                    var loadedPlugins = plugins
                        .SelectMany(p => HostAdminSvcHelpers.LoadPluginsForAllContexts(remoteTypeLoader, p))
                        .ToArray();
                    var partitionedLoads = loadedPlugins
                        .Select(l => HostAdminSvcHelpers.PartitionPluginResults(l.Item1, l.Item2))
                        .ToArray();
                    var loadResults = partitionedLoads.Select(r => Tuple.Create(r.Item1, r.Item2)).ToArray();
                    var failedLoads = partitionedLoads.Select(r => Tuple.Create(r.Item1, r.Item3)).ToArray();

                    var newlyLoadedPlugins = loadResults
                        .Select(r => HostAdminSvcHelpers.GetPluginElements(r.Item1, r.Item2))
                        .ToArray();

                    // Without a default host nothing is executed, but the loaded elements are
                    // still returned and the statuses are still reported.
                    if (defaultHost != null)
                    {
                        foreach (ServiceContext svc in ServiceHostingContext.Instance.ServiceContexts.Value)
                        {
                            string svcKey = svc.AssemblyQualifiedName;
                            // Collects the elements loaded for this service's assembly-qualified
                            // name. A service with no match still gets ExecutePlugin with an empty
                            // array.
                            XmlElement[] remainingPlugins = newlyLoadedPlugins
                                .Where(pluginSet => pluginSet.Item1 == svcKey)
                                .SelectMany(pluginSet => pluginSet.Item2)
                                .ToArray();

                            HostCollection.Instance.ExecutePlugin(
                                _groupNames[svc.Type],
                                svc.Type,
                                svc.Version,
                                ServiceHostingContext.Instance.Path.Value,
                                defaultHost.Value,
                                Tuple.Create(file, remainingPlugins));
                        }
                    }

                    PluginStatus[] allPluginStatuses = getAllLoadedPlugins();

                    // The statuses of all loaded plugins come first, followed by statuses built
                    // from this file's failed loads.
                    PluginStatus[] pluginStatuses = allPluginStatuses
                        .Concat(failedLoads.SelectMany(failed => HostAdminSvcHelpers.CreatePluginStatuses(file, failed.Item1, failed.Item2)))
                        .ToArray();

                    return Tuple.Create(pluginStatuses, newlyLoadedPlugins);
                }

                return Tuple.Create(new PluginStatus[0], new Tuple<string, XmlElement[]>[0]);
            }
            finally
            {
                // Only serialized results leave the temporary domain, so it is unloaded once the
                // plugins are loaded or the load fails.
                DomainManager.domainMgr.Unload(tempDomain);
            }
        }

        internal void doCleanupTask()
        {
            // The cleanup goes through a task queue that holds only this task. The queue is shut
            // down right after Start and is not kept for later calls.
            IQueuedTasks tasks = QueuedTasks.queue(1, true);
            FSharpFunc<Unit, Unit> cleanup = FSharpFunc<Unit, Unit>.FromConverter(_ =>
            {
                _logMgr.Value.cleanupErrorLogs("Remove Expired Error Logs");
                return null;
            });
            tasks.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(cleanup));

            tasks.Start();
            tasks.Shutdown(false);
        }
    }
}
