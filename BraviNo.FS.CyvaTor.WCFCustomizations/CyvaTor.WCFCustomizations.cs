using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using System;
using System.Xml.Schema;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.ServiceModel.Web;
using BraviNo.FS.CyvaTor.Plugins;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class ErrorLoggerPlugin : IServiceHostPlugin {
    public ErrorLoggerPlugin() {
        this.matchedService = new BraviNo.FS.CyvaTor.Common.Readonly<BraviNo.FS.CyvaTor.Plugins.IMatchedService>();
        this._settings = new BraviNo.FS.CyvaTor.Common.Readonly<System.Collections.Specialized.NameValueCollection>();
    }
    
    internal BraviNo.FS.CyvaTor.Common.Readonly<BraviNo.FS.CyvaTor.Plugins.IMatchedService> matchedService;
    
    internal BraviNo.FS.CyvaTor.Common.Readonly<System.Collections.Specialized.NameValueCollection> _settings;
    void IServiceHostPlugin.Setup(IMatchedService matched, NameValueCollection settings) {
      this.matchedService.SetOnce(matched);
      this._settings.SetOnce(settings);
    }

    void IServiceHostPlugin.Close() {
    }
    /// <summary>
    /// Returns null: this plugin only adds behaviors to a host built elsewhere and never builds one
    /// itself.
    /// </summary>
    ServiceHost IServiceHostPlugin.CreateHost() {
      return new ServiceHost[] {((ServiceHost)null)}[0];
    }
    /// <summary>
    /// Always leaves exactly one error-logger behavior on the host built from this plugin's current
    /// service and settings; any existing one is removed first because a behavior collection holds
    /// at most one instance per type.
    /// </summary>
    bool IServiceHostPlugin.AddCustomBehavior(ServiceHost host) {
        bool result;
       ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior behavior;
      if ((host.Description.Behaviors.Find<ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior>() != null)) {
        result =  host.Description.Behaviors.Remove(typeof(ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior));
        behavior = new ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior(this.matchedService.Value, this._settings.Value);
        host.Description.Behaviors.Add(behavior);
      }
      else {
        behavior = new ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior(this.matchedService.Value, this._settings.Value);
        host.Description.Behaviors.Add(behavior);
      }
      // Returns true whether or not a behavior was replaced.
      return true;
    }
  }
  
  
  
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class CorrelationState {
    public CorrelationState(string id, string methodName) {
      this.id = id;
      this.methodName = methodName;
    }
    
    internal string methodName;
    
    internal string id;
  }
  
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class WsdlFlatr : IEndpointBehavior, IWsdlExportExtension {
    public WsdlFlatr()
       {
    }
    
    /// <summary>
    /// Starts pruning at index 0; returns the count the pruner reports.
    /// </summary>
    public int RemoveXsdImports(XmlSchema schema) {
      return MexSupport.XmlSchemaImportPruner.RemoveSchemaImports(schema, 0);
    }

    void IWsdlExportExtension.ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context) {
      foreach (XmlSchema schema in exporter.GeneratedXmlSchemas.Schemas()) {
        this.RemoveXsdImports(schema);
      }
    }

    void IWsdlExportExtension.ExportContract(WsdlExporter exporter, WsdlContractConversionContext context) {
    }

    void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {
    }

    void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {
    }

    void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) {
    }

    void IEndpointBehavior.Validate(ServiceEndpoint endpoint) {
    }
  }
  
  
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class TracedCall {
    /// <summary>
    /// svcTime is held as a double; its unit is not fixed by this class.
    /// </summary>
    public TracedCall(double svcTime, string request, string response, bool isFault) {
      this.svcTime = svcTime;
      this.request = request;
      this.response = response;
      this.isFault = isFault;
    }
    
    internal double svcTime;
    
    internal string response;
    
    internal string request;
    
    internal bool isFault;
  }
  
  
  
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class TracingOperationBehavior : IOperationBehavior {
    public TracingOperationBehavior(FSharpFunc<IOperationInvoker, IOperationInvoker> f_createInvoker) {
      this.f_createInvoker = f_createInvoker;
    }
    
    internal FSharpFunc<IOperationInvoker, IOperationInvoker> f_createInvoker;

    void IOperationBehavior.ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation d) {
      d.Invoker = this.f_createInvoker.Invoke(d.Invoker);
    }

    void IOperationBehavior.AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) {
    }

    void IOperationBehavior.ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) {
    }

    void IOperationBehavior.Validate(OperationDescription operationDescription) {
    }
  }
  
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
        ServiceMetadataBehavior behavior1 = this.Description.Behaviors.Find<ServiceMetadataBehavior>();
        FSharpOption<ServiceMetadataBehavior> option;
        // The metadata behavior may be absent; it is passed along as an option so the enumerator
        // can tell the two cases apart.
        if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ServiceMetadataBehavior>(behavior1, null)) {
          option = null;
        } else {
          option = FSharpOption<ServiceMetadataBehavior>.Some(behavior1);
        }
        behavior = option;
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
  
  
  
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class MessageInspectorPlugin : IServiceHostPlugin {
    public MessageInspectorPlugin() {
        this.matchedService = new BraviNo.FS.CyvaTor.Common.Readonly<BraviNo.FS.CyvaTor.Plugins.IMatchedService>();
        this._settings = new BraviNo.FS.CyvaTor.Common.Readonly<System.Collections.Specialized.NameValueCollection>();
    }
    
    internal BraviNo.FS.CyvaTor.Common.Readonly<BraviNo.FS.CyvaTor.Plugins.IMatchedService> matchedService;
    
    internal BraviNo.FS.CyvaTor.Common.Readonly<System.Collections.Specialized.NameValueCollection> _settings;
    void IServiceHostPlugin.Setup(IMatchedService matched, NameValueCollection settings) {
      this.matchedService.SetOnce(matched);
      this._settings.SetOnce(settings);
    }

    void IServiceHostPlugin.Close() {
    }
    ServiceHost IServiceHostPlugin.CreateHost() {
      return new ServiceHost[] {((ServiceHost)null)}[0];
    }

    /// <summary>
    /// Adds the message-tracing behaviour to every endpoint, with the map from each operation's action to its name.
    /// </summary>
    bool IServiceHostPlugin.AddCustomBehavior(ServiceHost host) {
      foreach (ServiceEndpoint endpoint in host.Description.Endpoints) {
        var map = new Dictionary<string, string>();
        foreach (OperationDescription op in endpoint.Contract.Operations) {
          map[op.Messages[0].Action] = op.Name;
        }
        endpoint.Behaviors.Add(MessageTracerOps.messageBehavior(this.matchedService.Value, this._settings.Value, map));
      }
      return true;
    }
  }
  
  
  
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class MessageStatisticsPlugin : IServiceHostPlugin {
    public MessageStatisticsPlugin() {
        this.matchedService = new BraviNo.FS.CyvaTor.Common.Readonly<BraviNo.FS.CyvaTor.Plugins.IMatchedService>();
        this._settings = new BraviNo.FS.CyvaTor.Common.Readonly<System.Collections.Specialized.NameValueCollection>();
    }
    
    internal BraviNo.FS.CyvaTor.Common.Readonly<BraviNo.FS.CyvaTor.Plugins.IMatchedService> matchedService;
    
    internal BraviNo.FS.CyvaTor.Common.Readonly<System.Collections.Specialized.NameValueCollection> _settings;
    void IServiceHostPlugin.Setup(IMatchedService matched, NameValueCollection settings) {
      this.matchedService.SetOnce(matched);
      this._settings.SetOnce(settings);
    }

    void IServiceHostPlugin.Close() {
    }
    ServiceHost IServiceHostPlugin.CreateHost() {
      return new ServiceHost[] {((ServiceHost)null)}[0];
    }

    /// <summary>
    /// Adds the message-statistics behaviour to every endpoint, with the map from each operation's action to its name.
    /// </summary>
    bool IServiceHostPlugin.AddCustomBehavior(ServiceHost host) {
      foreach (ServiceEndpoint endpoint in host.Description.Endpoints) {
        var map = new Dictionary<string, string>();
        foreach (OperationDescription op in endpoint.Contract.Operations) {
          map[op.Messages[0].Action] = op.Name;
        }
        endpoint.Behaviors.Add(MessageStatisticsOps.messageBehavior(this.matchedService.Value, this._settings.Value, map));
      }
      return true;
    }
  }
  
  
  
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

