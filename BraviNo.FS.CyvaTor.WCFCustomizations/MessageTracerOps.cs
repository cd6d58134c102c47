using System;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  /// <summary>
  /// Defines Message Trace operation.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class MessageTracerOps {
    /// <summary>
    /// Dispatch inspector that writes one table row per incoming request and one per outgoing
    /// reply, in the table named for the matched service, capped at maxRows rows.
    /// </summary>
    [Serializable]
    internal sealed class MessageTracer
      : global::System.ServiceModel.Dispatcher.IDispatchMessageInspector {
      public global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc;
      public global::System.Collections.Generic.Dictionary<string, string> operationsMap;
      public int maxRows;

      public MessageTracer(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        global::System.Collections.Generic.Dictionary<string, string> operationsMap,
        int maxRows) {
        this.matchedSvc = matchedSvc;
        this.operationsMap = operationsMap;
        this.maxRows = maxRows;
      }

      public object AfterReceiveRequest(
        ref global::System.ServiceModel.Channels.Message request,
        global::System.ServiceModel.IClientChannel channel,
        global::System.ServiceModel.InstanceContext instanceContext) {
        // The request's To address is read before the body is consumed, and only the request row
        // stores it.
        var capture11 = request.Headers.To.ToString();
        bool tmp71;
        var m = request.Headers.Action;
        // A null Action skips the map lookup, because Dictionary.ContainsKey throws on a null key.
        if (string.Equals(m, null)) {
          tmp71 = false;
        }
        else {
          tmp71 = operationsMap.ContainsKey(request.Headers.Action);
        }
        Tuple<string, string> tmp8;
        if (tmp71) {
          // A mapped Action yields a pair of the mapped name and the raw Action; any other message
          // falls back to deriving both from headers and properties.
          tmp8 = new Tuple<string, string>(operationsMap[request.Headers.Action], request.Headers.Action);
        } else {
          tmp8 = global::BraviNo.FS.CyvaTor.Common.WCFUtils.getMethodFromMessage(request.Headers, request.Properties, "Request");
        }
        var tmp9 = tmp8;
        m = tmp9.Item1;
        var capture16 = tmp9.Item2;
        var tmp101 = request.Headers.MessageId;
        string tmp102;
        if (tmp101 != null) {
          tmp102 = tmp101.ToString();
        }
        else {
          // Without a MessageId a fresh Guid stands in, so the request row and the later reply row
          // still share one id through the correlation state.
          tmp102 = Guid.NewGuid().ToString();
        }
        var capture17 = tmp102;
        // The request is passed by ref because reading it into a string can replace the message
        // that continues down the channel.
        FSharpOption<string> tmp151 = global::BraviNo.FS.CyvaTor.Common.WCFUtils.getMessageAsString(ref request);
        string tmp152;
        if (tmp151 != null) {
          tmp152 = tmp151.Value;
        }
        else {
          // A body that cannot be read is stored as the literal "<empty/>" rather than null.
          tmp152 = "<empty/>";
        }
        var capture18 = tmp152;
        var capture19 = capture11;
        var capture20 = capture16;
        var tmp11 = global::BraviNo.FS.CyvaTor.DataAccess.MessageInspector.MessageInspectorTableOps.getInstance.Invoke(
          new Tuple<string, string, string>(
            global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.DbProvider.Value,
            global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.TSqlConstring.Value,
            global::BraviNo.FS.CyvaTor.Common.Utils.getTableName(matchedSvc.ServiceName)));
        // Here the flag is true, marking this row as the request side. The reply side passes
        // false.
        tmp11.InsertRow(
          this.maxRows,
          capture17,
          global::System.Diagnostics.Process.GetCurrentProcess().Id,
          capture18,
          capture20,
          capture19,
          true,
          m);
        // The id and operation name travel to BeforeSendReply as the correlation state so that the
        // reply row can be paired with this request.
        var tmp12 = new CorrelationState(capture17, m);
        return tmp12;
      }

      public void BeforeSendReply(
        ref global::System.ServiceModel.Channels.Message reply,
        object correlationState) {
        // A one-way operation has no reply to record.
        if (reply == null) {
          return;
        }
        // This cast assumes the state always comes from AfterReceiveRequest, which only ever
        // returns a CorrelationState.
        var tmp7 = ((CorrelationState)correlationState);
        var capture8 = tmp7.methodName;
        Tuple<string, string> tmp8;
        var m = reply.Headers.RelatesTo;
        // When the reply carries RelatesTo, that value becomes the pairing id and the reply Action
        // is stored. Otherwise the id saved with the request is used and the action is left empty.
        if (m != null) {
          tmp8 = new Tuple<string, string>(reply.Headers.Action, m.ToString());
        }
        else {
          tmp8 = new Tuple<string, string>("", tmp7.id);
        }
        var tmp9 = tmp8;
        var capture9 = tmp9.Item2;
        var capture10 = tmp9.Item1;
        // The body is read the same way as the request body, and the same "<empty/>" placeholder
        // is used when it cannot be read.
        FSharpOption<string> tmp1011 = global::BraviNo.FS.CyvaTor.Common.WCFUtils.getMessageAsString(ref reply);
        string tmp1022;
        if (tmp1011 != null) {
          tmp1022 = tmp1011.Value;
        } else {
          tmp1022 = "<empty/>";
        }
        var capture11 = tmp1022;
        var tmp10 = global::BraviNo.FS.CyvaTor.DataAccess.MessageInspector.MessageInspectorTableOps.getInstance.Invoke(new Tuple<string, string, string>(
          global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.DbProvider.Value,
          global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.TSqlConstring.Value,
          global::BraviNo.FS.CyvaTor.Common.Utils.getTableName(matchedSvc.ServiceName)));
        // Reply rows store an empty To address and the operation name carried over from the
        // request.
        tmp10.InsertRow(
          this.maxRows,
          capture9,
          global::System.Diagnostics.Process.GetCurrentProcess().Id,
          capture11,
          capture10,
          "",
          false,
          capture8);
      }
    }
    /// <summary>
    /// Endpoint behavior that adds a MessageTracer to the endpoint's dispatch runtime. It has no
    /// client-side or binding effect.
    /// </summary>
    [Serializable]
    internal sealed class MessageTracerBehavior
      : global::System.ServiceModel.Description.IEndpointBehavior {
      public global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc;
      public global::System.Collections.Specialized.NameValueCollection cfg;
      public global::System.Collections.Generic.Dictionary<string, string> operationsMap;

      public MessageTracerBehavior(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        global::System.Collections.Specialized.NameValueCollection cfg,
        global::System.Collections.Generic.Dictionary<string, string> operationsMap) {
        this.matchedSvc = matchedSvc;
        this.cfg = cfg;
        this.operationsMap = operationsMap;
      }

      public void AddBindingParameters(
        global::System.ServiceModel.Description.ServiceEndpoint endpoint,
        global::System.ServiceModel.Channels.BindingParameterCollection
          bindingParameters) {
      }

      public void ApplyClientBehavior(
        global::System.ServiceModel.Description.ServiceEndpoint endpoint,
        global::System.ServiceModel.Dispatcher.ClientRuntime clientRuntime) {
      }

      public void ApplyDispatchBehavior(
        global::System.ServiceModel.Description.ServiceEndpoint endpoint,
        global::System.ServiceModel.Dispatcher.EndpointDispatcher
          endpointDispatcher) {
        var capture11 =
          global::BraviNo.FS.CyvaTor.WCFCustomizations.MessageTracerOps.messageInspector(
            this.matchedSvc, this.cfg, this.operationsMap);
        endpointDispatcher.DispatchRuntime.MessageInspectors.Add(capture11);
      }

      public void Validate(
        global::System.ServiceModel.Description.ServiceEndpoint endpoint) {
      }
    }

    public static global::System.ServiceModel.Dispatcher.IDispatchMessageInspector
      messageInspector(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        global::System.Collections.Specialized.NameValueCollection cfg,
        global::System.Collections.Generic.Dictionary<string, string> operationsMap) {
      // A missing "maxRows" value converts to 0, but a value that is not numeric throws
      // FormatException when the behavior is applied.
      var maxRows = System.Convert.ToInt32(cfg["maxRows"]);
      var tmp1 = new global::BraviNo.FS.CyvaTor.WCFCustomizations.MessageTracerOps.MessageTracer(matchedSvc, operationsMap, maxRows);
      return tmp1;
    }

    public static global::System.ServiceModel.Description.IEndpointBehavior
      messageBehavior(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        global::System.Collections.Specialized.NameValueCollection cfg,
        global::System.Collections.Generic.Dictionary<string, string> operationsMap) {
      var tmp1 = new global::BraviNo.FS.CyvaTor.WCFCustomizations.MessageTracerOps.MessageTracerBehavior(matchedSvc, cfg, operationsMap);
      return tmp1;
    }
  }
}
