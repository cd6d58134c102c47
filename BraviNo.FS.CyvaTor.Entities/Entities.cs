/*
 * Holds the data records the hosting program passes around and serializes. LoadResult, LogEntry,
 * MatchedService and PluginListing are plain carriers marked for both binary ([Serializable]) and
 * data-contract serialization; their fields start as empty strings or arrays, and except in
 * MatchedService they can only be changed after construction from inside this assembly.
 * ServiceContext turns one assembly-qualified name into parsed parts plus a repository name and id
 * from Utils. ServiceHostingContext is one lazily built shared instance whose Setup fills each
 * Readonly<T> holder through SetOnce and builds a ServiceContext per name. CmdArgs is an XML-bound
 * argument bag with defaults.
 */
using System;
using System.Collections.Generic;
using BraviNo.FS.CyvaTor.Common;
using System.Configuration;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

namespace BraviNo.FS.CyvaTor.Entities
{
    /// <summary>
    /// Load Result class
    /// </summary>
    [Serializable]
    [DataContract]
    public class LoadResult
    {
        /// <summary>
        /// Defaults are empty arrays and an empty string, so the getters of a LoadResult built with
        /// the parameterless constructor return empty values until the full constructor or an
        /// internal setter replaces them.
        /// </summary>
        internal HostArtifact[] _svcArtifacts = new HostArtifact[] { };
        internal string[] _assemblies = new string[] { };
        internal string _path = "";
        internal string[] _configFiles = new string[] { };

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadResult() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="svcArtifacts"></param>
        /// <param name="assemblies"></param>
        /// <param name="path"></param>
        /// <param name="configFiles"></param>
        public LoadResult(HostArtifact[] svcArtifacts, string[] assemblies, string path, string[] configFiles)
        {
            // Stores the caller's array references as they are, with no copying or null checks, so
            // later changes to those arrays show through ServiceArtifacts, Assemblies and
            // ConfigFiles, and a null argument replaces the empty default.
            _svcArtifacts = svcArtifacts;
            _assemblies = assemblies;
            _path = path;
            _configFiles = configFiles;
        }

        /// <summary>
        /// ServiceArtifacts property
        /// </summary>
        [DataMember]
        public HostArtifact[] ServiceArtifacts
        {
            get { return _svcArtifacts; }
            // The setter is internal: code outside this assembly can read the value but only
            // supply it through the constructor, while DataContractSerializer can still fill it on
            // deserialization because the property carries DataMember.
            internal set { _svcArtifacts = value; }
        }

        /// <summary>
        /// Assemblies property
        /// </summary>
        [DataMember]
        public string[] Assemblies
        {
            get { return _assemblies; }
            internal set { _assemblies = value; }
        }

        /// <summary>
        /// Path property
        /// </summary>
        [DataMember]
        public string Path
        {
            get { return _path; }
            internal set { _path = value; }
        }

        /// <summary>
        /// ConfigFile[] property
        /// </summary>
        [DataMember]
        public string[] ConfigFiles
        {
            get { return _configFiles; }
            internal set { _configFiles = value; }
        }
    }

    /// <summary>
    /// Log Entry class
    /// </summary>
    [Serializable]
    [DataContract]
    public class LogEntry
    {
        internal string _procName = "";
        /// <summary>
        /// With the parameterless constructor, ProcessID stays -1, LogLevel stays Debug and
        /// CreatedDate stays DateTime.MaxValue until the constructor with arguments or an internal
        /// setter supplies other values.
        /// </summary>
        internal int _processID = -1;
        internal LogLevel _logLevel = LogLevel.Debug;
        internal string _message = "";
        internal DateTime _createdDate = DateTime.MaxValue;
        internal string _domainName = "";
        
        /// <summary>
        /// Constructor
        /// </summary>
        public LogEntry() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="procName"></param>
        /// <param name="procId"></param>
        /// <param name="logLevel"></param>
        /// <param name="msg"></param>
        /// <param name="createdDate"></param>
        /// <param name="domainName"></param>
        public LogEntry(string procName, int procId, LogLevel logLevel, string msg, DateTime createdDate, string domainName)
        {
            _procName = procName;
            _processID = procId;
            _logLevel = logLevel;
            _message = msg;
            // CreatedDate is stored exactly as passed; its DateTimeKind is not converted here.
            _createdDate = createdDate;
            _domainName = domainName;
        }