namespace MexSupport {
  internal static class MexHelpers {
    [Serializable]
    internal class EndpointIsMexFilter : FSharpFunc<ServiceEndpoint, bool> {
      internal EndpointIsMexFilter() {
      }

      public override bool Invoke(ServiceEndpoint ep) {
        // Matches on the contract type itself, so an endpoint counts as metadata exchange whatever
        // its binding or address.
        return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Type>(ep.Contract.ContractType, typeof(IMetadataExchange));
      }
    }

    internal sealed class MetadataEndpointSequence : GeneratedSequenceBase<ServiceEndpoint> {
      public ServiceHost host;
      public ServiceEndpoint endpoint;
      public IEnumerator<ServiceEndpoint> @enum;
      public int state;
      public ServiceEndpoint current;

      public MetadataEndpointSequence(ServiceHost host, ServiceEndpoint endpoint, IEnumerator<ServiceEndpoint> @enum, int state, ServiceEndpoint current) {
        this.host = host;
        this.endpoint = endpoint;
        this.@enum = @enum;
        this.state = state;
        this.current = current;
      }

      public override int GenerateNext(ref IEnumerable<ServiceEndpoint> next) {
        // State 4 means finished: later calls yield nothing and the enumerator has already been
        // disposed.
        if (state == 4) {
          current = null;
          return 0;
        }
        // State 2 with no pending item falls through to finish; state 3 resumes after the last
        // yielded endpoint; any other state starts a fresh enumeration over the host's current
        // endpoints.
        if (state != 2) {
          if (state == 3) {
            endpoint = null;
          } else {
            @enum = host.Description.Endpoints.GetEnumerator();
            state = 2;
          }
          if (@enum.MoveNext()) {
            endpoint = @enum.Current;
            state = 3;
            current = endpoint;
            return 1;
          }
        }
        // Reached when the endpoints run out, or from state 2 when nothing was yielded; disposes
        // the enumerator once and clears it so Close does not dispose it again.
        state = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ServiceEndpoint>>(@enum);
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close() {
        // States 1 and 4 hold no live enumerator, so only the other states dispose it here.
        if (state != 1 && state != 4) {
          state = 4;
          LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<ServiceEndpoint>>(@enum);
        }
        state = 4;
        current = null;
      }

      public override bool CheckClose {
        get { return state != 1 && state != 4; }
      }

      public override ServiceEndpoint LastGenerated {
        get { return current; }
      }

      /// <summary>
      /// Each enumeration starts again from state 0 over the same host, so the endpoint list is
      /// re-read each time rather than replayed.
      /// </summary>
      public override IEnumerator<ServiceEndpoint> GetFreshEnumerator() {
        return new MetadataEndpointSequence(host, null, null, 0, null);
      }
    }

