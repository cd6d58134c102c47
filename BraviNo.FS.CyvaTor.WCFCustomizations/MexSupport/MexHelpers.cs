using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Collections.Generic;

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

    internal sealed class EndpointSequence : GeneratedSequenceBase<ServiceEndpoint> {
      public ServiceHost host;
      public ServiceEndpoint endpoint;
      public IEnumerator<ServiceEndpoint> @enum;
      public int state;
      public ServiceEndpoint current;

      public EndpointSequence(ServiceHost host, ServiceEndpoint endpoint, IEnumerator<ServiceEndpoint> @enum, int state, ServiceEndpoint current) {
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
        return new EndpointSequence(host, null, null, 0, null);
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
      public override Unit Invoke(Uri uri) {
        string scheme = uri.Scheme;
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
      /// Same state machine as EndpointSequence, walking the host's base addresses instead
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
