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
      return new ServiceHost[] {((ServiceHost)null)}[0];
    }
    /// <summary>
    /// Adds metadata publishing to a plain ServiceHost. Returns false for a WebServiceHost or a
    /// host with no base addresses, since endpoints with relative addresses need a base address to
    /// resolve against.
    /// </summary>
    bool IServiceHostPlugin.AddCustomBehavior(ServiceHost h) {
      if (h as WebServiceHost != null) {
        return false;
      } else {
        ServiceHost h2 = h;
        if ((h2.BaseAddresses.Count > 0)) {
          // Looks for any endpoint already exposing IMetadataExchange; if one exists, no extra
          // endpoints are added.
          FSharpOption<ServiceEndpoint> ep = ListModule.TryFind<ServiceEndpoint>(
            new MexSupport.MexHelpers.EndpointIsMexFilter(),
            SeqModule.ToList<ServiceEndpoint>(new MexSupport.MexHelpers.MetadataEndpointSequence(h2, null, null, 0, null)));
          FSharpOption<ServiceMetadataBehavior> ob;
          ServiceMetadataBehavior smb = h2.Description.Behaviors.Find<ServiceMetadataBehavior>();
          FSharpOption<ServiceMetadataBehavior>  o;
          if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ServiceMetadataBehavior>(smb, null)) {
            o = null;
          } else {
            o =  FSharpOption<ServiceMetadataBehavior>.Some(smb);
          }
          ob =  o;
          // Ensures a ServiceMetadataBehavior is present before registering endpoints, because
          // MexUriRegistrar sets its HttpGetEnabled and HttpsGetEnabled flags.
          if (ob == null) {
            smb = new ServiceMetadataBehavior();
            h2.Description.Behaviors.Add(smb);
          } 
          if (ep == null) {
            // Adds one endpoint per base address, so two base addresses with the same scheme would
            // both add an endpoint under the same relative name.
            ListModule.Iterate<Uri>(
              new MexSupport.MexHelpers.MexUriRegistrar(h2),
              SeqModule.ToList<Uri>(new MexSupport.MexHelpers.BaseAddressSequence(h2, null, null, 0, null)));
          }
          return true;
        } else {
          return false;
        }
      }
    }
  }
}
