/*
 * Keeps a cache of hosted services as (admin Uri, service name, path) entries and forwards admin,
 * plugin and log requests to the host process behind each entry's admin URL. Most operations first
 * look up the cache by URI, name or path; when nothing matches they return early, return an empty
 * result or throw, without making any remote call. The cache is filled by HostService, AddService
 * and synchWithDb, which reads live hosts from the current-services table. Entries are removed by
 * getallHostedServices and KillByPID. Setup must run before any member that reads logMgr.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Bootstrap;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Config;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;
using static Microsoft.FSharp.Collections.SeqModule;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{    
    /// <summary>
    /// Single instance mode makes one object serve every call, so _hostedServices and logMgr
    /// persist across and are shared by all client requests.
    /// </summary>
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single)]
    public class HostAdminSvcAll : IHostAdminAll
    {        
        /// <summary>
        /// Built in Setup from the provider and connection string; Cleanup and
        /// GetAllLogsByProcessId read its Value, so they depend on Setup having run first.
        /// </summary>
        internal readonly Readonly<LogManager> logMgr = new Readonly<LogManager>();

        /// <summary>
        /// Each entry holds the admin Uri of the host process, the service name and the service
        /// path. Several entries can share one admin Uri when a host serves more than one artifact.
        /// </summary>
        internal System.Collections.Generic.List<Tuple<Uri, string, string>> _hostedServices =
            new System.Collections.Generic.List<Tuple<Uri, string, string>>();

        /// <summary>
        /// Builds the table accessor from the provider and connection string held in
        /// ServiceHostingContext on each call, so it reflects whatever Setup stored there.
        /// </summary>
        internal DataAccess.CurrentServicesTable.Table getCurSvcTable() => 
            DataAccess.CurrentServicesTable.CurrentServiceTableOps.getInstance.Invoke(
                new Tuple<string, string>(
                    ServiceHostingContext.Instance.DbProvider.Value,
                    ServiceHostingContext.Instance.TSqlConstring.Value));
        
        /// <summary>
        /// A missing F# option is null in C#, which is how every caller tests for "not found". The
        /// first entry with an equal Uri whose name passes svcfilter wins; a null filter matches
        /// nothing.
        /// </summary>
        internal FSharpOption<Tuple<Uri, string, string>> tryGetSvcGeneric(Uri uri, FSharpFunc<string, bool> svcfilter) => 
            TryFind(
                FSharpFunc<Tuple<Uri, string, string>, bool>.FromConverter(
                    u => Equals(uri, u.Item1) && (svcfilter != null && svcfilter.Invoke(u.Item2))),
                _hostedServices);        

        /// <summary>
        /// The name must match exactly, using ordinal and case-sensitive comparison.
        /// </summary>
        internal FSharpOption<Tuple<Uri, string, string>> tryGetSvc(
            Uri uri,
            string svcName) =>
            tryGetSvcGeneric(uri, FSharpFunc<string, bool>.FromConverter(s => string.Equals(s, svcName)));
        
        /// <summary>
        /// Passes a filter that accepts every name, so the result is the first entry for that Uri
        /// whatever service it holds.
        /// </summary>
        internal FSharpOption<Tuple<Uri, string, string>> tryGetSvcByUri(
            Uri uri) => 
            tryGetSvcGeneric(uri, FSharpFunc<string, bool>.FromConverter(_ => true));
        
        /// <summary>
        /// Ignores the Uri and matches name and path with case-sensitive equality; synchWithDb uses
        /// it to avoid adding a second entry for the same service and path.
        /// </summary>
        internal FSharpOption<Tuple<Uri, string, string>> tryGetSvcByPath(
            string svcType, 
            string path) =>
            TryFind(
                FSharpFunc<Tuple<Uri, string, string>, bool>.FromConverter(
                    s => string.Equals(s.Item2, svcType) && string.Equals(s.Item3, path)),
                _hostedServices);
        
        internal CurrentServiceDTO[] getLiveHosts() => 
            getCurSvcTable().GetDistinctHosts().ToArray();
        
        /// <summary>
        /// Adds a cache entry only for rows whose host process still exists and whose (name, path)
        /// pair is not cached yet. Rows for dead processes and rows already cached are skipped, and
        /// no entry is ever removed here.
        /// </summary>
        internal void synchWithDb(CurrentServiceDTO[] svcDTOs)
        {
            for (int i = 0; i < svcDTOs.Length; i++)
            {
                CurrentServiceDTO c = svcDTOs[i];
                if (HostAdminHelpers.ProcessExists(c.HostProcessID))
                {                    
                    string svcName = c.ServiceName,
                        path = c.Path;
                    if (tryGetSvcByPath(svcName, path) == null)
                        _hostedServices.Add(
                            new Tuple<Uri, string, string>(
                                new Uri(c.AdminUrl), 
                                svcName, 
                                path));
                    else
                    {
                        //already hosting this
                    }
                }
                else
                {
                    //host does not exist anymore
                }
            }
        }

        internal FSharpList<CurrentServiceDTO> getNotOpenServices() => 
            getCurSvcTable().GetNotOpenServices();
        
        /// <summary>
        /// Syncs the cache with the database, then lets the helper fill pids while it collects
        /// details.
        /// </summary>
        internal HostedServiceDetails[] getallHostedServices()
        {
            synchWithDb(getLiveHosts());
            var pids = new System.Collections.Generic.List<int>();
            HostedServiceDetails[] res = HostAdminHelpers.GetHostedServiceDetails(this, pids);
                    
            // Each distinct collected value is used as a list index. Removal runs highest first,
            // so earlier removals do not shift the ones still pending: for values {1, 3}, index 3
            // is removed, then index 1. Values past the end of the list are skipped.
            foreach (int i in pids.Distinct().OrderByDescending(x => x))
                if (_hostedServices.Count > 0 && _hostedServices.Count - 1 >= i)
                    _hostedServices.RemoveAt(i);
            return res;
        }

        /// <summary>
        /// Returns an empty array when the service is not cached. Otherwise each (name, plugin)
        /// pair becomes (plugin, name, cached service name); for example ("P1", cfg) for service S
        /// gives (cfg, "P1", S).
        /// </summary>
        internal Tuple<Config.Plugins, string, string>[]
            getPluginsForSvc(
                Uri uriOfSvc,
                string svcName,
                Tuple<string, Config.Plugins>[] validplugins)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvc(uriOfSvc, svcName);
            return foundSvc == null
                ? new Tuple<Config.Plugins, string, string>[] { }
                : validplugins.Select(
                    plugin => new Tuple<Config.Plugins, string, string>(
                        plugin.Item2,
                        plugin.Item1,
                        foundSvc.Value.Item2)).ToArray();
        }

        public HostAdminSvcAll()
        {
        }
        
        /// <summary>
        /// With no cached host for the Uri, only the local log manager is cleaned. Otherwise the
        /// remote host cleans up first, then the logs of every process id in the local log table
        /// are deleted, and the local cleanup runs last.
        /// </summary>
        void IHostAdminAllOperations.Cleanup(Uri uri)
        {            
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvcByUri(uri);
            if (null == foundSvc)
            {
                logMgr.Value.Cleanup();
            }
            else
            {
                IHostAdmin client = HostAdminSvcOps.client(foundSvc.Value.Item1.ToString());
                client.Cleanup();

                int[] s = logMgr.Value.logTable.GetAllProcessIds();
                for (int j = 0; j < s.Length; j++)                
                    HostAdminHelpers.DeleteProcessLogs(this, s[j]);                

                logMgr.Value.Cleanup();
            }
        }

        void IHostAdminAllOperations.ChangeGroup(Uri uri, string svcAssmQualified, string newGroupName)
        {
            // The cache is searched by the "Type" part parsed out of the assembly-qualified name,
            // because cache entries store that form rather than the full qualified name.
            FSharpOption<Tuple<Uri, string, string>> res = tryGetSvc(uri, Utils.parseAssemblyQualifiedName(svcAssmQualified)["Type"]);
            if (null == res)
                return;
            IHostAdmin client = HostAdminSvcOps.client(res.Value.Item1.ToString());
            client.ChangeGroup(newGroupName, res.Value.Item2);
        }

        ProcessEnvironment
            IHostAdminAllOperations.GetAdminEnvironment() =>
            new ProcessEnvironment();

        PluginXmlData[] IHostAdminAllOperations.GetPluginsOfService(Uri uri, string svcName)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvc(uri, svcName);
            return null == foundSvc 
                ? new PluginXmlData[]{} 
                : PluginXmlDataOps.createFrom(
                    getPluginsForSvc(
                        uri, svcName, 
                        PluginManifestOps.getValidPlugins(
                            FSharpFunc<Config.Plugins, bool>.FromConverter(
                                ext => PluginManifestOps.serviceMatchedFilter(foundSvc.Value.Item2, ext)))));
        }

        /// <summary>
        /// Registers this type's assembly-qualified name and the executable path with the shared
        /// hosting context. It then creates the log manager from the same provider and connection
        /// string.
        /// </summary>
        void IHostAdminAllOperations.Setup(string dbProvider, string tsqlConString)
        {
            var currentType = typeof(HostAdminSvcAll);
            ServiceHostingContext.Instance.Setup(
                "",
                Utils.exePath,
                new string[] { currentType.AssemblyQualifiedName },
                dbProvider,
                tsqlConString);
            logMgr.SetOnce(new LogManager(dbProvider, tsqlConString));
        }

        /// <summary>
        /// Touches neither the cache nor the local context and only forwards every argument to the
        /// host at adminUrl. The service shows up in the cache only after a later AddService or
        /// synchWithDb.
        /// </summary>
        void IHostAdminAllOperations.SetupService(
            string groupName,
            string adminUrl,
            string[] svcAssemblyQualifiedNames,
            string path,
            string provName,
            string tsqlConString)
        {
            IHostAdmin client = HostAdminSvcOps.client(adminUrl);
            client.Setup(
                groupName,
                adminUrl,
                svcAssemblyQualifiedNames,
                path,
                provName,
                tsqlConString);
        }

        /// <summary>
        /// The first cache entry for the Uri decides which host is asked. That host returns details
        /// for all of its services, not only the one cached.
        /// </summary>
        ServiceDetails[] IHostAdminAllOperations.GetDetails(Uri uri)
        {
            FSharpOption<Tuple<Uri, string, string>> res = tryGetSvcByUri(uri);
            return null == res
                ? new ServiceDetails[] { }
                : HostAdminSvcOps.client(res.Value.Item1.ToString()).GetDetails();
        }
        
        /// <summary>
        /// Polls the host up to 30 times. In each round, every detail named like the cached service
        /// that is Opened or Aborted triggers a Stop followed by a one-second pause. Rounds where
        /// nothing is in those states do not pause, so a service that stays open costs at most 30
        /// Stop calls and about 30 seconds.
        /// </summary>
        void IHostAdminAllOperations.Stop(Uri uri, string svcName)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvc(uri, svcName);
            if (null == foundSvc)
                return;
            Uri admin = foundSvc.Value.Item1;
            string svcFQName = foundSvc.Value.Item2;
            IHostAdmin client = HostAdminSvcOps.client(admin.ToString());

            for (int i = 1; i < 31; i++)
            {
                ServiceDetails[] details = ArrayModule.Filter(
                    FSharpFunc<ServiceDetails, bool>.FromConverter(
                        d => string.Equals(
                            d.ServiceName, 
                            svcFQName)),
                    client.GetDetails());
                for (int j = 0; j < details.Length; j++)
                {
                    ServiceDetails detail = details[j];
                    if (detail.HostState == HostState.Aborted
                        || detail.HostState == HostState.Opened)
                    {
                        client.Stop();
                        System.Threading.Thread.Sleep(1000);
                    }
                    else
                    {
                    }
                }
            }
        }

        void IHostAdminAllOperations.Start(Uri uri, string svcName)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvc(uri, svcName);
            if (null == foundSvc)
                return;
            Uri admin = foundSvc.Value.Item1;
            string svcFQName= foundSvc.Value.Item2;
            
            // Plugins are resolved before contacting the host, keeping only manifest plugins whose
            // filter matches the cached service name.
            PluginXmlData[] plugins = PluginXmlDataOps.createFrom(
                getPluginsForSvc(
                    uri, svcFQName,
                    PluginManifestOps.getValidPlugins(
                        FSharpFunc<Config.Plugins, bool>.FromConverter(
                            ext => PluginManifestOps.serviceMatchedFilter(svcFQName, ext)))));

            IHostAdmin client = HostAdminSvcOps.client(admin.ToString());
            ServiceDetails[] inspected = ArrayModule.Filter(
                FSharpFunc<ServiceDetails, bool>.FromConverter(
                    d => string.Equals(
                        d.ServiceName,
                        svcFQName)),
                client.GetDetails());
            // If any detail matching the service is Opened or Aborted, the method throws, even
            // when earlier details were already started in this loop. Every other detail triggers
            // one Start with plugin listings built from the distinct plugin names. When no detail
            // matches, nothing is started.
            for (int j = 0; j < inspected.Length; j++)
            {
                ServiceDetails detail = inspected[j];
                if (detail.HostState == HostState.Aborted
                    || detail.HostState == HostState.Opened)
                {
                    throw new Exception(
                        $"Unable to load plugins for {svcFQName}.  The service is already running. Please Close/Abort the service before loading the plugins");
                }

                System.Collections.Generic.IEnumerable<string> pluginnames =
                    DistinctBy(
                        FSharpFunc<PluginXmlData, string>.FromConverter(plugin => plugin.Name),
                        plugins).Select(plugin => plugin.Name);
                PluginListing[] pluginsToLoad =
                    pluginnames.Select(
                        plugin => new HostAdminHelpers.PluginListingBuilder(plugins).Invoke(plugin)).ToArray();
                client.Start(
                    new ProcessCredentials("u", "p", "d"), 
                    pluginsToLoad, 
                    DBHelper.dbProviderName, 
                    DBHelper.tsqlConString);                
            }
        }

        /// <summary>
        /// Looks up by Uri alone, so it stops the first service cached for that host. Any exception
        /// from the stop helper is swallowed, and the caller gets no sign of failure.
        /// </summary>
        void IHostAdminAllOperations.Kill(Uri uri)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvcByUri(uri);
            if (null == foundSvc)
                return;
            Uri admin = foundSvc.Value.Item1;
            string serviceQualifiedName = foundSvc.Value.Item2;
            string path = foundSvc.Value.Item3;
            try
            {
                HostAdminHelpers.StopHostedService(this, uri, admin, serviceQualifiedName, path, null);
            }
            catch (Exception)
            {
            }            
        }

        /// <summary>
        /// For each pid, the cache is searched for the first entry whose host reports that process
        /// id in its first detail; hosts that fail to answer count as no match. A matching process
        /// is killed if still running, kill errors are ignored, and only that one entry is removed,
        /// so other entries for the same host stay cached.
        /// </summary>
        void IHostAdminAllOperations.KillByPID(int[] pids)
        {            
            foreach (int pid in pids)
            {
                FSharpOption<int> hostFoundIdx = TryFindIndex(
                    FSharpFunc<Tuple<Uri, string, string>, bool>.FromConverter(
                        entry => { try { return HostAdminSvcOps.client(entry.Item1.ToString()).GetDetails().First().ProcessEnvironment.ProcessID == pid; } catch (Exception) { return false; } }), _hostedServices);
                if (null != hostFoundIdx)
                {
                    try
                    {
                        System.Diagnostics.Process p = 
                            System.Diagnostics.Process.GetProcessById(pid);
                        if (p.HasExited == false)
                            p.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (null != hostFoundIdx)                
                    _hostedServices.RemoveAt(hostFoundIdx.Value);                
            }
        }

        /// <summary>
        /// A new entry is added only when no exact (adminUrl, type, path) entry exists and the host
        /// reports a service with that name and a path equal ignoring case. Every failure,
        /// including a bad URL or a remote error, is rethrown with a "does not exist" message.
        /// </summary>
        void IHostAdminAllOperations.AddService(
            string adminUrl, 
            string svcType, 
            string path)
        {
            try
            {
                if (null == TryFind(FSharpFunc<Tuple<Uri, string, string>, bool>.FromConverter(
                    x => string.Equals(x.Item1.ToString(), adminUrl)
                && string.Equals(x.Item2, svcType)
                && string.Equals(x.Item3, path)), _hostedServices))
                {
                    IHostAdmin client = HostAdminSvcOps.client(adminUrl);

                    var services = client.GetDetails();
                    for (int i = 0; i < services.Length; i++)
                    {
                        ServiceDetails s = services[i];
                        if (string.Equals(s.ServiceName, svcType) 
                            && string.Equals(s.Path.ToLowerInvariant(), path.ToLowerInvariant()))
                        {
                            Uri uri = new Uri(adminUrl);
                            // The path argument is cached as given, not the host's spelling; a
                            // host reporting the same service twice adds two entries.
                            _hostedServices.Add(new Tuple<Uri, string, string>(uri, svcType, path));
                        }
                        else
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"The service {svcType} at url {adminUrl} does not exist", ex);                                
            }
        }

        /// <summary>
        /// Returns this admin process's own id, so a caller can check both that the service answers
        /// and which process it is.
        /// </summary>
        int IHostAdminAllOperations.Ping() => 
            System.Diagnostics.Process.GetCurrentProcess().Id;
        
        /// <summary>
        /// Loading is delegated to HostLoader.loader, and its ILoadResult is converted into the
        /// LoadResult data type this contract returns.
        /// </summary>
        LoadResult
            IHostAdminAllOperations.LoadDirWithConfig(
                string groupName,
                string path,
                string cfgFileNameOnly) => 
            LoadResultOps.createFromILoadResult(HostLoader.loader.LoadDirWithConfig(groupName, path, cfgFileNameOnly));

        LoadResult
            IHostAdminAllOperations.LoadDir(
                string groupName, 
                string path,
                System.IO.SearchOption searchOption) => 
            LoadResultOps.createFromILoadResult(HostLoader.loader.LoadDir(groupName, path, searchOption));

        HostedServiceDetails[] IHostAdminAllOperations.GetAllHostedServices() => 
            getallHostedServices();

        /// <summary>
        /// Returns an empty array when the service is not cached or no valid plugin matches it.
        /// </summary>
        PluginStatus[] IHostAdminAllOperations.LoadPlugins(Uri uri, string svcName)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvc(uri, svcName);
            if (null == foundSvc)
                return new PluginStatus[]{};
            PluginXmlData[] plugins = PluginXmlDataOps.createFrom(
                getPluginsForSvc(
                uri, svcName, 
                PluginManifestOps.getValidPlugins(
                    FSharpFunc<Config.Plugins, bool>.FromConverter(
                        ext => PluginManifestOps.serviceMatchedFilter(foundSvc.Value.Item2, ext)))));


            // Groups plugins by name while keeping first-seen order: plugins named A, A, B give
            // (A, [A, A]) then (B, [B]). The Where is deferred, so it runs when the loader
            // consumes each group.
            var pluginListings  =
                plugins.Select(plugin => plugin.Name).Distinct()
                .Select(
                    name => new Tuple<string, System.Collections.Generic.IEnumerable<PluginXmlData>>(
                        name, 
                        plugins.Where(
                            p => string.Equals(p.Name, name))));

            if (plugins.Length > 0)
            {
                // The client is built from the uri argument, not the cached admin Uri. The
                // statuses from every name group are flattened into a single array.
                var client = HostAdminSvcOps.client(uri.ToString());
                return pluginListings.Select(listing => new HostAdminHelpers.PluginLoader(client).Invoke(Tuple.Create(listing.Item1, listing.Item2))).SelectMany(statuses => statuses).ToArray();
            }
            else
            {
                return new PluginStatus[] { };
            }
        }

        Uri IHostAdminAllOperations.HostService(
                string domainName,
                string path,
                HostArtifact[] artifacts)
        {
            
                // Calling getallHostedServices also syncs the cache with the database and prunes
                // it first. A service counts as already hosted when any non-empty ServicePath
                // equals path ignoring case.
                FSharpOption<HostedServiceDetails> found =
                    ArrayModule.TryFind(
                        FSharpFunc<HostedServiceDetails, bool>.FromConverter(
                            h => string.Equals(h.ServicePath, path, StringComparison.OrdinalIgnoreCase)),
                        ArrayModule.Filter(
                            FSharpFunc<HostedServiceDetails, bool>.FromConverter(
                                h => !string.IsNullOrEmpty(h.ServicePath)),
                            getallHostedServices()));

                if (null == found)
                {
                    IEnumerable<IHostArtifact> hartifacts = artifacts.Select(r => new HostAdminHelpers.HostArtifactConverter().Invoke(r));
                    Uri uri = HostLoader.loader.HostService(
                            domainName,
                            path,
                        hartifacts);
                
                
                    // New entries are added only when the returned Uri is not cached yet: one
                    // entry per artifact, each with the artifact's service name and the shared
                    // path. Either way the new Uri is returned.
                    if (null == TryFind(FSharpFunc<Tuple<Uri, string, string>, bool>.FromConverter(x => Equals(x.Item1, uri)), _hostedServices))
                    {
                        for (int i = 0; i < artifacts.Length; i++)
                        {
                            HostArtifact artifact = artifacts[i];
                            Logger.logDebug(
                                $"Added {artifact.ServiceName}, {path} to cache");
                            string svcName = artifact.ServiceName;
                            _hostedServices.Add(
                                new Tuple<Uri, string, string>(
                                uri,
                                svcName,
                                path));
                        }
                        return uri;
                    }
                    else
                    {
                        return uri;
                    }
                }
                else
                {
                    Logger.logWarn("The service is already hosted.");
                    // No hosting takes place; the caller gets the admin URL of the host that
                    // already serves this path.
                    return new Uri(found.Value.HostAdminUrl);
                }                        
        }

        /// <summary>
        /// Returns -1 when the Uri is not cached. Otherwise it gives the process id from the host's
        /// first service detail, and First throws when the host reports none.
        /// </summary>
        int
            IHostAdminAllOperations.GetProcessID(Uri uri)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvcByUri(uri);
            if (null == foundSvc)
                return -1;

            IHostAdmin client = HostAdminSvcOps.client(foundSvc.Value.Item1.ToString());
            return client.GetDetails().First().ProcessEnvironment.ProcessID;
        }

        /// <summary>
        /// The host's process id comes from its first service detail and is passed back to the same
        /// host, which then deletes that process's logs.
        /// </summary>
        void IHostLogAll.DeleteAll(Uri uri)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvcByUri(uri);
            if (null == foundSvc)
                return;

            IHostAdmin client = HostAdminSvcOps.client(foundSvc.Value.Item1.ToString());
            var details = client.GetDetails();
            client.DeleteAll(details.First().ProcessEnvironment.ProcessID);
        }

        /// <summary>
        /// Returns an empty array for an unknown Uri, while GetErrors and GetWarnings throw in that
        /// case.
        /// </summary>
        LogEntry[] IHostLogAll.GetAllLogs(Uri uri)
        {

            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvcByUri(uri);
            if (null == foundSvc)
                return new LogEntry[]{};

            IHostAdmin client = HostAdminSvcOps.client(foundSvc.Value.Item1.ToString());
            var details = client.GetDetails();
            return client.GetAll(details.First().ProcessEnvironment.ProcessID);
        }

        /// <summary>
        /// Requests for this process's own id read the local log table directly. For other ids, the
        /// fetcher is tried on each cached entry and the first result it produces is returned. If
        /// no entry yields a result, the method falls back to the local log table.
        /// </summary>
        LogEntry[] IHostLogAll.GetAllLogsByProcessId(int procID)
        {
            var currentPID = System.Diagnostics.Process.GetCurrentProcess().Id;
            if (currentPID == procID)
            {
                var man = logMgr.Value;
                return man.dtoToLogEntry(man.logTable.GetLogsByHostProcessId(procID));
            }
            else
            {
                var detailsInCache = Choose(new HostAdminHelpers.ProcessLogFetcher(procID), _hostedServices);
                if (Length(detailsInCache) > 0)
                    return Head(detailsInCache);
                else
                {
                    var man = logMgr.Value;
                    return man.dtoToLogEntry(man.logTable.GetLogsByHostProcessId(procID));
                }
            }
        }
        
        /// <summary>
        /// Unlike GetAllLogs, an unknown Uri raises an exception here, naming the URL. The logs
        /// belong to the process of the host's first service detail.
        /// </summary>
        LogEntry[] IHostLogAll.GetErrors(Uri uri)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvcByUri(uri);
            if (null == foundSvc)
                throw new Exception("Unable to find URL " + uri.ToString());

            IHostAdmin client = HostAdminSvcOps.client(foundSvc.Value.Item1.ToString());
            var details = client.GetDetails();
            return client.GetErrors(details.First().ProcessEnvironment.ProcessID);
        }

        /// <summary>
        /// Works like GetErrors: it throws for an unknown Uri and otherwise asks the host for the
        /// warnings of its first reported process.
        /// </summary>
        LogEntry[] IHostLogAll.GetWarnings(Uri uri)
        {
            FSharpOption<Tuple<Uri, string, string>> foundSvc = tryGetSvcByUri(uri);
            if (null == foundSvc)
                throw new Exception("Unable to find URL " + uri.ToString());

            IHostAdmin client = HostAdminSvcOps.client(foundSvc.Value.Item1.ToString());
            var details = client.GetDetails();
            return client.GetWarnings(details.First().ProcessEnvironment.ProcessID);
        }        
    }
}
