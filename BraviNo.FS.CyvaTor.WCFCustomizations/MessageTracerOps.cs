/*
 * Traces each request and reply handled by a WCF endpoint into a database table named after the
 * matched service. messageBehavior creates a MessageTracerBehavior. When the endpoint is opened,
 * that behavior calls messageInspector, which parses "maxRows" and installs a MessageTracer on the
 * dispatch runtime. For every incoming request, AfterReceiveRequest stores a row flagged true and
 * returns a CorrelationState holding the row id and method name. WCF hands that state back to
 * BeforeSendReply, which stores the matching reply row flagged false. The reply row carries the
 * same id when the reply's RelatesTo header echoes the request's MessageId.
 */
using System;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  /// <summary>
  /// Defines Message Trace operation.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class MessageTracerOps {
    /// <summary>
    /// Message inspector that writes request and reply bodies to the service's trace table.
    /// </summary>
    [Serializable]
    internal sealed class MessageTracer
      : global::System.ServiceModel.Dispatcher.IDispatchMessageInspector {
      public global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc;
      /// <summary>
      /// Maps a SOAP action string to a method name, used before falling back to deriving the name
      /// from the message.
      /// </summary>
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

      /// <summary>
      /// Example: with operationsMap {"urn:Svc/Op" → "Op"} and that action on the request, names
      /// becomes ("Op", "urn:Svc/Op"). An unknown or null action goes to getMethodFromMessage
      /// instead.
      /// </summary>
      public object AfterReceiveRequest(
        ref global::System.ServiceModel.Channels.Message request,
        global::System.ServiceModel.IClientChannel channel,
        global::System.ServiceModel.InstanceContext instanceContext) {
        var toUrl = request.Headers.To.ToString();
        bool isMapped;
        var headerAction = request.Headers.Action;
        // A null action cannot be a dictionary key, so it is treated as unmapped rather than
        // passed to ContainsKey.
        if (string.Equals(headerAction, null)) {
          isMapped = false;
        }
        else {
          isMapped = operationsMap.ContainsKey(request.Headers.Action);
        }
        Tuple<string, string> names;
        if (isMapped) {
          names = new Tuple<string, string>(operationsMap[request.Headers.Action], request.Headers.Action);
        } else {
          names = global::BraviNo.FS.CyvaTor.Common.WCFUtils.getMethodFromMessage(request.Headers, request.Properties, "Request");
        }
        var methodName = names.Item1;
        var action = names.Item2;
        var messageId = request.Headers.MessageId;
        string id;
        // Requests without a MessageId get a fresh GUID, so every request row still has an id for
        // its reply to share.
        if (messageId != null) {
          id = messageId.ToString();
        }
        else {
          id = Guid.NewGuid().ToString();
        }
        // The request is passed by ref, so the helper can replace the message the dispatcher
        // continues with. A None result (null option) is stored as the "<empty/>" placeholder.
        FSharpOption<string> text = global::BraviNo.FS.CyvaTor.Common.WCFUtils.getMessageAsString(ref request);
        string msgAsXml;
        if (text != null) {
          msgAsXml = text.Value;
        }
        else {
          msgAsXml = "<empty/>";
        }
        var dal = global::BraviNo.FS.CyvaTor.DataAccess.MessageInspector.MessageInspectorTableOps.getInstance.Invoke(
          new Tuple<string, string, string>(
            global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.DbProvider.Value,
            global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.TSqlConstring.Value,
            global::BraviNo.FS.CyvaTor.Common.Utils.getTableName(matchedSvc.ServiceName)));
        // The true flag marks this row as a request; replies are written with false and an empty
        // target URL.
        dal.InsertRow(
          this.maxRows,
          id,
          global::System.Diagnostics.Process.GetCurrentProcess().Id,
          msgAsXml,
          action,
          toUrl,
          true,
          methodName);
        // This object comes back as correlationState in BeforeSendReply for the same request.
        return new CorrelationState(id, methodName);
      }

      public void BeforeSendReply(
        ref global::System.ServiceModel.Channels.Message reply,
        object correlationState) {
        // A one-way operation has no reply to record.
        if (reply == null) {
          return;
        }
        // The cast relies on AfterReceiveRequest having returned a CorrelationState for this
        // request.
        var cs = (CorrelationState)correlationState;
        var methodName = cs.methodName;
        Tuple<string, string> actionAndId;
        var relatesTo = reply.Headers.RelatesTo;
        // With RelatesTo present, the reply's own action is stored and RelatesTo is used as the
        // id. Otherwise the action is left empty and the request's id is reused, so request and
        // reply rows stay linked.
        if (relatesTo != null) {
          actionAndId = new Tuple<string, string>(reply.Headers.Action, relatesTo.ToString());
        }
        else {
          actionAndId = new Tuple<string, string>("", cs.id);
        }
        var id = actionAndId.Item2;
        var action = actionAndId.Item1;
        FSharpOption<string> text = global::BraviNo.FS.CyvaTor.Common.WCFUtils.getMessageAsString(ref reply);
        string msgAsXml;
        if (text != null) {
          msgAsXml = text.Value;
        } else {
          msgAsXml = "<empty/>";
        }
        var dal = global::BraviNo.FS.CyvaTor.DataAccess.MessageInspector.MessageInspectorTableOps.getInstance.Invoke(new Tuple<string, string, string>(
          global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.DbProvider.Value,
          global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.TSqlConstring.Value,
          global::BraviNo.FS.CyvaTor.Common.Utils.getTableName(matchedSvc.ServiceName)));
        dal.InsertRow(
          this.maxRows,
          id,
          global::System.Diagnostics.Process.GetCurrentProcess().Id,
          msgAsXml,
          action,
          "",
          false,
          methodName);
      }
    }
    /// <summary>
    /// Endpoint behavior whose only work is installing a MessageTracer when the dispatcher is
    /// built.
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
        // Each endpoint this behavior is applied to gets its own tracer instance, parsed from the
        // same configuration.
        var inspector =
          global::BraviNo.FS.CyvaTor.WCFCustomizations.MessageTracerOps.messageInspector(
            this.matchedSvc, this.cfg, this.operationsMap);
        endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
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
      // As with the error logger, a missing "maxRows" becomes 0 and non-numeric text throws
      // FormatException.
      var maxRows = System.Convert.ToInt32(cfg["maxRows"]);
      return new MessageTracer(matchedSvc, operationsMap, maxRows);
    }

    /// <summary>
    /// Factory returning the behavior as the interface; the configuration is parsed later, when
    /// dispatch behavior is applied.
    /// </summary>
    public static global::System.ServiceModel.Description.IEndpointBehavior
      messageBehavior(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        global::System.Collections.Specialized.NameValueCollection cfg,
        global::System.Collections.Generic.Dictionary<string, string> operationsMap) {
      return new MessageTracerBehavior(matchedSvc, cfg, operationsMap);
    }
  }
}