        /// <summary>
        /// ProcessName
        /// </summary>
        [DataMember()]
        public string ProcessName
        {
            get { return _procName; }
            internal set { _procName = value; }
        }

        /// <summary>
        /// ProcessID
        /// </summary>
        [DataMember()]
        public int ProcessID
        {
            get { return _processID; }
            internal set { _processID = value; }
        }

        /// <summary>
        /// LogLevel
        /// </summary>
        [DataMember()]
        public LogLevel LogLevel
        {
            get { return _logLevel; }
            internal set { _logLevel = value; }
        }

        /// <summary>
        /// Message
        /// </summary>
        [DataMember()]
        public string Message
        {
            get { return _message; }
            internal set { _message = value; }
        }

        /// <summary>
        /// CreatedDate
        /// </summary>
        [DataMember()]
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            internal set { _createdDate = value; }
        }

        /// <summary>
        /// DomainName
        /// </summary>
        [DataMember()]
        public string DomainName
        {
            get { return _domainName; }
            internal set { _domainName = value; }
        }
    }

    /// <summary>
    /// Matched Service class
    /// </summary>
    [Serializable]
    [DataContract]
    public class MatchedService
    {
        /// <summary>
        /// Unlike the other records here, MatchedService has public setters, so any caller can
        /// change its values after construction.
        /// </summary>
        internal string _server = "";
        internal string _svcName = "";
        internal string _svcVersion = "";
        internal string _group = "";
        internal string _path = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public MatchedService() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="server"></param>
        /// <param name="group"></param>
        /// <param name="svcName"></param>
        /// <param name="svcVersion"></param>
        /// <param name="path"></param>
        public MatchedService(string server, string group, string svcName, string svcVersion, string path)
        {
            // The constructor takes group as its second argument, ahead of svcName and svcVersion,
            // which differs from the field order; callers must pass server, group, svcName,
            // svcVersion, path in that order.
            _server = server;
            _svcName = svcName;
            _svcVersion = svcVersion;
            _group = group;
            _path = path;
        }

        /// <summary>
        /// Server
        /// </summary>
        [DataMember()]
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// ServiceName
        /// </summary>
        [DataMember()]
        public string ServiceName
        {
            get { return _svcName; }
            set { _svcName = value; }
        }

        /// <summary>
        /// ServiceVersion
        /// </summary>
        [DataMember()]
        public string ServiceVersion
        {
            get { return _svcVersion; }
            set { _svcVersion = value; }
        }

        /// <summary>
        /// Group
        /// </summary>
        [DataMember()]
        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }

        /// <summary>
        /// Path
        /// </summary>
        [DataMember()]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
    }

    /// <summary>
    /// Service Context class
    /// </summary>
    [Serializable]
    public class ServiceContext 
    {
        /// <summary>
        /// Carries no DataContract attribute and no parameterless constructor, so it is built only
        /// through the constructor taking an assembly-qualified name; with [Serializable], binary
        /// serialization copies these four fields.
        /// </summary>
        internal string assemblyQualifiedName;
        internal Dictionary<string, string> info;
        internal string repo;
        internal string uid;

        public ServiceContext(string assemblyQualifiedName) 
        {
                this.assemblyQualifiedName = assemblyQualifiedName;
                // Parses the name once and caches the results; info must contain a "Type" key or
                // the dictionary indexer throws KeyNotFoundException here, and both repo and uid
                // are derived from that Type value alone, so the Version part does not enter them.
                this.info = Utils.parseAssemblyQualifiedName(this.assemblyQualifiedName);
                this.repo = Utils.getTableName(this.info["Type"]);
                this.uid = Utils.computeCrc(this.info["Type"]);
        }

        public string AssemblyQualifiedName { get { return assemblyQualifiedName; } }
        public string Type { get { return info["Type"]; } }
        /// <summary>
        /// Version is looked up on each read rather than in the constructor, so a name whose parsed
        /// parts lack "Version" still constructs and throws KeyNotFoundException only when this
        /// property is read.
        /// </summary>
        public string Version { get { return info["Version"]; } }
        public string RepositoryName { get { return repo; } }
        public string UniqueId { get { return uid; } }
    }

    /// <summary>
    /// Service Hosting Context
    /// </summary>
    [Serializable]
    public partial class ServiceHostingContext
    {
        /// <summary>
        /// Each setting sits in a Readonly&lt;T&gt; holder created up front, so the properties
        /// below return the holder itself, never null, and callers read the value through it;
        /// values are assigned only through SetOnce in Setup.
        /// </summary>
        internal Readonly<string> _adminUrl = new Readonly<string>();
        internal Readonly<ServiceContext[]> _svcContexts = new Readonly<ServiceContext[]>();
        internal Readonly<string> _path = new Readonly<string>();
        internal Readonly<string> _dbProvider = new Readonly<string>();
        internal Readonly<string> _tsqlConstring = new Readonly<string>();

        /// <summary>
        /// Lazy&lt;T&gt; built from a factory uses thread-safe execution-and-publication mode, so
        /// the first read of Instance on any thread builds the single ServiceHostingContext and
        /// every later read returns that same object.
        /// </summary>
        internal static Lazy<ServiceHostingContext> _instance = new Lazy<ServiceHostingContext>(() => new ServiceHostingContext());

        #region Private
        /// <summary>
        /// Internal, so outside this assembly the only way to obtain a ServiceHostingContext is the
        /// Instance property; code inside the assembly could still create another.
        /// </summary>
        internal ServiceHostingContext() { }

        #endregion

        #region Static
        public static ServiceHostingContext Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// AdminUrl property
        /// </summary>
        public Readonly<string> AdminUrl
        {
            get { return _adminUrl; }
        }

        /// <summary>
        /// ServiceContexts property
        /// </summary>
        public Readonly<ServiceContext[]> ServiceContexts
        {
            get { return _svcContexts; }
        }

        /// <summary>
        /// Path property
        /// </summary>
        public Readonly<string> Path
        {
            get { return _path; }
        }

        /// <summary>
        /// DBProvider property
        /// </summary>
        public Readonly<string> DbProvider
        {
            get { return _dbProvider; }
        }

        /// <summary>
        /// TSQLConstring property
        /// </summary>
        public Readonly<string> TSqlConstring
        {
            get { return _tsqlConstring; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Setup method
        /// </summary>
        /// <param name="adminUrl"></param>
        /// <param name="path"></param>
        /// <param name="svcAssemblyQualifiedNames"></param>
        /// <param name="dbProvider"></param>
        /// <param name="tsqlConstring"></param>
        public void Setup(string adminUrl, string path, string[] svcAssemblyQualifiedNames, string dbProvider, string tsqlConstring)
        {
            // Setup is called on Instance before its properties are read; each value goes into its
            // holder through SetOnce, in this order, before the array argument is checked.
            _adminUrl.SetOnce(adminUrl);
            _path.SetOnce(path);
            _dbProvider.SetOnce(dbProvider);
            _tsqlConstring.SetOnce(tsqlConstring);

            // Because the four strings are stored first, a null array throws ArgumentNullException
            // after they are already set, and the service contexts holder is left without SetOnce
            // being called.
            if (svcAssemblyQualifiedNames == null)
                throw new ArgumentNullException("array");

            // Builds one ServiceContext per name in input order; for example, two names give a
            // two-element array whose entry 0 comes from the first name. A name that
            // ServiceContext cannot parse throws inside this loop, before _svcContexts.SetOnce is
            // reached.
            ServiceContext[] serviceContexts = new ServiceContext[svcAssemblyQualifiedNames.Length];
            for (int index = 0; index < svcAssemblyQualifiedNames.Length; index++)
                serviceContexts[index] = new ServiceContext(svcAssemblyQualifiedNames[index]);

            // An empty input array yields an empty ServiceContext array, which is still stored.
            _svcContexts.SetOnce(serviceContexts);
        }

        #endregion
    }

    /// <summary>
    /// Plugin Listing class
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(PluginXmlData))]
    public class PluginListing
    {
        internal string _file = "";
        /// <summary>
        /// Plugins are kept as raw XmlElement nodes, which DataContractSerializer writes as XML;
        /// the KnownType attribute on the class registers PluginXmlData with that serializer for
        /// this type.
        /// </summary>
        internal XmlElement[] _plugins = new XmlElement[] { };
        internal bool _isLoaded = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public PluginListing() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="file"></param>
        /// <param name="matchedupPlugins"></param>
        /// <param name="isLoaded"></param>
        public PluginListing(string file, XmlElement[] matchedupPlugins, bool isLoaded)
        {
            // Keeps the array reference it is given as Plugins, without copying or filtering.
            _file = file;
            _plugins = matchedupPlugins;
            _isLoaded = isLoaded;
        }

        /// <summary>
        /// File
        /// </summary>
        [DataMember()]
        public string File
        {
            get { return _file; }
            internal set { _file = value; }
        }

        /// <summary>
        /// Plugins
        /// </summary>
        [DataMember()]
        public XmlElement[] Plugins
        {
            get { return _plugins; }
            internal set { _plugins = value; }
        }

        /// <summary>
        /// IsLoaded
        /// </summary>
        [DataMember()]
        public bool IsLoaded
        {
            get { return _isLoaded; }
            internal set { _isLoaded = value; }
        }
    }

    /// <summary>
    /// Command Arguments class
    /// </summary>
    [Serializable]
    public class CmdArgs
    {
        #region Private vars
        /// <summary>
        /// Defaults to an array holding one element rather than an empty array, so
        /// ServiceAssemblyQualifiedNames.Length is 1 until a value is assigned.
        /// </summary>
        internal string[] _serviceAssemblyQualifiedNames = new string[] { "" };
        internal string _path = "";
        internal string _configFullPath = "";
        internal string _adminUrl = "";
        /// <summary>
        /// Timeout defaults to 300 when neither a setter nor XML supplies one.
        /// </summary>
        internal int _timeout = 300;
        internal string _groupName = "";
        internal string _runtime = "";
        internal bool _isClosing = false;
        #endregion

        #region Public members

        /// <summary>
        /// Constructor
        /// </summary>
        public CmdArgs() { }

        /// <summary>
        /// Service assembly qualified names
        /// </summary>
        [XmlElement("ServiceAssemblyQualifiedName")]
        public string[] ServiceAssemblyQualifiedNames
        {
            // With XmlElement on an array, XmlSerializer writes each name as its own repeated
            // ServiceAssemblyQualifiedName element directly inside the CmdArgs element, with no
            // wrapping element.
            get { return _serviceAssemblyQualifiedNames; }
            set { _serviceAssemblyQualifiedNames = value; }
        }

        /// <summary>
        /// Service runtime
        /// </summary>
        [XmlAttribute("runtime")]
        public string Runtime
        {
            // Runtime, IsClosing, Path and AdminUrl map to XML attributes (runtime, close, path,
            // url) on the root element, while ConfigFullPath, Timeout, GroupName and the names map
            // to child elements.
            get { return _runtime; }
            set { _runtime = value; }
        }

        /// <summary>
        /// Service closing status
        /// </summary>
        [XmlAttribute("close")]
        public bool IsClosing
        {
            // XmlSerializer reads the close attribute as an xs:boolean, so only true, false, 1 or
            // 0 parse; other text makes deserialization throw.
            get { return _isClosing; }
            set { _isClosing = value; }
        }

        /// <summary>
        /// Path
        /// </summary>
        [XmlAttribute("path")]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Configuration full path
        /// </summary>
        [XmlElement("ConfigFullPath")]
        public string ConfigFullPath
        {
            get { return _configFullPath; }
            set { _configFullPath = value; }
        }

        /// <summary>
        /// Administration url
        /// </summary>
        [XmlAttribute("url")]
        public string AdminUrl
        {
            get { return _adminUrl; }
            set { _adminUrl = value; }
        }

        /// <summary>
        /// Timeout
        /// </summary>
        [XmlElement("Timeout")]
        public int Timeout
        {
            // Read from a child element as an int; when the element is missing, XmlSerializer does
            // not call the setter and the 300 default stays.
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Group name
        /// </summary>
        [XmlElement("GroupName")]
        public string GroupName
        {
            get { return _groupName; }
            set { _groupName = value; }
        }
        #endregion
    }
}
