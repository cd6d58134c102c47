/*
 * Starts the admin service over WCF named pipes and lets code call it. startAdminSvcAllHost pings
 * the admin endpoint through client. Only if that ping fails does it open a ServiceHost for
 * HostAdminSvcAll, with the admin contract and a metadata exchange endpoint. Client calls go
 * through AdminClient, which turns each contract method into a small serializable call object that
 * holds the arguments. It hands that object, with a new ChannelFactory, to WCFUtils.execProxy,
 * which runs it against the stored address. tryGetSvcDetails adds a retry loop around GetDetails
 * for callers waiting for a service to answer.
 */
namespace BraviNo.FS.CyvaTor.DynamicHosting {
  using System;
  using System.IO;
  using System.Threading;
  using System.ServiceModel;
  using System.ServiceModel.Description;
  using Microsoft.FSharp.Core;
  using BraviNo.FS.CyvaTor.Entities;
  using BraviNo.FS.CyvaTor.DataAccess;
  using BraviNo.FS.CyvaTor.Interfaces;
  using BraviNo.FS.CyvaTor.Common;
  using BraviNo.FS.CyvaTor.WCFCustomizations;
  using Bootstrap;
  
  
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class HostAdminSvcAllOps {
    
    /// <summary>
    /// Base address of the admin host, read from HostAdminHelpers on every access.
    /// startAdminSvcAllHost uses it as the ServiceHost base address and for the metadata behavior.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static string baseUrl {
      get {
        return HostAdminHelpers.AdminPipeAddress;
      }
    }
    
