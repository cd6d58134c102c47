/*
 * Records every unhandled exception from a WCF service as a row in a database table named after
 * that service. CyvaTorErrorLoggerServiceBehavior is the entry point: when the host applies it, it
 * calls errLogger, which reads "maxRows" from the configuration collection and builds one
 * ErrorLogHandler. That handler is then registered on each channel dispatcher of the host. The
 * handler only logs, and leaves fault generation and the rest of WCF's error handling unchanged.
 */
using System;
using System.Linq;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  /// <summary>
  /// Defines Error Logger operation.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class ErrorLoggerOps {
    /// <summary>
    /// Error handler that writes each exception it receives to the service's error table, capped by
    /// maxRows.
    /// </summary>
    [Serializable]
    internal sealed class ErrorLogHandler
      : global::System.ServiceModel.Dispatcher.IErrorHandler {
      public global::BraviNo.FS.CyvaTor.Plugins.IMatchedService
        matchedSvc;
      public int maxRows;

      public ErrorLogHandler(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        int maxRows) {
        this.matchedSvc = matchedSvc;
        this.maxRows = maxRows;
      }

      /// <summary>
      /// A data-access object is fetched on every call from the hosting context's provider and
      /// connection string, with the table name derived from the service name. Returning false
      /// reports the error as not handled, so WCF may still abort the session and instance context.
      /// </summary>
      public bool HandleError(global::System.Exception error) {
        var dal = global::BraviNo.FS.CyvaTor.DataAccess.ServiceError.ServiceErrorTableOps.getInstance.Invoke(new Tuple<string, string, string>(global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.DbProvider.Value, global::BraviNo.FS.CyvaTor.Entities.ServiceHostingContext.Instance.TSqlConstring.Value, global::BraviNo.FS.CyvaTor.Common.Utils.getTableName(matchedSvc.ServiceName)));
        dal.InsertRow(this.maxRows, global::System.Diagnostics.Process.GetCurrentProcess().Id, error);
        return false;
      }

      /// <summary>
      /// Left empty so the fault WCF builds by default goes back to the client unchanged.
      /// </summary>
      public void ProvideFault(
        global::System.Exception error,
        global::System.ServiceModel.Channels.MessageVersion version,
        ref global::System.ServiceModel.Channels.Message fault) {
      }
    }

    /// <summary>
    /// Convert.ToInt32 turns a missing "maxRows" entry (null) into 0 and throws FormatException on
    /// non-numeric text, so bad configuration fails here when the behavior is applied.
    /// </summary>
    public static global::System.ServiceModel.Dispatcher.IErrorHandler
      errLogger(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        global::System.Collections.Specialized.NameValueCollection cfg) {
      var maxRows = System.Convert.ToInt32(cfg["maxRows"]);
      return new ErrorLogHandler(matchedSvc, maxRows);
    }

    /// <summary>
    /// Service behavior that stores the matched service and its configuration until the host asks
    /// for dispatch behavior.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class CyvaTorErrorLoggerServiceBehavior
      : global::System.ServiceModel.Description.IServiceBehavior {
      internal global::BraviNo.FS.CyvaTor.Plugins.IMatchedService
        matchedSvc;
      internal global::System.Collections.Specialized.NameValueCollection cfg;

      public CyvaTorErrorLoggerServiceBehavior(
        global::BraviNo.FS.CyvaTor.Plugins.IMatchedService matchedSvc,
        global::System.Collections.Specialized.NameValueCollection cfg) {
        this.matchedSvc = matchedSvc;
        this.cfg = cfg;
      }

      void
        global::System.ServiceModel.Description.IServiceBehavior.ApplyDispatchBehavior(
          global::System.ServiceModel.Description.ServiceDescription description,
          global::System.ServiceModel.ServiceHostBase host) {
        // One handler instance is created and shared by all channel dispatchers of this host.
        var errhandler = ErrorLoggerOps.errLogger(this.matchedSvc, this.cfg);
        // ChannelDispatchers holds ChannelDispatcherBase items, so Cast narrows them to
        // ChannelDispatcher, which exposes ErrorHandlers; ToList copies them before the loop.
        var dispatchers = host.ChannelDispatchers
          .Cast<global::System.ServiceModel.Dispatcher.ChannelDispatcher>()
          .ToList();
        foreach (var dispatcher in dispatchers) {
          dispatcher.ErrorHandlers.Add(errhandler);
        }
      }

      void global::System.ServiceModel.Description.IServiceBehavior.AddBindingParameters(
          global::System.ServiceModel.Description.ServiceDescription description,
          global::System.ServiceModel.ServiceHostBase host,
          global::System.Collections.ObjectModel.Collection<global::System.ServiceModel.Description.ServiceEndpoint> endpoints,
          global::System.ServiceModel.Channels.BindingParameterCollection parameters) {
      }

      void global::System.ServiceModel.Description.IServiceBehavior.Validate(
          global::System.ServiceModel.Description.ServiceDescription description,
          global::System.ServiceModel.ServiceHostBase host) {
      }
    }
  }
}
