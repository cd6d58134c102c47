using Microsoft.FSharp.Core;
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class BraviNoServiceHostFactory : ServiceHostFactory {
    public BraviNoServiceHostFactory(bool createMexEP) {
      this.createMexEP = createMexEP;
    }
    
    /// <summary>
    /// The parameterless form, which the hosting environment needs, never adds metadata endpoints.
    /// </summary>
    public BraviNoServiceHostFactory()
      : this(false) {
    }
    /// <summary>
    /// Called by the hosting environment with the service type and the base addresses it derived;
    /// the mex flag comes from the factory constructor.
    /// </summary>
    protected override ServiceHost CreateServiceHost(Type ty, Uri[] baseAddresses) {
      return this.createHost(this.createMexEP, ty, baseAddresses);
    }
    [CompilationArgumentCounts(new int[] {
          1,
          1,
          1})]
    internal ServiceHost createHost(bool createMex, Type ty, Uri[] baseAddresses) {
      return new BraviNoServiceHost(createMex, ty, baseAddresses);
    }
    
    internal bool createMexEP;
  }
}
