using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using BraviNo.FS.CyvaTor.Plugins;
using System.Collections.Specialized;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class MexForAllPlugin : IServiceHostPlugin {
    public MexForAllPlugin() {
    }

    void IServiceHostPlugin.Setup(IMatchedService matched, NameValueCollection settings) {
    }

    void IServiceHostPlugin.Close() {
    }
    ServiceHost IServiceHostPlugin.CreateHost() {
      return null;
    }
    /// <summary>
    /// Adds metadata publishing to a plain ServiceHost. Returns false for a WebServiceHost or a
    /// host with no base addresses, since endpoints with relative addresses need a base address to
    /// resolve against.
    /// </summary>
    bool IServiceHostPlugin.AddCustomBehavior(ServiceHost host) {
      if (host as WebServiceHost != null) {
        return false;
      } else {
        if ((host.BaseAddresses.Count > 0)) {
          // Looks for any endpoint already exposing IMetadataExchange; if one exists, no extra
          // endpoints are added.
          FSharpOption<ServiceEndpoint> ep = ListModule.TryFind<ServiceEndpoint>(
            new MexSupport.MexHelpers.EndpointIsMexFilter(),
            SeqModule.ToList<ServiceEndpoint>(new MexSupport.MexHelpers.EndpointSequence(host, null, null, 0, null)));
          FSharpOption<ServiceMetadataBehavior> behavior;
          ServiceMetadataBehavior smb = host.Description.Behaviors.Find<ServiceMetadataBehavior>();
          if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ServiceMetadataBehavior>(smb, null)) {
            behavior = null;
          } else {
            behavior = FSharpOption<ServiceMetadataBehavior>.Some(smb);
          }
          // Ensures a ServiceMetadataBehavior is present before registering endpoints, because
          // MexUriRegistrar sets its HttpGetEnabled and HttpsGetEnabled flags.
          if (behavior == null) {
            smb = new ServiceMetadataBehavior();
            host.Description.Behaviors.Add(smb);
          } 
          if (ep == null) {
            // Adds one endpoint per base address, so two base addresses with the same scheme would
            // both add an endpoint under the same relative name.
            ListModule.Iterate<Uri>(
              new MexSupport.MexHelpers.MexUriRegistrar(host),
              SeqModule.ToList<Uri>(new MexSupport.MexHelpers.BaseAddressSequence(host, null, null, 0, null)));
          }
          return true;
        } else {
          return false;
        }
      }
    }
  }
}
