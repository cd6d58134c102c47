/*
 * Declares the serializable records that carry hosting data over WCF: what to host, under which
 * account, a hosted service's endpoints and operations, plugin states, and a worker's report of a
 * service. Each record is filled once by its constructor. Internal setters keep the members
 * read-only to other assemblies, yet DataContractSerializer still writes the [DataMember]
 * properties when it rebuilds a record. That serializer creates objects without running a
 * constructor, so the snapshots that ProcessEnvironment and OSVer take of the current process are
 * made only on the side that builds them, and a receiver sees the sender's values.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.Entities
{
    /// <summary>
    /// A service to host, as it crosses WCF; the data of DynamicHosting.HostArtifactOps.HostArtifactImpl
    /// in its constructor order. ServiceName is the type's full name, ServiceFullName the assembly-qualified one.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HostArtifact
    {
        /// <summary>
        /// The three account arguments are kept together in a new ProcessCredentials, not as
        /// separate members.
        /// </summary>
        public HostArtifact(string groupName, int svcId, string svcName, string svcFullName, string svcVersion, string contract,
            string path, string configFile, string user, string password, string domain, bool isRest, string runtimeVer)
        {
            GroupName = groupName;
            ServiceID = svcId;
            ServiceName = svcName;
            ServiceFullName = svcFullName;
            ServiceVersion = svcVersion;
            Contract = contract;
            Path = path;
            ConfigFullPath = configFile;
            HostProcessIdentity = new ProcessCredentials(user, password, domain);
            IsREST = isRest;
            RuntimeVersion = runtimeVer;
        }

        [DataMember] public string GroupName { get; internal set; }
        [DataMember] public int ServiceID { get; internal set; }
        [DataMember] public string ServiceName { get; internal set; }
        [DataMember] public string ServiceFullName { get; internal set; }
        [DataMember] public string ServiceVersion { get; internal set; }
        [DataMember] public string Contract { get; internal set; }
        [DataMember] public string Path { get; internal set; }
        [DataMember] public string ConfigFullPath { get; internal set; }
        [DataMember] public ProcessCredentials HostProcessIdentity { get; internal set; }
        [DataMember] public bool IsREST { get; internal set; }
        [DataMember] public string RuntimeVersion { get; internal set; }
    }

    /// <summary>The account a worker runs as; the data of the Plugins IProcessCredentials implementations.</summary>
    [Serializable]
    [DataContract]
    public class ProcessCredentials
    {
        public ProcessCredentials(string username, string password, string domain)
        {
            Username = username;
            Password = password;
            Domain = domain;
        }

        [DataMember] public string Username { get; internal set; }
        [DataMember] public string Password { get; internal set; }
        [DataMember] public string Domain { get; internal set; }
    }

    /// <summary>A process and its machine; built by the parameterless constructor from the current process.</summary>
    [Serializable]
    [DataContract]
    public class ProcessEnvironment
    {
        /// <summary>
        /// Takes its snapshot once, at construction: machine name, address from Utils.getmachineIP,
        /// OS version, process id, user name and working set in bytes. None of these values change
        /// afterwards.
        /// </summary>
        public ProcessEnvironment()
        {
            Process p = Process.GetCurrentProcess();
            MachineName = Environment.MachineName;
            IPAddress = Utils.getmachineIP();
            OSVersion = new OSVer();
            ProcessID = p.Id;
            UserName = Environment.UserName;
            WorkingSet = p.WorkingSet64;
        }

        [DataMember] public string MachineName { get; internal set; }
        [DataMember] public string IPAddress { get; internal set; }
        [DataMember] public OSVer OSVersion { get; internal set; }
        [DataMember] public int ProcessID { get; internal set; }
        [DataMember] public string UserName { get; internal set; }
        [DataMember] public long WorkingSet { get; internal set; }
    }

    /// <summary>The operating system's version; the data of Plugins.IOSVer.</summary>
    [Serializable]
    [DataContract]
    public class OSVer
    {
        /// <summary>
        /// Major and minor come from Environment.OSVersion.Version, and Name is that version's full
        /// VersionString.
        /// </summary>
        public OSVer()
        {
            MajorVersion = Environment.OSVersion.Version.Major;
            MinorVersion = Environment.OSVersion.Version.Minor;
            Name = Environment.OSVersion.VersionString;
        }

        [DataMember] public int MajorVersion { get; internal set; }
        [DataMember] public int MinorVersion { get; internal set; }
        [DataMember] public string Name { get; internal set; }
    }

    /// <summary>
    /// One operation of an endpoint, with its three flags stored exactly as given; EndPoint holds
    /// an array of these.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OperationDesc
    {
        public OperationDesc(string name, bool isInitiating, bool isTerminating, bool isOneWay)
        {
            Name = name;
            IsInitiating = isInitiating;
            IsTerminating = isTerminating;
            IsOneWay = isOneWay;
        }

        [DataMember] public string Name { get; internal set; }
        [DataMember] public bool IsInitiating { get; internal set; }
        [DataMember] public bool IsTerminating { get; internal set; }
        [DataMember] public bool IsOneWay { get; internal set; }
    }

    /// <summary>An endpoint of a hosted service; the data of Plugins.IEndpointOps.EndpointDefinition plus its operations.</summary>
    [Serializable]
    [DataContract]
    public class EndPoint
    {
        /// <summary>
        /// Operations keeps the array instance the caller passed; it is not copied.
        /// </summary>
        public EndPoint(string name, string bindingName, string contract, string address, OperationDesc[] operations)
        {
            Name = name;
            BindingTypeName = bindingName;
            Contract = contract;
            Address = address;
            Operations = operations;
        }

        [DataMember] public string Name { get; internal set; }
        [DataMember] public string BindingTypeName { get; internal set; }
        [DataMember] public string Contract { get; internal set; }
        [DataMember] public string Address { get; internal set; }
        [DataMember] public OperationDesc[] Operations { get; internal set; }
    }

    /// <summary>
    /// One plugin's state, keeping its source file and a message. IsEnabled and IsLoaded are set
    /// independently, so an enabled plugin that failed to load can be told apart.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PluginStatus
    {
        public PluginStatus(string file, string pluginName, bool isEnabled, bool isLoaded, string message)
        {
            File = file;
            PluginName = pluginName;
            IsEnabled = isEnabled;
            IsLoaded = isLoaded;
            Message = message;
        }

        [DataMember] public string File { get; internal set; }
        [DataMember] public string PluginName { get; internal set; }
        [DataMember] public bool IsEnabled { get; internal set; }
        [DataMember] public bool IsLoaded { get; internal set; }
        [DataMember] public string Message { get; internal set; }
    }

    /// <summary>One plugin entry of a manifest: a PluginListing of the manifest file holding its one element.</summary>
    [Serializable]
    [DataContract]
    public class PluginXmlData : PluginListing
    {
        /// <summary>
        /// The single element goes to the base constructor as a one-element array.
        /// </summary>
        public PluginXmlData(string file, string name, XmlElement content) : base(file, new[] { content }, false)
        {
            Name = name;
        }

        [DataMember] public string Name { get; internal set; }

        public XmlElement Content
        {
            // Reads index 0 of the base's Plugins, so it depends on that array keeping the element
            // first.
            get { return Plugins[0]; }
        }
    }

    /// <summary>A hosted service as its worker reports it; the process environment is the worker's.</summary>
    [Serializable]
    [DataContract]
    public class ServiceDetails
    {
        public ServiceDetails(string ns, string groupName, EndPoint[] endpoints, HostState hostState, string path, string contract,
            string serviceName, string serviceFullName, string serviceVersion, string configFile, string repository, string uniqueID,
            DateTime? dateHosted, int processId, ProcessCredentials hostProcessIdentity, PluginStatus[] plugins)
        {
            GroupName = groupName;
            Endpoints = endpoints;
            HostState = hostState;
            Path = path;
            Contract = contract;
            ServiceName = serviceName;
            ServiceFullName = serviceFullName;
            ServiceVersion = serviceVersion;
            ConfigFile = configFile;
            Repository = repository;
            UniqueID = uniqueID;
            DateHosted = dateHosted;
            // The object initializer runs ProcessEnvironment's parameterless constructor first, so
            // machine, address, user and working set describe the process running this
            // constructor; only ProcessID is replaced with processId.
            ProcessEnvironment = new ProcessEnvironment { ProcessID = processId };
            HostProcessIdentity = hostProcessIdentity;
            // RuntimeEnvironment.GetSystemVersion gives the CLR version of the process running
            // this constructor. HostArtifact, by contrast, carries the service assembly's image
            // runtime.
            RuntimeVersion = RuntimeEnvironment.GetSystemVersion();
        }

        [DataMember] public string GroupName { get; internal set; }
        [DataMember] public EndPoint[] Endpoints { get; internal set; }
        [DataMember] public HostState HostState { get; internal set; }
        [DataMember] public string Path { get; internal set; }
        [DataMember] public string Contract { get; internal set; }
        [DataMember] public string ServiceName { get; internal set; }
        [DataMember] public string ServiceFullName { get; internal set; }
        [DataMember] public string ServiceVersion { get; internal set; }
        [DataMember] public string ConfigFile { get; internal set; }
        [DataMember] public string Repository { get; internal set; }
        [DataMember] public string UniqueID { get; internal set; }
        /// <summary>
        /// Null when no hosting time is given.
        /// </summary>
        [DataMember] public DateTime? DateHosted { get; internal set; }
        [DataMember] public ProcessEnvironment ProcessEnvironment { get; internal set; }
        [DataMember] public ProcessCredentials HostProcessIdentity { get; internal set; }
        [DataMember] public string RuntimeVersion { get; internal set; }
    }

    [Serializable]
    [DataContract]
    public class HostedServiceDetails
    {
        public HostedServiceDetails(string hostAdminUrl, ServiceDetails details)
        {
            HostAdminUrl = hostAdminUrl;
            ServiceDetails = details;
        }

        [DataMember] public string HostAdminUrl { get; internal set; }
        [DataMember] public ServiceDetails ServiceDetails { get; internal set; }

        /// <summary>
        /// A shortcut to ServiceDetails.Path; it throws NullReferenceException when ServiceDetails
        /// is null.
        /// </summary>
        public string ServicePath
        {
            get { return ServiceDetails.Path; }
        }
    }
}
