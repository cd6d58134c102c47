/*
 * Declares the interfaces between the host and its plugins. Server-side plugins set up from a
 * matched service and a settings collection, then create or decorate a WCF ServiceHost. UI plugins
 * build a Windows Forms control. The read-only object model handed to UI plugins covers the
 * server, groups, hosted services, endpoints, credentials and environment. Nearly every member is
 * a getter; only IHostedService carries actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ServiceModel;
using System.Windows.Forms;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.Plugins
{
    /// <summary>A server-side plugin: Setup, then CreateHost (null: decorate the given host), AddCustomBehavior; Close on stop.</summary>
    public interface IServiceHostPlugin
    {
        /// <summary>
        /// Receives the matched service and its configuration as name/value pairs; per the order
        /// above, Setup comes before the other calls.
        /// </summary>
        void Setup(IMatchedService matchedSvc, NameValueCollection cfg);
        ServiceHost CreateHost();
        /// <summary>
        /// Takes the host in use, either the one CreateHost built or the one it was given.
        /// </summary>
        bool AddCustomBehavior(ServiceHost host);
        void Close();
    }

    /// <summary>A UI plugin shown on a service node.</summary>
    public interface INodeUIPlugin
    {
        /// <summary>
        /// Unlike the server-side Setup, this also receives the object model, so the UI can query
        /// the hosted services.
        /// </summary>
        void Setup(IMatchedService matchedSvc, NameValueCollection cfg, IHostServer objectModel);
        UserControl GetUI();
    }

    /// <summary>The service a plugin was matched to; ServiceName is the type's full name.</summary>
    public interface IMatchedService
    {
        string Group { get; }
        string ServiceName { get; }
        string ServiceVersion { get; }
        string Directory { get; }
    }

    /// <summary>The plugin object model (IHostServerOps.HostServer).</summary>
    public interface IHostServer
    {
        IProcessEnvironment Environment { get; }
        IEnumerable<IHostingGroup> GetHostedServices();
    }

    public interface IHostingGroup
    {
        string Name { get; }
        IEnumerable<IHostedService> Members { get; }
    }

    /// <summary>A hosted service (IHostedServiceOps.HostedServiceInstance).</summary>
    public interface IHostedService
    {
        IEnumerable<IEndPoint> Endpoints { get; }
        HostState HostState { get; }
        string Path { get; }
        string ServiceType { get; }
        string ServiceAssemblyQualifiedName { get; }
        string ServiceVersion { get; }
        string ConfigFile { get; }
        string RepositoryName { get; }
        string ID { get; }
        /// <summary>
        /// Nullable, so a service may report no hosting time.
        /// </summary>
        DateTime? DateHosted { get; }
        /// <summary>
        /// Id of the process the service runs in, which the logs of a worker are keyed by.
        /// </summary>
        int HostProcessId { get; }
        IProcessCredentials ProcessCredentials { get; }
        string RuntimeVersion { get; }
        string Contract { get; }
        void Stop();
        void Start();
        void Terminate();
        string[] GetFiles();
    }

    public interface IEndPoint
    {
        string Name { get; }
        string BindingTypeName { get; }
        string Contract { get; }
        string Address { get; }
    }

    public interface IProcessCredentials
    {
        string Username { get; }
        string Password { get; }
        string Domain { get; }
    }

    public interface IProcessEnvironment
    {
        string MachineName { get; }
        int ProcessId { get; }
        IOSVer OSVersion { get; }
        string UserName { get; }
        long WorkingSet { get; }
    }

    public interface IOSVer
    {
        int MajorVersion { get; }
        int MinorVersion { get; }
        string Name { get; }
    }
}