    internal class MexUriRegistrar : FSharpFunc<Uri, Unit> {
      public ServiceHost host;

      internal MexUriRegistrar(ServiceHost host) {
        this.host = host;
      }

      /// <summary>
      /// Adds one metadata-exchange endpoint whose binding matches the base address scheme. Expects
      /// a ServiceMetadataBehavior already on the host; MexForAllPlugin adds one before calling
      /// this.
      /// </summary>
      public override Unit Invoke(Uri uri2) {
        string scheme = uri2.Scheme;
        ServiceMetadataBehavior smb = host.Description.Behaviors.Find<ServiceMetadataBehavior>();
        // Http and https also turn on metadata GET for that scheme besides the exchange endpoint.
        if (string.Equals(scheme, Uri.UriSchemeHttp)) {
          smb.HttpGetEnabled = true;
          host.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexHttpBinding(), "mexHttp").Name = "auto-mexHttp";
          return null;
        }
        if (string.Equals(scheme, Uri.UriSchemeHttps)) {
          smb.HttpsGetEnabled = true;
          host.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexHttpsBinding(), "mexHttps").Name = "auto-mexHttps";
          return null;
        }
        if (string.Equals(scheme, Uri.UriSchemeNetTcp)) {
          host.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexTcpBinding(), "mexTcp").Name = "auto-mexTcp";
          return null;
        }
        if (string.Equals(scheme, Uri.UriSchemeNetPipe)) {
          host.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexNamedPipeBinding(), "mexIPC").Name = "auto-mexIPC";
          return null;
        }
        // Schemes other than http, https, net.tcp and net.pipe get no endpoint; only a debug line
        // is logged and no error is raised.
        BraviNo.FS.CyvaTor.DataAccess.Logger.logDebug("was not able to match any Uri.Scheme");
        return null;
      }
    }

    internal sealed class BaseAddressSequence : GeneratedSequenceBase<Uri> {
      public ServiceHost host;
      public Uri baseAddress;
      public IEnumerator<Uri> @enum;
      public int state;
      public Uri current;

      public BaseAddressSequence(ServiceHost host, Uri baseAddress, IEnumerator<Uri> @enum, int state, Uri current) {
        this.host = host;
        this.baseAddress = baseAddress;
        this.@enum = @enum;
        this.state = state;
        this.current = current;
      }

      /// <summary>
      /// Same state machine as MetadataEndpointSequence, walking the host's base addresses instead
      /// of its endpoints.
      /// </summary>
      public override int GenerateNext(ref IEnumerable<Uri> next) {
        if (state == 4) {
          current = null;
          return 0;
        }
        if (state != 2) {
          if (state == 3) {
            baseAddress = null;
          } else {
            @enum = host.BaseAddresses.GetEnumerator();
            state = 2;
          }
          if (@enum.MoveNext()) {
            baseAddress = @enum.Current;
            state = 3;
            current = baseAddress;
            return 1;
          }
        }
        state = 4;
        LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Uri>>(@enum);
        @enum = null;
        current = null;
        return 0;
      }

      public override void Close() {
        if (state != 1 && state != 4) {
          state = 4;
          LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<Uri>>(@enum);
        }
        state = 4;
        current = null;
      }

      public override bool CheckClose {
        get { return state != 1 && state != 4; }
      }

      public override Uri LastGenerated {
        get { return current; }
      }

      public override IEnumerator<Uri> GetFreshEnumerator() {
        return new BaseAddressSequence(host, null, null, 0, null);
      }
    }
  }
}
