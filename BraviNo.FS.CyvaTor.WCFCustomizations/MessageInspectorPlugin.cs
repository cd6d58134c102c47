/*
 * Server-side plugin that adds a tracing behaviour to every endpoint of an existing service host.
 * Setup keeps the matched service and settings in set-once holders. AddCustomBehavior later reads
 * both and passes them to MessageTracerOps.messageBehavior, together with a per-endpoint
 * action-to-name map. CreateHost returns null, so the plugin never builds its own host, and Close
 * does nothing.
 */
using Microsoft.FSharp.Core;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using BraviNo.FS.CyvaTor.Plugins;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace BraviNo.FS.CyvaTor.WCFCustomizations {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public class MessageInspectorPlugin : IServiceHostPlugin {
    public MessageInspectorPlugin() {
        // Both holders start empty and are filled by Setup.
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
      return null;
    }

    /// <summary>
    /// Adds the message-tracing behaviour to every endpoint, with the map from each operation's action to its name.
    /// </summary>
    bool IServiceHostPlugin.AddCustomBehavior(ServiceHost host) {
      foreach (ServiceEndpoint endpoint in host.Description.Endpoints) {
        var map = new Dictionary<string, string>();
        foreach (OperationDescription op in endpoint.Contract.Operations) {
          // Messages[0] is the operation's request message; if two operations share an action, the
          // indexer keeps the last operation's name.
          map[op.Messages[0].Action] = op.Name;
        }
        // One behaviour instance per endpoint, each with its own map, because endpoints can carry
        // different contracts.
        endpoint.Behaviors.Add(MessageTracerOps.messageBehavior(this.matchedService.Value, this._settings.Value, map));
      }
      // Always reports success, since no path here returns false.
      return true;
    }
  }
}
