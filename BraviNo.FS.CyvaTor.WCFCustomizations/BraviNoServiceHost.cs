using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class BraviNoServiceHost : ServiceHost {
    public BraviNoServiceHost() {
      this._createMexEndpt = false;
    }
    
    public bool _createMexEndpt = false;
    /// <summary>
    /// With no base addresses, any endpoints added must use absolute addresses.
    /// </summary>
    public BraviNoServiceHost(bool createMexEndpt, Type svctype)
      :base(svctype, new Uri[] {}) {
        _createMexEndpt = createMexEndpt;
    }

    public BraviNoServiceHost(bool createMexEndpt, Type svctype, Uri[] baseAddresses)
        : base(svctype, baseAddresses)
    {
        _createMexEndpt = createMexEndpt;
    }

    /// <summary>
    /// Runs the base opening first so the description and configured behaviors are complete before
    /// metadata endpoints are added.
    /// </summary>
    protected override void OnOpening() {
      base.OnOpening();
      if (_createMexEndpt) {
        FSharpOption<ServiceMetadataBehavior> behavior;
        ServiceMetadataBehavior smb = this.Description.Behaviors.Find<ServiceMetadataBehavior>();
        // The metadata behavior may be absent; it is passed along as an option so the enumerator
        // can tell the two cases apart.
        if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ServiceMetadataBehavior>(smb, null)) {
          behavior = null;
        } else {
          behavior = FSharpOption<ServiceMetadataBehavior>.Some(smb);
        }
        // Materialises the base-address pairs into a list before adding endpoints, so the
        // enumeration is done before the host's description is changed.
        ListModule.Iterate<Tuple<Uri, FSharpOption<ServiceMetadataBehavior>>>(
          new MexSupport.MetadataEndpointOps.MexEndpointAdder(this),
          SeqModule.ToList<Tuple<Uri, FSharpOption<ServiceMetadataBehavior>>>(
            new MexSupport.MetadataEndpointOps.BaseAddressEnumerator(this, behavior)));
        return;
      }
    }
  }
}