    /// <summary>
    /// Address of the admin endpoint itself: the one clients dial and the one startAdminSvcAllHost
    /// binds the contract endpoint to.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    public static string url {
      get {
        return HostAdminHelpers.HostAdminUrl;
      }
    }
    
    /// <summary>
    /// Builds an AdminClient for adminUrl without opening anything; each contract call on the
    /// result creates its own ChannelFactory.
    /// </summary>
    public static IHostAdminAll client(string adminUrl) {
      return new AdminClient(adminUrl);
    }
    
    /// <summary>
    /// The service counts as running exactly when a Ping through a fresh client to url returns
    /// without throwing. The Ping result value is ignored, and any exception, whatever its type, is
    /// logged as a warning and becomes false.
    /// </summary>
    public static bool isAdminSvcAllRunning() {
      try {
        IHostAdminAll proxy = client(HostAdminSvcAllOps.url);
        proxy.Ping();
        return true;
      } catch(Exception exn) {
        Logger.logWarn(string.Format("AdminHostSvcAll is not running. {0}", exn.ToString()));
        return false;
      }
    }
    
    /// <summary>
    /// Asks proxy for the details of uri and retries until one call succeeds. found starts as None,
    /// which F# represents as null, so each null check below means nothing has been received yet.
    /// </summary>
    public static ServiceDetails[] tryGetSvcDetails(IHostAdminAll proxy, Uri uri) {
      FSharpRef<FSharpOption<ServiceDetails[]>> found = new FSharpRef<FSharpOption<ServiceDetails[]>>(null);
      // Allows up to 60 attempts. After a success the remaining iterations do nothing, because
      // found is no longer null. Each failed attempt is logged and followed by a 2 second pause,
      // the last one included.
      for (int i = 1; i < 61; i++) {
        if (found.contents == null) {
          try {
            // If GetDetails returns a null array, it is still wrapped in Some, so it counts as
            // success and is returned as null.
            found.contents = FSharpOption<ServiceDetails[]>.Some(proxy.GetDetails(uri));
          } catch(Exception exn) {
            found.contents = null;
            Logger.logWarn("tryGetDetailsFailed with " + exn.ToString());
            Thread.Sleep(2000);
          }
        }
      }
      // Reached only when all 60 attempts threw. The exceptions were logged above and none of them
      // is attached to this one.
      if (found.contents == null) {
        throw new Exception("The service did not start within 60 seconds");
      }
      return found.contents.Value;
    }
    
    /// <summary>
    /// Returns the admin url whether or not this call started the host. The caller therefore cannot
    /// tell whether it now owns a ServiceHost. Callers in one process run the check and the start
    /// one at a time, so a second caller sees the service the first one opened.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static Uri startAdminSvcAllHost() {
      // The same Uri is both the return value and the absolute address of the contract endpoint,
      // so callers dial exactly the address that gets bound.
      Uri uri = new Uri(HostAdminSvcAllOps.url);
      // A successful ping means some host already answers at url, possibly in another process, and
      // nothing is opened here.
      if (HostAdminSvcAllOps.isAdminSvcAllRunning() == false) {
        // The base address is what the relative mex address below is resolved against.
        ServiceHost host = new ServiceHost(typeof(HostAdminSvcAll), new Uri[] { new Uri(HostAdminSvcAllOps.baseUrl) });
        host.Description.Behaviors.Add(WCFUtils.metadataBehavior(HostAdminSvcAllOps.baseUrl));
        // Puts exception details into the faults sent back to clients, so remote callers see the
        // server-side error text.
        host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
        host.AddServiceEndpoint(typeof(IHostAdminAll), WCFUtils.netnamedPipeBinding, uri);
        // WCF resolves the relative address "mex" against the base address whose scheme matches
        // the named-pipe mex binding, so baseUrl has to be a named-pipe address for this endpoint
        // to get one.
        host.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexNamedPipeBinding(), "mex");
        // openServiceHost reports failure through the tuple rather than by throwing: Item1 is the
        // success flag and Item3 holds the exception when opening failed.
        Tuple<bool, ServiceHost, FSharpOption<Exception>> result = BraviNoServiceHostOps.openServiceHost(host);
        if (result.Item1 == false) {
          // On failure the exception is logged at error level and then thrown to the caller, so no
          // success message is logged and no Uri is returned.
          Logger.logError(result.Item3.Value.ToString());
          throw result.Item3.Value;
        }
        Logger.logInfo("HostAdminSvcAll started: " + HostAdminSvcAllOps.baseUrl);
        return uri;
      }
      return uri;
    }
    
    /// <summary>
    /// Each call object from here on captures the arguments of one IHostAdminAll method as an F#
    /// function value, so WCFUtils.execProxy can apply it to the proxy it builds from the factory.
    /// Objects for void methods return null, which is how F# represents unit.
    /// </summary>
    [Serializable()]
    internal class CleanupCall : FSharpFunc<IHostAdminAll, Unit> {
      public Uri uri;
      
      internal CleanupCall(Uri uri) {
        this.uri = uri;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.Cleanup(uri);
        return null;
      }
    }
    
    /// <summary>
    /// Carries the three ChangeGroup arguments unchanged to the proxy.
    /// </summary>
    [Serializable()]
    internal class ChangeGroupCall : FSharpFunc<IHostAdminAll, Unit> {
      public Uri uri;
      public string svcAssmQualified;
      public string newGroupName;
      
      internal ChangeGroupCall(Uri uri, string svcAssmQualified, string newGroupName) {
        this.uri = uri;
        this.svcAssmQualified = svcAssmQualified;
        this.newGroupName = newGroupName;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.ChangeGroup(uri, svcAssmQualified, newGroupName);
        return null;
      }
    }
    
    /// <summary>
    /// Holds the provider name and connection string for Setup; both reach the remote call as
    /// given.
    /// </summary>
    [Serializable()]
    internal class SetupCall : FSharpFunc<IHostAdminAll, Unit> {
      public string provName;
      public string tsqlConString;
      
      internal SetupCall(string provName, string tsqlConString) {
        this.provName = provName;
        this.tsqlConString = tsqlConString;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.Setup(provName, tsqlConString);
        return null;
      }
    }
    
    /// <summary>
    /// Captures all six SetupService arguments in the contract's order. svcAdminUrl is an argument
    /// of the remote call, not the address of the channel.
    /// </summary>
    [Serializable()]
    internal class SetupServiceCall : FSharpFunc<IHostAdminAll, Unit> {
      public string groupName;
      public string svcAdminUrl;
      public string[] svcAssemblyQualifiedNames;
      public string path;
      public string provName;
      public string tsqlConString;
      
      internal SetupServiceCall(string groupName, string svcAdminUrl, string[] svcAssemblyQualifiedNames, string path, string provName, string tsqlConString) {
        this.groupName = groupName;
        this.svcAdminUrl = svcAdminUrl;
        this.svcAssemblyQualifiedNames = svcAssemblyQualifiedNames;
        this.path = path;
        this.provName = provName;
        this.tsqlConString = tsqlConString;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.SetupService(groupName, svcAdminUrl, svcAssemblyQualifiedNames, path, provName, tsqlConString);
        return null;
      }
    }
    
    /// <summary>
    /// Returns the remote plugin list straight through to the AdminClient caller.
    /// </summary>
    [Serializable()]
    internal class GetPluginsOfServiceCall : FSharpFunc<IHostAdminAll, PluginXmlData[]> {
      public Uri uri;
      public string svcName;
      
      internal GetPluginsOfServiceCall(Uri uri, string svcName) {
        this.uri = uri;
        this.svcName = svcName;
      }
      
      public override PluginXmlData[] Invoke(IHostAdminAll p) {
        return p.GetPluginsOfService(uri, svcName);
      }
    }
    
    /// <summary>
    /// Holds no state because GetAdminEnvironment takes no arguments, yet AdminClient still makes a
    /// new instance for every call.
    /// </summary>
    [Serializable()]
    internal class GetAdminEnvironmentCall : FSharpFunc<IHostAdminAll, ProcessEnvironment> {
      internal GetAdminEnvironmentCall() {
      }
      
      public override ProcessEnvironment Invoke(IHostAdminAll p) {
        return p.GetAdminEnvironment();
      }
    }
    
    /// <summary>
    /// Makes a single GetDetails attempt. The retrying form is tryGetSvcDetails, which calls
    /// GetDetails directly on whatever proxy it is given.
    /// </summary>
    [Serializable()]
    internal class GetDetailsCall : FSharpFunc<IHostAdminAll, ServiceDetails[]> {
      public Uri uri;
      
      internal GetDetailsCall(Uri uri) {
        this.uri = uri;
      }
      
      public override ServiceDetails[] Invoke(IHostAdminAll p) {
        return p.GetDetails(uri);
      }
    }
    
    /// <summary>
    /// Stop and Start below share one shape: a target uri plus a service name, with nothing
    /// returned.
    /// </summary>
    [Serializable()]
    internal class StopCall : FSharpFunc<IHostAdminAll, Unit> {
      public Uri uri;
      public string svcName;
      
      internal StopCall(Uri uri, string svcName) {
        this.uri = uri;
        this.svcName = svcName;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.Stop(uri, svcName);
        return null;
      }
    }
    
    [Serializable()]
    internal class StartCall : FSharpFunc<IHostAdminAll, Unit> {
      public Uri uri;
      public string svcName;
      
      internal StartCall(Uri uri, string svcName) {
        this.uri = uri;
        this.svcName = svcName;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.Start(uri, svcName);
        return null;
      }
    }
    
    /// <summary>
    /// Returns the PluginStatus array from the remote LoadPlugins unchanged.
    /// </summary>
    [Serializable()]
    internal class LoadPluginsCall : FSharpFunc<IHostAdminAll, PluginStatus[]> {
      public Uri uri;
      public string svcName;
      
      internal LoadPluginsCall(Uri uri, string svcName) {
        this.uri = uri;
        this.svcName = svcName;
      }
      
      public override PluginStatus[] Invoke(IHostAdminAll p) {
        return p.LoadPlugins(uri, svcName);
      }
    }
    
    /// <summary>
    /// Kill targets a service by uri only, while KillByPidCall below targets processes by id.
    /// </summary>
    [Serializable()]
    internal class KillCall : FSharpFunc<IHostAdminAll, Unit> {
      public Uri uri;
      
      internal KillCall(Uri uri) {
        this.uri = uri;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.Kill(uri);
        return null;
      }
    }
    
    /// <summary>
    /// Sends the whole id array to KillByPID in one call rather than one call per id.
    /// </summary>
    [Serializable()]
    internal class KillByPidCall : FSharpFunc<IHostAdminAll, Unit> {
      public int[] pids;
      
      internal KillByPidCall(int[] pids) {
        this.pids = pids;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.KillByPID(pids);
        return null;
      }
    }
    
    /// <summary>
    /// adminUrl here is an argument of the remote AddService call, not the channel address that
    /// AdminClient connects to.
    /// </summary>
    [Serializable()]
    internal class AddServiceCall : FSharpFunc<IHostAdminAll, Unit> {
      public string adminUrl;
      public string svcType;
      public string path;
      
      internal AddServiceCall(string adminUrl, string svcType, string path) {
        this.adminUrl = adminUrl;
        this.svcType = svcType;
        this.path = path;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.AddService(adminUrl, svcType, path);
        return null;
      }
    }
    
    /// <summary>
    /// Ping's int result is passed back to the caller, but isAdminSvcAllRunning only checks whether
    /// the call throws.
    /// </summary>
    [Serializable()]
    internal class PingCall : FSharpFunc<IHostAdminAll, int> {
      internal PingCall() {
      }
      
      public override int Invoke(IHostAdminAll p) {
        return p.Ping();
      }
    }
    
    /// <summary>
    /// Names a config file alongside the group and path, while LoadDirCall below takes a
    /// SearchOption instead; both return the remote LoadResult.
    /// </summary>
    [Serializable()]
    internal class LoadDirWithConfigCall : FSharpFunc<IHostAdminAll, LoadResult> {
      public string groupName;
      public string path;
      public string cfgfileName;
      
      internal LoadDirWithConfigCall(string groupName, string path, string cfgfileName) {
        this.groupName = groupName;
        this.path = path;
        this.cfgfileName = cfgfileName;
      }
      
      public override LoadResult Invoke(IHostAdminAll p) {
        return p.LoadDirWithConfig(groupName, path, cfgfileName);
      }
    }
    
    [Serializable()]
    internal class LoadDirCall : FSharpFunc<IHostAdminAll, LoadResult> {
      public string groupName;
      public string path;
      public SearchOption searchOption;
      
      internal LoadDirCall(string groupName, string path, SearchOption searchOption) {
        this.groupName = groupName;
        this.path = path;
        this.searchOption = searchOption;
      }
      
      public override LoadResult Invoke(IHostAdminAll p) {
        return p.LoadDir(groupName, path, searchOption);
      }
    }
    
    [Serializable()]
    internal class GetAllHostedServicesCall : FSharpFunc<IHostAdminAll, HostedServiceDetails[]> {
      internal GetAllHostedServicesCall() {
      }
      
      public override HostedServiceDetails[] Invoke(IHostAdminAll p) {
        return p.GetAllHostedServices();
      }
    }
    
    /// <summary>
    /// Returns the Uri produced by the remote HostService unchanged.
    /// </summary>
    [Serializable()]
    internal class HostServiceCall : FSharpFunc<IHostAdminAll, Uri> {
      public string domainName;
      public string path;
      public HostArtifact[] artifact;
      
      internal HostServiceCall(string domainName, string path, HostArtifact[] artifact) {
        this.domainName = domainName;
        this.path = path;
        this.artifact = artifact;
      }
      
      public override Uri Invoke(IHostAdminAll p) {
        return p.HostService(domainName, path, artifact);
      }
    }
    
    /// <summary>
    /// Returns the remote int result for uri as is.
    /// </summary>
    [Serializable()]
    internal class GetProcessIdCall : FSharpFunc<IHostAdminAll, int> {
      public Uri uri;
      
      internal GetProcessIdCall(Uri uri) {
        this.uri = uri;
      }
      
      public override int Invoke(IHostAdminAll p) {
        return p.GetProcessID(uri);
      }
    }
    
    /// <summary>
    /// Forwards only the uri to the remote DeleteAll and returns nothing.
    /// </summary>
    [Serializable()]
    internal class DeleteAllCall : FSharpFunc<IHostAdminAll, Unit> {
      public Uri uri;
      
      internal DeleteAllCall(Uri uri) {
        this.uri = uri;
      }
      
      public override Unit Invoke(IHostAdminAll p) {
        p.DeleteAll(uri);
        return null;
      }
    }
    
    /// <summary>
    /// The four log calls from here on differ only in method and key: a uri for GetAllLogs,
    /// GetErrors and GetWarnings, and a process id for GetAllLogsByProcessId.
    /// </summary>
    [Serializable()]
    internal class GetAllLogsCall : FSharpFunc<IHostAdminAll, LogEntry[]> {
      public Uri uri;
      
      internal GetAllLogsCall(Uri uri) {
        this.uri = uri;
      }
      
      public override LogEntry[] Invoke(IHostAdminAll p) {
        return p.GetAllLogs(uri);
      }
    }
    
    [Serializable()]
    internal class GetAllLogsByProcessIdCall : FSharpFunc<IHostAdminAll, LogEntry[]> {
      public int procID;
      
      internal GetAllLogsByProcessIdCall(int procID) {
        this.procID = procID;
      }
      
      public override LogEntry[] Invoke(IHostAdminAll p) {
        return p.GetAllLogsByProcessId(procID);
      }
    }
    
    [Serializable()]
    internal class GetErrorsCall : FSharpFunc<IHostAdminAll, LogEntry[]> {
      public Uri uri;
      
      internal GetErrorsCall(Uri uri) {
        this.uri = uri;
      }
      
      public override LogEntry[] Invoke(IHostAdminAll p) {
        return p.GetErrors(uri);
      }
    }
    
    [Serializable()]
    internal class GetWarningsCall : FSharpFunc<IHostAdminAll, LogEntry[]> {
      public Uri uri;
      
      internal GetWarningsCall(Uri uri) {
        this.uri = uri;
      }
      
      public override LogEntry[] Invoke(IHostAdminAll p) {
        return p.GetWarnings(uri);
      }
    }
    
    /// <summary>
    /// Implements the admin contract by forwarding each method over a named-pipe channel to
    /// adminUrl. It holds no connection state between calls. Each method builds a new
    /// ChannelFactory, which execProxy releases after the call.
    /// </summary>
    [Serializable()]
    internal sealed class AdminClient : IHostAdminAll {
      /// <summary>
      /// Channel address used by every method; set once by the constructor.
      /// </summary>
      public string adminUrl;
      
      public AdminClient(string adminUrl) {
        this.adminUrl = adminUrl;
      }
      
      public void Cleanup(Uri uri) {
        // Every method repeats this pattern: a ChannelFactory for the named-pipe binding and
        // adminUrl, plus the matching call object, handed to execProxy. Whatever execProxy returns
        // becomes the method's result.
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new CleanupCall(uri), factory);
      }
      
      public void ChangeGroup(Uri uri, string svcAssmQualified, string newGroupName) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new ChangeGroupCall(uri, svcAssmQualified, newGroupName), factory);
      }
      
      public void Setup(string provName, string tsqlConString) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new SetupCall(provName, tsqlConString), factory);
      }
      
      /// <summary>
      /// The adminUrl parameter hides the field of the same name. The factory uses this.adminUrl,
      /// the client's own address, and the parameter is forwarded unchanged inside the call object.
      /// </summary>
      public void SetupService(string groupName, string adminUrl, string[] svcAssemblyQualifiedNames, string path, string provName, string tsqlConString) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new SetupServiceCall(groupName, adminUrl, svcAssemblyQualifiedNames, path, provName, tsqlConString), factory);
      }
      
      public PluginXmlData[] GetPluginsOfService(Uri uri, string svcName) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, PluginXmlData[]>(new GetPluginsOfServiceCall(uri, svcName), factory);
      }
      
      public ProcessEnvironment GetAdminEnvironment() {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, ProcessEnvironment>(new GetAdminEnvironmentCall(), factory);
      }
      
      public ServiceDetails[] GetDetails(Uri uri) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, ServiceDetails[]>(new GetDetailsCall(uri), factory);
      }
      
      public void Stop(Uri uri, string svcName) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new StopCall(uri, svcName), factory);
      }
      
      public void Start(Uri uri, string svcName) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new StartCall(uri, svcName), factory);
      }
      
      public PluginStatus[] LoadPlugins(Uri uri, string svcName) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, PluginStatus[]>(new LoadPluginsCall(uri, svcName), factory);
      }
      
      public void Kill(Uri uri) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new KillCall(uri), factory);
      }
      
      public void KillByPID(int[] pids) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new KillByPidCall(pids), factory);
      }
      
      /// <summary>
      /// As in SetupService, the adminUrl parameter hides the field: the channel goes to
      /// this.adminUrl and the parameter travels as a call argument.
      /// </summary>
      public void AddService(string adminUrl, string svcType, string path) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new AddServiceCall(adminUrl, svcType, path), factory);
      }
      
      /// <summary>
      /// isAdminSvcAllRunning treats any exception from this call as the service not running.
      /// </summary>
      public int Ping() {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, int>(new PingCall(), factory);
      }
      
      public LoadResult LoadDirWithConfig(string groupName, string path, string cfgFileName) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, LoadResult>(new LoadDirWithConfigCall(groupName, path, cfgFileName), factory);
      }
      
      public LoadResult LoadDir(string groupName, string path, SearchOption searchOption) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, LoadResult>(new LoadDirCall(groupName, path, searchOption), factory);
      }
      
      public HostedServiceDetails[] GetAllHostedServices() {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, HostedServiceDetails[]>(new GetAllHostedServicesCall(), factory);
      }
      
      public Uri HostService(string domainName, string path, HostArtifact[] artifact) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, Uri>(new HostServiceCall(domainName, path, artifact), factory);
      }
      
      public int GetProcessID(Uri uri) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, int>(new GetProcessIdCall(uri), factory);
      }
      
      public void DeleteAll(Uri uri) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        WCFUtils.execProxy<IHostAdminAll, Unit>(new DeleteAllCall(uri), factory);
      }
      
      public LogEntry[] GetAllLogs(Uri uri) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, LogEntry[]>(new GetAllLogsCall(uri), factory);
      }
      
      /// <summary>
      /// procId is copied into the call object's procID field and sent as is.
      /// </summary>
      public LogEntry[] GetAllLogsByProcessId(int procId) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, LogEntry[]>(new GetAllLogsByProcessIdCall(procId), factory);
      }
      
      public LogEntry[] GetErrors(Uri uri) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, LogEntry[]>(new GetErrorsCall(uri), factory);
      }
      
      /// <summary>
      /// Like every other method, this creates its own ChannelFactory, so a run of log queries
      /// creates one factory per call.
      /// </summary>
      public LogEntry[] GetWarnings(Uri uri) {
        ChannelFactory<IHostAdminAll> factory = new ChannelFactory<IHostAdminAll>(WCFUtils.netnamedPipeBinding, this.adminUrl);
        return WCFUtils.execProxy<IHostAdminAll, LogEntry[]>(new GetWarningsCall(uri), factory);
      }
    }
  }
}
