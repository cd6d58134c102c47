/*
 * Declares the WCF service contracts for administering hosted services at two levels. A per-worker
 * admin service has its operations and its log queries joined into IHostAdmin. A central service
 * has its operations joined with log queries over all workers into IHostAdminAll. Most central
 * operations take a worker's Uri to pick the target. Per-worker log queries are keyed by process
 * id, and central ones by Uri except GetAllLogsByProcessId. Both Setup forms carry a database
 * provider name and a connection string.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Xml;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.Interfaces
{
    /// <summary>The admin service of one worker (DynamicHosting.HostAdminSvc).</summary>
    [ServiceContract]
    public interface IHostAdminOperations
    {
        /// <summary>
        /// Takes no argument, unlike the central Cleanup, which names the worker by Uri.
        /// </summary>
        [OperationContract] void Cleanup();
        [OperationContract] void ChangeGroup(string newGroupName, string svcName);
        /// <summary>
        /// Receives the group, the admin address, the services' assembly-qualified type names and a
        /// path, together with the same provider and connection string pair that Start receives.
        /// </summary>
        [OperationContract] void Setup(string groupName, string adminUrl, string[] svcAssemblyQualifiedNames, string path, string dbProvider, string tsqlConString);
        /// <summary>
        /// Receives a file path with its plugin elements as raw XML and returns an array of plugin
        /// statuses.
        /// </summary>
        [OperationContract] PluginStatus[] LoadPlugins(string file, XmlElement[] plugins);
        [OperationContract] ServiceDetails[] GetDetails();
        [OperationContract] bool Ping();
        [OperationContract] void Stop();
        /// <summary>
        /// Besides the database pair, Start receives the process credentials and the full plugin
        /// listing.
        /// </summary>
        [OperationContract] void Start(ProcessCredentials cred, PluginListing[] allPlugins, string dbProvider, string tsqlConString);
    }

    /// <summary>The log of one worker's processes.</summary>
    [ServiceContract]
    public interface IHostLog
    {
        /// <summary>
        /// Every log query on one worker is keyed by a process id.
        /// </summary>
        [OperationContract] void DeleteAll(int pid);
        [OperationContract] LogEntry[] GetAll(int pid);
        [OperationContract] LogEntry[] GetErrors(int pid);
        [OperationContract] LogEntry[] GetWarnings(int pid);
    }

    /// <summary>
    /// Joins the admin operations and the log queries into one contract and declares no operations
    /// of its own.
    /// </summary>
    [ServiceContract]
    public interface IHostAdmin : IHostAdminOperations, IHostLog
    {
    }

    /// <summary>The central admin service (DynamicHosting.HostAdminSvcAll), over all workers.</summary>
    [ServiceContract]
    public interface IHostAdminAllOperations
    {
        [OperationContract] void Cleanup(Uri uri);
        /// <summary>
        /// Argument order differs from the per-worker ChangeGroup: here the service's qualified
        /// name comes before the new group name.
        /// </summary>
        [OperationContract] void ChangeGroup(Uri uri, string svcAssmQualified, string newGroupName);
        [OperationContract] ProcessEnvironment GetAdminEnvironment();
        [OperationContract] PluginXmlData[] GetPluginsOfService(Uri uri, string svcName);
        [OperationContract] void Setup(string dbProvider, string tsqlConString);
        [OperationContract] void SetupService(string groupName, string adminUrl, string[] svcAssemblyQualifiedNames, string path, string provName, string tsqlConString);
        [OperationContract] ServiceDetails[] GetDetails(Uri uri);
        [OperationContract] void Stop(Uri uri, string svcName);
        [OperationContract] void Start(Uri uri, string svcName);
        [OperationContract] void Kill(Uri uri);
        /// <summary>
        /// Unlike Kill, which names one worker by Uri, this takes an array of process ids.
        /// </summary>
        [OperationContract] void KillByPID(int[] pids);
        [OperationContract] void AddService(string adminUrl, string svcType, string path);
        [OperationContract] int Ping();
        /// <summary>
        /// LoadDirWithConfig names a config file, while LoadDir takes a SearchOption that decides
        /// whether subfolders are searched too.
        /// </summary>
        [OperationContract] LoadResult LoadDirWithConfig(string groupName, string path, string cfgFileName);
        [OperationContract] LoadResult LoadDir(string groupName, string path, SearchOption searchOption);
        [OperationContract] HostedServiceDetails[] GetAllHostedServices();
        [OperationContract] PluginStatus[] LoadPlugins(Uri uri, string svcName);
        /// <summary>
        /// Returns a Uri, the same type the Uri-taking operations here accept.
        /// </summary>
        [OperationContract] Uri HostService(string domainName, string path, HostArtifact[] artifacts);
        [OperationContract] int GetProcessID(Uri uri);
    }

    /// <summary>The logs of all workers.</summary>
    [ServiceContract]
    public interface IHostLogAll
    {
        [OperationContract] void DeleteAll(Uri uri);
        [OperationContract] LogEntry[] GetAllLogs(Uri uri);
        /// <summary>
        /// The one log query here keyed by process id instead of Uri.
        /// </summary>
        [OperationContract] LogEntry[] GetAllLogsByProcessId(int procID);
        [OperationContract] LogEntry[] GetErrors(Uri uri);
        [OperationContract] LogEntry[] GetWarnings(Uri uri);
    }

    /// <summary>
    /// Joins the central operations and the log queries in the same way that IHostAdmin joins the
    /// per-worker ones.
    /// </summary>
    [ServiceContract]
    public interface IHostAdminAll : IHostAdminAllOperations, IHostLogAll
    {
    }
}
