/*
 * Converts load results between the LoadResult entity and the ILoadResult interface, mapping each
 * service artifact one by one and passing the assembly, path and config file values through
 * unchanged. LoadResultImpl is the plain holder behind the interface form.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using BraviNo.FS.CyvaTor;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Config;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public static partial class LoadResultOps
  {
    internal static IHostArtifact mapFromHostArtifact(HostArtifact a)
    {
      return new Bootstrap.HostAdminHelpers.HostArtifactConverter().Invoke(a);
    }

    internal static HostArtifact mapToHostArtifact(IHostArtifact a)
    {
      // Only descriptive fields and credentials are copied; the service host and created date are
      // not carried into the new HostArtifact.
      return new HostArtifact(a.GroupName, a.ServiceID, a.ServiceName, a.ServiceAssemblyQualifiedName, a.ServiceVersion, a.Contract,
        a.Path, a.ConfigFullPath, a.HostProcessIdentity.Username, a.HostProcessIdentity.Password, a.HostProcessIdentity.Domain, a.IsREST, a.RuntimeVersion);
    }

    public static ILoadResult createILoadResult(IHostArtifact[] svcArtifacts,
      string[] assemblies,
      string path,
      string[] configfiles)
    {
      return new LoadResultImpl(svcArtifacts, assemblies, path, configfiles);
    }

    public static ILoadResult createFromLoadResult(LoadResult loadres)
    {
      var sourceArtifacts = loadres.ServiceArtifacts;
      // A null artifact array throws ArgumentNullException with parameter name array; an empty one
      // gives an empty result, and Assemblies, Path and ConfigFiles pass through as the same
      // references.
      if (sourceArtifacts == null) throw new ArgumentNullException("array");
      int length = sourceArtifacts.Length;
      var svcArtifacts = new IHostArtifact[length];
      for (int i = 0; i <= length - 1; ++i) svcArtifacts[i] = mapFromHostArtifact(sourceArtifacts[i]);
      return createILoadResult(svcArtifacts, loadres.Assemblies, loadres.Path,
        loadres.ConfigFiles);
    }

    /// <summary>
    /// Inverse of createFromLoadResult: maps interface artifacts back to HostArtifact,
    /// keeping order and length.
    /// </summary>
    public static LoadResult createFromILoadResult(ILoadResult loadres)
    {
      var sourceArtifacts = loadres.ServiceArtifacts;
      if (sourceArtifacts == null) throw new ArgumentNullException("array");
      int length = sourceArtifacts.Length;
      var svcArtifacts = new HostArtifact[length];
      // Each source artifact must be readable in full, since mapToHostArtifact reads its
      // properties and its HostProcessIdentity three times.
      for (int i = 0; i <= length - 1; ++i) svcArtifacts[i] = mapToHostArtifact(sourceArtifacts[i]);
      return new LoadResult(svcArtifacts, loadres.Assemblies, loadres.Path, loadres.ConfigFiles);
    }

    /// <summary>
    /// Stores the arrays it is given without copying, so later changes to those arrays show through
    /// its properties.
    /// </summary>
    internal sealed class LoadResultImpl : ILoadResult
    {
      private readonly IHostArtifact[] svcArtifacts;
      private readonly string[] assemblies;
      private readonly string path;
      private readonly string[] configfiles;

      public LoadResultImpl(IHostArtifact[] svcArtifacts, string[] assemblies, string path, string[] configfiles)
      {
        this.svcArtifacts = svcArtifacts;
        this.assemblies = assemblies;
        this.path = path;
        this.configfiles = configfiles;
      }

      public IHostArtifact[] ServiceArtifacts
      {
        get { return svcArtifacts; }
      }

      public string Path
      {
        get { return path; }
      }

      public string[] ConfigFiles
      {
        get { return configfiles; }
      }

      public string[] Assemblies
      {
        get { return assemblies; }
      }
    }
  }
}
