/*
 * Finds WCF services in a directory and starts separate host processes for them. Directory loading
 * collects assemblies plus config and data files, then a temporary AppDomain inspects them for
 * service interfaces and the services that implement them. The results are wrapped as a load
 * result that turns each discovered tuple into a host artifact. HostLoaderService writes the
 * host's arguments to a file, starts the host executable that matches the runtime version, records
 * the process in a shared list, and polls the admin endpoint until it answers. The process list
 * and the loader live in a static registry that its static constructor fills once per AppDomain.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using BraviNo.FS.CyvaTor.Common;
using Microsoft.FSharp.Collections;
using System.IO;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;
using System.Configuration;
using System.Diagnostics;
using System.Security;
using System.ServiceModel;
using System.Threading;
using System.Xml;


namespace BraviNo.FS.CyvaTor.DynamicHosting {
  public static partial class HostLoader {
    /// <summary>An artifact of a discovered service: (name, assembly-qualified name, version, contract, config file, REST, runtime).</summary>
    internal static IHostArtifact createSvcType(string groupName, string path, string svcName, string svcAqn, string version, string contract, string configFile, bool isRest, string runtime) {
      // Discovery supplies the service fields, and the remaining arguments are fixed: a group id
      // of 0, the current local time, null and three empty strings.
      return HostArtifactOps.createWithHost(groupName, 0, svcName, svcAqn, version, contract, path, configFile, DateTime.Now, null, "", "", "", isRest, runtime);
    }

    /// <summary>
    /// Type inspection runs in a separate AppDomain, and the finally block unloads it whether
    /// discovery succeeds or throws. Each returned tuple describes one service in the order
    /// createSvcType takes its fields: name, assembly-qualified name, version, contract, config
    /// file, REST flag and runtime.
    /// </summary>
    public static Tuple<string, string, string, string, string, bool, string>[] loadTypesToTempDomain(string path, string domainCfgFile, string[] svcCfgFiles) {
      AppDomain appDomain = DomainManager.domainMgr.Create("TempDomain", Utils.exePath, domainCfgFile, "bin;extensions;plugins", DBHelper.dbProviderName, DBHelper.tsqlConString);
      Tuple<string, string, string, string, string, bool, string>[] result;
      try {
        RemoteTypeLoader rtl = DomainManager.domainMgr.CreateTypeInDomain<RemoteTypeLoader>(appDomain, "BraviNo.FS.CyvaTor.DynamicHosting.dll", "BraviNo.FS.CyvaTor.DynamicHosting.RemoteTypeLoader");
        // Only Item1 of each interface tuple, the interface name, is passed on to GetWcfServices.
        Tuple<string, string, string>[] interfaces = rtl.GetServiceInterfaces(DBHelper.dbProviderName, DBHelper.tsqlConString, path, svcCfgFiles);
        if (interfaces == null) {
          throw new ArgumentNullException("array");
        }
        int numInterfaces = interfaces.Length;
        var interfaceNames = new string[numInterfaces];
        for (int i = 0; i < numInterfaces; i++) {
          interfaceNames[i] = interfaces[i].Item1;
        }
        result = rtl.GetWcfServices(interfaceNames);
      } finally {
        DomainManager.domainMgr.Unload(appDomain);
      }
      return result;
    }

    /// <summary>
    /// Keeps files whose names end in ".config", matched case-sensitively, and then only those that
    /// parse as XML and contain a service element under system.serviceModel.
    /// </summary>
    public static string[] getWcfConfigs(string[] files) {
      return ArrayModule.Choose<string, string>(new ServiceConfigSelector(), ArrayModule.Filter<string>(new ConfigFileFilter(), files));
    }

    /// <summary>
    /// Only exceptions from Ping are caught and reported as false, so a host that is not listening
    /// yet reads as not running. A failure while creating the client still propagates.
    /// </summary>
    public static bool isAdminRunning(string url) {
      IHostAdmin client = HostAdminSvcOps.client(url);
      bool result;
      try {
        result = ((IHostAdminOperations)client).Ping();
      } catch (Exception) {
        result = false;
      }
      return result;
    }

    /// <summary>
    /// The artifacts are built here only for logging, and ServiceArtifacts builds a new array on
    /// every read.
    /// </summary>
    public static ILoadResult createLoadResult(string groupName, string path, Tuple<string, string, string, string, string, bool, string>[] svcTypes, string[] cfgFiles, string[] files) {
      ILoadResult result = new DiscoveredLoadResult(groupName, path, svcTypes, cfgFiles, files);
      foreach (IHostArtifact artifact in result.ServiceArtifacts) {
        Logger.logDebug(string.Format("found service{0}:{1}", artifact.Contract, artifact.ServiceAssemblyQualifiedName));
      }
      return result;
    }

    /// <summary>
    /// Reads the static registry, so every caller shares the same process list.
    /// </summary>
    public static List<Process> hostProcesses {
      get {
        return global::Bootstrap.HostRegistry.Processes;
      }
    }

    /// <summary>
    /// Returns the single HostLoaderService instance that the registry creates.
    /// </summary>
    public static IHostLoader loader {
      get {
        return global::Bootstrap.HostRegistry.Loader;
      }
    }

    /// <summary>
    /// Waits 5 s first, then pings up to 60 times at 1 s intervals. After a success the remaining
    /// iterations skip their body, so there is no further sleeping. For example, a ping that first
    /// answers on the third try returns true after about 8 s; 60 failed tries take at least 65 s.
    /// </summary>
    internal static bool WaitForAdminPing(string url) {
      Thread.Sleep(5000);
      bool result = false;
      for (int attempt = 1; attempt <= 60; attempt++) {
        if (!result) {
          Thread.Sleep(1000);
          if (HostLoader.isAdminRunning(url)) {
            result = true;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// The checks run in this order: the directory exists, the name is non-empty, and the file
    /// exists inside path. Each failure throws ArgumentException, with the offending value as the
    /// parameter name.
    /// </summary>
    internal static ILoadResult LoadFromConfig(string path, string groupName, string cfgFilename, Unit unitVar) {
      if (!(Directory.Exists(path))) {
        throw new ArgumentException("Path does not exist. " + path, path);
      }
      if (string.IsNullOrEmpty(cfgFilename)) {
        throw new ArgumentException("Config file name is invalid. " + cfgFilename, cfgFilename);
      }
      if (!(File.Exists(Path.Combine(path, cfgFilename)))) {
        throw new ArgumentException("Config file name does not exist. " + cfgFilename, cfgFilename);
      }
      // Scans only the top directory, whatever the caller wants.
      string[] files = ServiceDirectoryLoader.loadDir(path, SearchOption.TopDirectoryOnly);
      for (int i = 0; i < files.Length; i++) {
        string fo = files[i];
        Logger.logDebug("found file:" + fo);
      }
      // Only the named config file is searched for services, and it also serves as the temporary
      // domain's config.
      Tuple<string, string, string, string, string, bool, string>[] svcTypes = loadTypesToTempDomain(path, Path.Combine(path, cfgFilename), new string[1] { Path.Combine(path, cfgFilename) });
      // An empty discovery result is an error, not an empty load result.
      if (svcTypes.Length > 0) {
        return HostLoader.createLoadResult(groupName, path, svcTypes, new string[1] { Path.Combine(path, cfgFilename) }, files);
      }
      throw new ArgumentException("Unable to find wcf service assemblies in " + path, path);
    }

    /// <summary>
    /// Copies web.config from the parent directory into path. When path ends in "bin"
    /// (case-insensitive), an existing target is deleted and replaced. Otherwise an existing target
    /// is kept and a copy is made only when it is missing.
    /// </summary>
    internal static void SyncWebConfig(string path, DirectoryInfo parentDir, Unit unitVar0) {
      FileInfo[] webConfigInfos = parentDir.GetFiles("web.config");
      if (webConfigInfos == null) {
        throw new ArgumentNullException("array");
      }
      var webConfigs = new string[webConfigInfos.Length];
      for (int i = 0; i < webConfigInfos.Length; i++) {
        webConfigs[i] = webConfigInfos[i].FullName;
      }
      for (int i = 0; i < webConfigs.Length; i++) {
        string source = webConfigs[i];
        string target = Path.Combine(path, "web.config");
        bool replace;
        if (path.ToLowerInvariant().EndsWith("bin")) {
          replace = File.Exists(target);
        } else {
          replace = false;
        }
        if (replace) {
          File.Delete(target);
          File.Copy(source, target);
        }
        // After a replacement the target exists, so this copy runs only when no target existed
        // before.
        if (!File.Exists(target)) {
          File.Copy(source, target);
        }
      }
    }

    [Serializable]
    internal class ServiceConfigSelector : FSharpFunc<string, FSharpOption<string>> {
      public override FSharpOption<string> Invoke(string file) {
        FSharpOption<XmlDocument> xml = Utils.tryGetXml(new FileInfo(file));
        if (xml == null) {
          return null;
        }
        XmlDocument doc = xml.Value;
        if (Extensions.SelectNode(doc, "/configuration/system.serviceModel/services/service") == null) {
          return null;
        }
        return FSharpOption<string>.Some(file);
      }
    }

    [Serializable]
    internal class ConfigFileFilter : FSharpFunc<string, bool> {
      public override bool Invoke(string f) {
        return f.EndsWith(".config");
      }
    }

    [Serializable]
    internal class AssemblyFileFilter : FSharpFunc<string, bool> {
      public override bool Invoke(string f) {
        if (f.EndsWith(".dll")) {
          return true;
        }
        return f.EndsWith(".exe");
      }
    }

    /// <summary>
    /// Holds the raw discovery data. The getters derive artifacts and assemblies from it on each
    /// access.
    /// </summary>
    internal sealed class DiscoveredLoadResult : ILoadResult {
      public string groupName;
      public string path;
      public Tuple<string, string, string, string, string, bool, string>[] svcTypes;
      public string[] cfgFiles;
      public string[] files;
      public DiscoveredLoadResult(string groupName, string path, Tuple<string, string, string, string, string, bool, string>[] svcTypes, string[] cfgFiles, string[] files) {
        this.groupName = groupName;
        this.path = path;
        this.svcTypes = svcTypes;
        this.cfgFiles = cfgFiles;
        this.files = files;
      }

      public IHostArtifact[] ServiceArtifacts {
        get {
          if (svcTypes == null) {
            throw new ArgumentNullException("array");
          }
          int numSvcTypes = svcTypes.Length;
          var artifacts = new IHostArtifact[numSvcTypes];
          for (int i = 0; i < numSvcTypes; i++) {
            Tuple<string, string, string, string, string, bool, string> svcType = svcTypes[i];
            // The load result's group name and path apply to every artifact. Item1 to Item7 map to
            // name, assembly-qualified name, version, contract, config file, REST flag and
            // runtime.
            artifacts[i] = HostLoader.createSvcType(groupName, path, svcType.Item1, svcType.Item2, svcType.Item3, svcType.Item4, svcType.Item5, svcType.Item6, svcType.Item7);
          }
          return artifacts;
        }
      }

      public string Path {
        get {
          return path;
        }
      }

      public string[] ConfigFiles {
        get {
          return cfgFiles;
        }
      }

      public string[] Assemblies {
        get {
          // Files also holds config and data files, so only .dll and .exe names are returned here.
          return ArrayModule.Filter<string>(new AssemblyFileFilter(), files);
        }
      }
    }

    [Serializable]
    internal class ServiceNameSelector : FSharpFunc<IHostArtifact, string> {
      public override string Invoke(IHostArtifact h) {
        return h.ServiceAssemblyQualifiedName;
      }
    }

    [Serializable]
    internal sealed class HostLoaderService : IHostLoader {
      public HostLoaderService() { }
      public List<Process> HostProcesses {
        get {
          return HostLoader.hostProcesses;
        }
      }

      /// <summary>
      /// Only the first artifact supplies the config path, group, runtime and identity; the others
      /// contribute only their service names. An empty sequence makes Head throw.
      /// </summary>
      public Uri HostService(string domainName, string rootDir, IEnumerable<IHostArtifact> artifact) {
        IHostArtifact firstArtifact = SeqModule.Head<IHostArtifact>(artifact);
        string crc = Utils.computeCrc(firstArtifact.ConfigFullPath);
        var rnd = new Random();
        string url = string.Format("net.pipe://{0}/{1}/{2}", System.Environment.MachineName, crc, rnd.Next());
        // When the hostServiceTimeout setting is missing, Convert.ToInt32 of null yields 0.
        CmdArgs args = CmdArgsOps.instance(ArrayModule.OfSeq<string>(SeqModule.Map<IHostArtifact, string>(new ServiceNameSelector(), artifact)), rootDir, firstArtifact.ConfigFullPath, url, Convert.ToInt32(ConfigurationManager.AppSettings["hostServiceTimeout"]), firstArtifact.GroupName, firstArtifact.RuntimeVersion);
        string argsFile = CmdArgsOps.saveToFile(args);
        IHostArtifact firstArtifact1 = SeqModule.Head<IHostArtifact>(artifact);
        // A runtime string beginning with "v4.0" selects wcfhost4.exe; any other value selects
        // wcfhost.exe.
        string hostExe = firstArtifact1.RuntimeVersion.StartsWith("v4.0") ?
          Path.Combine(Utils.exePath, "wcfhost4.exe") :
          Path.Combine(Utils.exePath, "wcfhost.exe");
        string user = firstArtifact.HostProcessIdentity.Username;
        string plainPassword = firstArtifact.HostProcessIdentity.Password;
        string domain = firstArtifact.HostProcessIdentity.Domain;
        // Copies the password into a SecureString one character at a time. A null password throws
        // here, before any process starts.
        var password = new SecureString();
        char[] passwordChars = plainPassword.ToCharArray();
        if (passwordChars == null) {
          throw new ArgumentNullException("array");
        }
        for (int i = 0; i < passwordChars.Length; i++) {
          password.AppendChar(passwordChars[i]);
        }
        Logger.logInfo(String.Format("user:{0}, domain:{1}, pw:*******", user, domain));
        try {
          Logger.logInfo("Starting host: " + hostExe);
          // The args file path is quoted so that a path with spaces reaches the host as a single
          // argument.
          var ps = new ProcessStartInfo(hostExe, "\"" + argsFile + "\"");
          // UseShellExecute must be false for the UserName, Domain and Password credentials to be
          // used.
          ps.UseShellExecute = false;
          ps.CreateNoWindow = true;
          ps.ErrorDialog = false;
          ps.WindowStyle = ProcessWindowStyle.Hidden;
          // Credentials are applied only when both user name and password are non-empty. Otherwise
          // the host runs as the current user.
          if (!(string.IsNullOrEmpty(user)) && !(string.IsNullOrEmpty(plainPassword))) {
            Logger.logInfo("Starting process as : " + domain + "/" + user);
            ps.UserName = user;
            ps.Domain = domain;
            ps.Password = password;
          } else {
            Logger.logInfo("Starting process as CurrentUser");
          }
          Process proc = Process.Start(ps);
          // The process is recorded in the shared list as soon as it starts, before its admin
          // endpoint is known to answer.
          HostLoader.hostProcesses.Add(proc);
        } catch (System.Exception ex) {
          throw ex;
        }
        var serviceUri = new Uri(url + "/" + "HostAdmin");

        // The admin URI is returned only after a successful ping. Otherwise an exception names the
        // config file, and the started process stays in the list.
        if (HostLoader.WaitForAdminPing(serviceUri.ToString())) {
          return serviceUri;
        }
        throw new Exception("Failed to start services defined in " + firstArtifact.ConfigFullPath);
      }

      /// <summary>
      /// Only the empty-path check is done here; LoadFromConfig checks the directory, file name and
      /// file existence.
      /// </summary>
      public ILoadResult LoadDirWithConfig(string groupName, string path, string cfgFilename) {
        if (string.IsNullOrEmpty(path)) {
          throw new ArgumentException("Path is invalid. " + path, path);
        }
        return HostLoader.LoadFromConfig(path, groupName, cfgFilename, null);
      }

      /// <summary>
      /// Unlike LoadDirWithConfig, this method honours the caller's search option, picks WCF
      /// configs from all collected files and gives the temporary domain an empty config path.
      /// GetParent returns null for a root path.
      /// </summary>
      public ILoadResult LoadDir(string groupName, string path, SearchOption searchOption) {
        DirectoryInfo parentDir = Directory.GetParent(path);
        HostLoader.SyncWebConfig(path, parentDir, null);
        string[] files = ServiceDirectoryLoader.loadDir(path, searchOption);
        for (int i = 0; i < files.Length; i++) {
          string fo = files[i];
          Logger.logDebug("found file:" + fo);
        }
        string[] configFiles = HostLoader.getWcfConfigs(files);
        Tuple<string, string, string, string, string, bool, string>[] svcTypes = HostLoader.loadTypesToTempDomain(path, "", configFiles);
        if (svcTypes.Length > 0) {
          return HostLoader.createLoadResult(groupName, path, svcTypes, configFiles, files);
        }
        throw new ArgumentException("Unable to find wcf service assemblies in " + path, path);
      }
    }
  }
}

namespace Bootstrap {
  /// <summary>
  /// The static constructor runs once, before first use, so Processes and Loader are shared by all
  /// callers in the AppDomain.
  /// </summary>
  internal static class HostRegistry {
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly System.Collections.Generic.List<System.Diagnostics.Process> Processes;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly BraviNo.FS.CyvaTor.DynamicHosting.IHostLoader Loader;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int RestartCount;
    static HostRegistry() {
      Processes = new System.Collections.Generic.List<System.Diagnostics.Process>();
      Loader = new BraviNo.FS.CyvaTor.DynamicHosting.HostLoader.HostLoaderService();
    }
  }
}

namespace BraviNo.FS.CyvaTor.DynamicHosting {
  public static class ServiceDirectoryLoader {
    /// <summary>
    /// Requires an existing directory that holds at least one .dll or .exe. The result lists
    /// assemblies first, followed by config and data files. Those files match "*gen.config", the
    /// comma-separated configFilePattern setting (trimmed) and *.txt, *.xml and *.csv. Distinct
    /// applies only to that second part, so a file matched by both "*gen.config" and "*.config"
    /// appears once.
    /// </summary>
    public static string[] loadDir(string path, SearchOption searchOption) {
      if (!(Directory.Exists(path)))
      {
        throw new Exception(string.Format("{0} does not exist", path));
      }
      string[] binDlls = ArrayModule.Collect<string, string>(new PatternFileFinder(path, searchOption), new string[2] { "*.dll", "*.exe" });
      if (binDlls.Length == 0) {
        throw new Exception(string.Format("{0} does not contain any assemblies", path));
      }
      string[] cfgPatterns;
      {
        // A missing configFilePattern setting yields null, and Split then throws.
        var settingPatterns = ConfigurationManager.AppSettings["configFilePattern"].Split(",".ToCharArray());
        var allPatterns = ArrayModule.Append<string>(new string[1] { "*gen.config" }, settingPatterns);
        if (allPatterns == null) {
          throw new ArgumentNullException("array");
        }
        cfgPatterns = new string[allPatterns.Length];
        for (int i = 0; i < allPatterns.Length; i++) {
          cfgPatterns[i] = allPatterns[i].Trim();
        }
      }
      // Filtering is turned on only when the setting is exactly "true" after trimming and
      // lowercasing; a missing setting throws.
      bool ignoreVsHostConfig = string.Equals(ConfigurationManager.AppSettings["ignoreVsHostConfig"].Trim().ToLower(), "true");
      return ArrayModule.Append<string>(binDlls, SeqModule.ToArray<string>(SeqModule.Distinct<string>(SeqModule.OfArray<string>(ArrayModule.Filter<string>(new VsHostConfigFilter(ignoreVsHostConfig), ArrayModule.Collect<string, string>(new TrimmedPatternFileFinder(path, searchOption), ArrayModule.Append<string>(cfgPatterns, new string[3] { "*.txt", "*.xml", "*.csv" })))))));
    }

    [Serializable]
    internal class PatternFileFinder : FSharpFunc<string, string[]> {
      public string path;
      public SearchOption searchOption;
      internal PatternFileFinder(string path, SearchOption searchOption) {
        this.path = path;
        this.searchOption = searchOption;
      }

      /// <summary>
      /// Returns the matching files for one pattern, and Collect concatenates the results in
      /// pattern order.
      /// </summary>
      public override string[] Invoke(string s) {
        return Directory.GetFiles(path, s, searchOption);
      }
    }
    [Serializable]
    internal class VsHostConfigFilter : FSharpFunc<string, bool> {
      public bool ignoreVsHostConfig;
      internal VsHostConfigFilter(bool ignoreVsHostConfig) {
        this.ignoreVsHostConfig = ignoreVsHostConfig;
      }

      /// <summary>
      /// When the filter is off, every file is kept. When it is on, names ending in
      /// "vshost.exe.config" (case-insensitive) are dropped.
      /// </summary>
      public override bool Invoke(string file) {
        if (!ignoreVsHostConfig) {
          return true;
        }
        bool isVsHostConfig;
        if (ignoreVsHostConfig) {
          isVsHostConfig = file.ToLower().EndsWith("vshost.exe.config");
        } else {
          isVsHostConfig = false;
        }
        return !isVsHostConfig;
      }
    }
    [Serializable]
    internal class TrimmedPatternFileFinder : FSharpFunc<string, string[]> {
      public string path;
      public SearchOption searchOption;
      internal TrimmedPatternFileFinder(string path, SearchOption searchOption) {
        this.path = path;
        this.searchOption = searchOption;
      }

      /// <summary>
      /// Trims each pattern so that configured entries such as " *.config" still match.
      /// </summary>
      public override string[] Invoke(string pattern) {
        return Directory.GetFiles(path, pattern.Trim(), searchOption);
      }
    }
  }
}
