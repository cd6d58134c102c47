using System;
using System.ServiceModel;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Plugins;

namespace BraviNo.FS.CyvaTor.Interfaces
{
    /// <summary>A log sink (Logger's writers).</summary>
    public interface IWriter
    {
        void Write(string msg, LogLevel logLevel);
    }

    /// <summary>A service to host, as DynamicHosting.HostArtifactOps.HostArtifactImpl holds it.</summary>
    public interface IHostArtifact
    {
        string GroupName { get; }
        int ServiceID { get; }
        string ServiceVersion { get; }
        string ServiceName { get; }
        string ServiceAssemblyQualifiedName { get; }
        string Contract { get; }
        string Path { get; }
        string ConfigFullPath { get; }
        FSharpOption<ServiceHost> ServiceHost { get; }
        DateTime? CreatedDate { get; }
        IProcessCredentials HostProcessIdentity { get; }
        bool IsREST { get; }
        string RuntimeVersion { get; }
    }

    /// <summary>The services, assemblies and configs found in a folder (the interface form of Entities.LoadResult).</summary>
    public interface ILoadResult
    {
        IHostArtifact[] ServiceArtifacts { get; }
        string Path { get; }
        string[] ConfigFiles { get; }
        string[] Assemblies { get; }
    }
}
