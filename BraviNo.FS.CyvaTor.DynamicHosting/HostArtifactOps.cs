/*
 * Builds the immutable descriptions of hosted services that the hosting layer passes around.
 * createWithHost checks the required text arguments and that the path exists, then stores every
 * argument in a HostArtifactImpl; create makes the same call with no service host. Each
 * HostArtifactImpl property returns a stored value, apart from CreatedDate, which depends on
 * whether a host was given, and HostProcessIdentity, which wraps the stored user, password and
 * domain in a ProcessCredentialsImpl.
 */
using System;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Plugins;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.DynamicHosting;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public static partial class HostArtifactOps
  {
    /// <summary>
    /// Always throws an ArgumentException naming argName; the generic return type lets it stand
    /// where any value is expected.
    /// </summary>
    internal static T ThrowIfNullOrEmpty<T>(string argName)
    {
      string message = argName + " cannot be null or empty";
      throw new ArgumentException(message, argName);
    }

    public static IHostArtifact createWithHost(string groupName, int svcId,
      string svcName, string svcAssemblyQualifiedName, string svcVersion,
      string contract, string path, string configFile, DateTime dateHosted, FSharpOption<ServiceHost> svchost, 
      string user, string password, string domain, bool isRest, string runtimeVer)
    {
      // Checks run in the order svcName, groupName, contract, path, so only the first empty one is
      // reported; the other arguments, including the credentials, are stored as given.
      if (String.IsNullOrEmpty(svcName)) ThrowIfNullOrEmpty<Unit>("svcName");
      if (String.IsNullOrEmpty(groupName)) ThrowIfNullOrEmpty<Unit>("groupName");
      if (String.IsNullOrEmpty(contract)) ThrowIfNullOrEmpty<Unit>("contract");
      if (String.IsNullOrEmpty(path)) ThrowIfNullOrEmpty<Unit>("path");
      // The path must exist when the artifact is created; a missing directory raises a plain
      // Exception rather than an ArgumentException.
      if (!System.IO.Directory.Exists(path))
      {
        string message = path + " does not exist";
        throw new Exception(message);
      }
      return new HostArtifactImpl(groupName, svcId, svcName, svcAssemblyQualifiedName, svcVersion,
        contract, path, configFile, dateHosted, svchost, user, password, 
        domain, isRest, runtimeVer);
    }

    public static IHostArtifact create(string groupName, int svcId,
      string svcName, string svcAssemblyQualifiedName, string svcVersion,
      string contract, string path, string configFile, DateTime dateHosted,
      string user, string password, string domain, bool isRest, string runtimeVer)
    {
      // Passing null gives an F# option of None for the service host, so artifacts built here
      // report no CreatedDate.
      return createWithHost(groupName, svcId, svcName, svcAssemblyQualifiedName, svcVersion,
        contract, path, configFile, dateHosted, null, user, password, domain, isRest, runtimeVer);
    }

    /// <summary>
    /// Holds the three credential strings exactly as given, with no validation, and returns each
    /// unchanged.
    /// </summary>
    [Serializable]
    internal sealed class ProcessCredentialsImpl : IProcessCredentials
    {
      private readonly string user;
      private readonly string password;
      private readonly string domain;

      public ProcessCredentialsImpl(string user, string password, string domain)
      {
        this.user = user;
        this.password = password;
        this.domain = domain;
      }

      public string Username
      {
        get { return user; }
      }

      public string Password
      {
        get { return password; }
      }

      public string Domain
      {
        get { return domain; }
      }
    }

    /// <summary>
    /// Every field is read-only and set once in the constructor, so an instance never changes after
    /// creation.
    /// </summary>
    [Serializable]
    internal sealed class HostArtifactImpl : IHostArtifact
    {
      private readonly string groupName;
      private readonly int svcId;
      private readonly string svcName;
      private readonly string svcAssemblyQualifiedName;
      private readonly string svcVersion;
      private readonly string contract;
      private readonly string path;
      private readonly string configFile;
      private readonly DateTime dateHosted;
      private readonly FSharpOption<ServiceHost> svchost;
      private readonly string user;
      private readonly string password;
      private readonly string domain;
      private readonly bool isRest;
      private readonly string runtimeVer;

      public HostArtifactImpl(string groupName, int svcId, string svcName, string svcAssemblyQualifiedName,
        string svcVersion, string contract, string path, string configFile, DateTime dateHosted,
        FSharpOption<ServiceHost> svchost, string user, string password, string domain, bool isRest,
        string runtimeVer)
      {
        this.groupName = groupName;
        this.svcId = svcId;
        this.svcName = svcName;
        this.svcAssemblyQualifiedName = svcAssemblyQualifiedName;
        this.svcVersion = svcVersion;
        this.contract = contract;
        this.path = path;
        this.configFile = configFile;
        this.dateHosted = dateHosted;
        this.svchost = svchost;
        this.user = user;
        this.password = password;
        this.domain = domain;
        this.isRest = isRest;
        this.runtimeVer = runtimeVer;
      }

      public string GroupName
      {
        get { return groupName; }
      }

      public int ServiceID
      {
        get { return svcId; }
      }

      public string ServiceVersion
      {
        get { return svcVersion; }
      }

      public string ServiceName
      {
        get { return svcName; }
      }

      public string ServiceAssemblyQualifiedName
      {
        get { return svcAssemblyQualifiedName; }
      }

      public string Contract
      {
        get { return contract; }
      }

      public string Path
      {
        get { return path; }
      }

      public string ConfigFullPath
      {
        get { return configFile; }
      }

      public FSharpOption<ServiceHost> ServiceHost
      {
        get { return svchost; }
      }

      public DateTime? CreatedDate
      {
        get
        {
          // A null option means None: without a service host null is returned even though
          // dateHosted was stored, so an artifact built through create always reports null here.
          if (svchost == null) return null;
          return dateHosted;
        }
      }

      public IProcessCredentials HostProcessIdentity
      {
        // A new credentials object is built on each read, holding the same three strings.
        get { return new ProcessCredentialsImpl(user, password, domain); }
      }

      public bool IsREST
      {
        get { return isRest; }
      }

      public string RuntimeVersion
      {
        get { return runtimeVer; }
      }
    }
  }
}
