using Microsoft.FSharp.Core;
using System;
using System.ServiceModel;
using BraviNo.FS.CyvaTor.Plugins;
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
      return null;
    }
    /// <summary>
    /// Always leaves exactly one error-logger behavior on the host built from this plugin's current
    /// service and settings; any existing one is removed first because a behavior collection holds
    /// at most one instance per type.
    /// </summary>
    bool IServiceHostPlugin.AddCustomBehavior(ServiceHost host) {
       ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior behavior;
      if ((host.Description.Behaviors.Find<ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior>() != null)) {
        host.Description.Behaviors.Remove(typeof(ErrorLoggerOps.CyvaTorErrorLoggerServiceBehavior));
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
}
