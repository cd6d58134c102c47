/*
 * Turns raw HostedServiceDetails into hosted-service objects for one hosting group. create only
 * stores the admin client, the group name and the service array. The Members getter of
 * HostingGroup converts every stored detail each time it is read, through CreateHostedService.
 * That method maps endpoints, credentials and the remaining service fields into
 * IHostedServiceOps.create.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using BraviNo.FS.CyvaTor.Interfaces;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.FS.CyvaTor.Plugins
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class IHostingGroupOps
  {
    internal static IHostedService CreateHostedService(IHostAdminAll adminClient, HostedServiceDetails svc)
    {
      EndPoint[] epArr = svc.ServiceDetails.Endpoints;
      // A null endpoint array raises ArgumentNullException with parameter name "array" before any
      // conversion. An empty array yields a service with no endpoints.
      if (epArr == null)
        throw new ArgumentNullException("array");
      IEndPoint[] endPoints = new IEndPoint[epArr.Length];
      for (int i = 0; i < epArr.Length; i++)
        endPoints[i] = IEndpointOps.create(epArr[i].Name, epArr[i].BindingTypeName, epArr[i].Contract, epArr[i].Address);
      IProcessCredentials credentials = IProcessCredentialsOps.create(svc.ServiceDetails.HostProcessIdentity.Username, svc.ServiceDetails.HostProcessIdentity.Password, svc.ServiceDetails.HostProcessIdentity.Domain);
      HostState state = svc.ServiceDetails.HostState;
      // new Uri throws when HostAdminUrl is null or not a valid absolute URI, so one bad entry
      // makes the whole Members read fail.
      return IHostedServiceOps.create(adminClient, new Uri(svc.HostAdminUrl), endPoints, state, svc.ServiceDetails.Path, svc.ServiceDetails.Contract, svc.ServiceDetails.ServiceName, svc.ServiceDetails.ServiceFullName, svc.ServiceDetails.ServiceVersion, svc.ServiceDetails.ConfigFile, svc.ServiceDetails.DateHosted, svc.ServiceDetails.ProcessEnvironment.ProcessID, credentials, svc.ServiceDetails.Repository, svc.ServiceDetails.UniqueID, svc.ServiceDetails.RuntimeVersion);
    }

    public static IHostingGroup create(IHostAdminAll adminClient, string groupName, HostedServiceDetails[] services)
    {
      return new IHostingGroupOps.HostingGroup(adminClient, groupName, services);
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class HostingGroup : IHostingGroup
    {
      public IHostAdminAll adminClient;
      public string groupName;
      public HostedServiceDetails[] services;

      public HostingGroup(IHostAdminAll adminClient, string groupName, HostedServiceDetails[] services)
      {
        this.adminClient = adminClient;
        this.groupName = groupName;
        this.services =services;
      }

      public string Name
      {
        get
        {
          return this.groupName;
        }
      }

      /// <summary>
      /// Builds new IHostedService objects on each access, so a caller that reads Members twice
      /// gets distinct instances. An empty services array yields an empty sequence.
      /// </summary>
      public IEnumerable<IHostedService> Members
      {
        get
        {
          if (this.services == null)
            throw new ArgumentNullException("array");
          IHostedService[] members = new IHostedService[this.services.Length];
          for (int i = 0; i < this.services.Length; i++)
            members[i] = IHostingGroupOps.CreateHostedService(this.adminClient, this.services[i]);
          return SeqModule.OfArray<IHostedService>(members);
        }
      }
    }
  }
}
