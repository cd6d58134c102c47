/*
 * Keeps a lazily created process-wide HostProcessInfo that gathers repository names through
 * Monitor and, on Start, queues a monitoring closure built from itself and the connection
 * settings. DomainInitializer runs a database setup action on its own queue, then shuts that queue
 * down.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.Plugins;
using BraviNo.FS.CyvaTor.WCFCustomizations;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace BraviNo.FS.CyvaTor.DynamicHosting {
  [Serializable]
  public class HostProcessInfo {

    public static HostProcessInfo Instance {
      get { return _instance.Value; }
    }

    public IQueuedTasks Queue {
      get {
        // Every read of Queue builds and starts a new queue, so callers never share one.
        var tskq = QueuedTasks.queue(1, false);
        tskq.Start();
        return tskq;
      }
    }

    internal List<string> tableNames;

    internal static int InitStage;

    internal HostProcessInfo() {
      tableNames = new List<string>();
    }

    internal static Lazy<HostProcessInfo> _instance = Microsoft.FSharp.Control.LazyExtensions.Create<HostProcessInfo>(new Bootstrap.ProcessMonitor.HostProcessInfoFactory());

    public void Monitor(String repoName) {
      this.tableNames.Add(repoName);
    }

    public void Start(String dbProviderName, String tsqlConString) {
      Logger.logInfo("Process statistics monitor started.");
      // The closure receives this instance, which gives it access to the names added through
      // Monitor.
      var repeater = FSharpOption<FSharpFunc<Unit, Unit>>.Some((FSharpFunc<Unit, Unit>)new Bootstrap.ProcessMonitor.ProcessMonitorClosure(this, tsqlConString, dbProviderName).Specialize<Unit>());
      
      var tskq = QueuedTasks.queue(1, false);
      tskq.Start();                  //start the tasks queue
      tskq.AddTask(repeater);      //trigger the scanner
    }

  }

  [Serializable]
  public class DomainInitializer : MarshalByRefObject {

    public DomainInitializer() 
    { }

    public void Setup(String dbProv, String tsqlConstring) {
      var q = QueuedTasks.queue(1, true);
      q.Start();
      q.AddTask(FSharpOption<FSharpFunc<Unit, Unit>>.Some(new Bootstrap.DatabaseSetupHolder.DatabaseSetupAction(dbProv, tsqlConstring)));
      // Shutdown follows AddTask, so the setup action is already queued before the queue is
      // stopped.
      q.Shutdown(true);
    }

  }

}
