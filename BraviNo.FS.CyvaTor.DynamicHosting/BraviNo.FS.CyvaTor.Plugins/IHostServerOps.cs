/*
 * Builds an IHostServer view of a host that is reached through an admin client. create pings the
 * client, copies the reported process environment into an IProcessEnvironment (the OS version is
 * read through an adapter), and wraps both in a HostServer. If the ping fails or any exception is
 * raised, create returns null. HostServer.GetHostedServices fetches all hosted service details,
 * drops null entries, groups the rest by group name through the filter and mapper closures, and
 * hands each group to IHostingGroupOps.create.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Entities;


namespace BraviNo.FS.CyvaTor.Plugins
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class IHostServerOps
  {
    public static IHostServer create(IHostAdminAll adminClient)
    {
      IHostServer server;
      try
      {
        // Only a positive Ping result counts as reachable. Zero or a negative value leads to the
        // same null result as an exception does.
        if (adminClient.Ping() > 0)
        {
          ProcessEnvironment adminEnvironment = adminClient.GetAdminEnvironment();
          IOSVer osVersion = new IHostServerOps.OSVersionAdapter(adminEnvironment);
          IProcessEnvironment env = IProcessEnvironmentOps.create(adminEnvironment.MachineName, adminEnvironment.ProcessID, osVersion, adminEnvironment.UserName, adminEnvironment.WorkingSet);
          server = new IHostServerOps.HostServer(adminClient, env);
        }
        else
          server = ArrayModule.ZeroCreate<IHostServer>(1)[0];
      }
      catch (Exception)
      {
        // ZeroCreate of one element gives an array holding the default value, so server is null
        // here. Any failure while pinging or reading the environment is swallowed, and the caller
        // cannot tell it apart from an unreachable host.
        server = ArrayModule.ZeroCreate<IHostServer>(1)[0];
      }
      return server;
    }

    /// <summary>
    /// Forwards each OS version property to the held ProcessEnvironment on every read instead of
    /// copying the values at construction, so it reflects that object's current OSVersion.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class OSVersionAdapter : IOSVer
    {
      public ProcessEnvironment adminEnvironment;

      public OSVersionAdapter(ProcessEnvironment adminEnvironment)
      {
        this.adminEnvironment=adminEnvironment;
      }

      public int MajorVersion
      {
        get
        {
          return adminEnvironment.OSVersion.MajorVersion;
        }
      }

      public int MinorVersion
      {
        get
        {
          return adminEnvironment.OSVersion.MinorVersion;
        }
      }

      public string Name
      {
        get
        {
          return adminEnvironment.OSVersion.Name;
        }
      }
    }

    [Serializable]
    internal class NonNullServiceFilter : FSharpFunc<HostedServiceDetails, bool>
    {
      internal NonNullServiceFilter()
      {
      }

      /// <summary>
      /// Keeps only non-null entries, so later steps may read ServiceDetails without checking the
      /// entry itself for null.
      /// </summary>
      public override bool Invoke(HostedServiceDetails h)
      {
        return !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<object>(h, null);
      }
    }

    [Serializable]
    internal class GroupNameFilter : FSharpFunc<HostedServiceDetails, bool>
    {
      public string groupName;

      internal GroupNameFilter(string groupName)
      {
        this.groupName = groupName;
      }

      public override bool Invoke(HostedServiceDetails h)
      {
        // string.Equals here is ordinal and case-sensitive. Two null group names compare equal, so
        // all services without a group name form one group.
        return string.Equals(h.ServiceDetails.GroupName, this.groupName);
      }
    }

    internal class HostingGroupMapper : FSharpFunc<Tuple<string, string>, IHostingGroup>
    {
      public IHostAdminAll adminClient;
      public HostedServiceDetails[] hostedAll;

      internal HostingGroupMapper(IHostAdminAll adminClient, HostedServiceDetails[] hostedAll)
      {
        this.adminClient = adminClient;
        this.hostedAll = hostedAll;
      }

      /// <summary>
      /// Only the group name is used and the admin URL in Item2 is ignored, so a group gathers its
      /// members from every URL in hostedAll.
      /// </summary>
      public override IHostingGroup Invoke(Tuple<string, string> tupledArg)
      {
        string groupName = tupledArg.Item1;
        HostedServiceDetails[] svcs = ArrayModule.Filter<HostedServiceDetails>(new IHostServerOps.GroupNameFilter(groupName), hostedAll);
        return IHostingGroupOps.create(adminClient, groupName, svcs);
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class HostServer : IHostServer
    {
      public IHostAdminAll adminClient;
      public IProcessEnvironment env;

      public HostServer(IHostAdminAll adminClient, IProcessEnvironment env)
      {
        this.adminClient = adminClient;
        this.env = env;
      }

      public IProcessEnvironment Environment
      {
        get
        {
          return this.env;
        }
      }

      public IEnumerable<IHostingGroup> GetHostedServices()
      {
        // GetAllHostedServices is called on each invocation, so every call works on a new snapshot
        // of what the host reports.
        HostedServiceDetails[] hosted = ArrayModule.Filter<HostedServiceDetails>(new IHostServerOps.NonNullServiceFilter(), this.adminClient.GetAllHostedServices());
        FSharpFunc<Tuple<string, string>, IHostingGroup> mapper = new IHostServerOps.HostingGroupMapper(this.adminClient, hosted);
        Tuple<string, string>[] groups = new Tuple<string, string>[hosted.Length];
        for (int i = 0; i < hosted.Length; i++)
          groups[i] = new Tuple<string, string>(hosted[i].ServiceDetails.GroupName, hosted[i].HostAdminUrl);
        // Distinct works on the group name, as the mapper picks members by name. If A runs at u1
        // and u2 and B at u1, two groups result, and the A group holds both A services. The result
        // is lazy, so the mapper runs again on each enumeration.
        return SeqModule.Map<Tuple<string, string>, IHostingGroup>(mapper, SeqModule.DistinctBy<Tuple<string, string>, string>(FSharpFunc<Tuple<string, string>, string>.FromConverter(g => g.Item1), SeqModule.OfArray<Tuple<string, string>>(groups)));
      }
    }
  }
}
