/*
 * Sets up the process-wide pieces the hosting layer reaches through static holders: one shared
 * domain manager, an F# closure that points logging at a database writer, the WCF trace
 * configuration text, and a process monitor. The monitor path runs from ProcessMonitorClosure,
 * specialized to any result type, to ProcessMonitorFunc, whose Invoke enters RunMonitor and keeps
 * writing process statistics to database tables.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;

namespace Bootstrap
{
  internal static class DomainManagerHolder
  {
    /// <summary>
    /// Created once, on first access to this class; DomainManager.domainMgr returns it, so every
    /// caller shares the same AppDomainManagerImpl.
    /// </summary>
    internal static readonly IAppDomainManager Instance = new DomainManager.AppDomainManagerImpl();
  }

  internal static class DatabaseSetupHolder
  {
    [Serializable]
    internal class DatabaseSetupAction : FSharpFunc<Unit, Unit>
    {
      private readonly string dbProv;
      private readonly string tsqlConstring;

      internal DatabaseSetupAction(string dbProv, string tsqlConstring)
      {
        this.dbProv = dbProv;
        this.tsqlConstring = tsqlConstring;
      }

      /// <summary>
      /// Points the shared Logger at a database log writer tagged with the fixed process name
      /// wcfhost.exe and the current process id, using the provider and connection string captured
      /// at construction. Returns null because F# represents the unit value as null.
      /// </summary>
      public override Unit Invoke(Unit unit)
      {
        Logger.setup(DbLogWriter.writer("wcfhost.exe", dbProv, tsqlConstring, Process.GetCurrentProcess().Id));
        return null;
      }
    }
  }

  internal static class TraceConfigHolder
  {
    internal static readonly string TraceConfigXml;
    internal static readonly Type RollingTraceType;

    static TraceConfigHolder()
    {
      // Must be assigned before the next statement: WCFConfigTraceOps.RollingTraceType reads this
      // field back, and during this static constructor it would still be null.
      RollingTraceType = typeof(RollingXmlZipTrace);
      // The listener type placeholder is filled with the assembly-qualified name of
      // RollingXmlZipTrace, while {Path} and {SvcName} stay in the text.
      TraceConfigXml = "\r\n                <system.diagnostics>\r\n                <sources>\r\n                  <source name=\"System.ServiceModel\" switchValue=\"Verbose,ActivityTracing\"\r\n                    propagateActivity=\"true\">\r\n                    <listeners>\r\n                      <add type=\"System.Diagnostics.DefaultTraceListener\" name=\"Default\">\r\n                        <filter type=\"\" />\r\n                      </add>\r\n                      <add name=\"ServiceModelTraceListener\">\r\n                        <filter type=\"\" />\r\n                      </add>\r\n                    </listeners>\r\n                  </source>\r\n                </sources>\r\n                <sharedListeners>\r\n                  <add initializeData=\"{Path}\\{SvcName}_tracelog.svclog\"\r\n                    type=\"{RollingXmlZipTrace}\"\r\n                    name=\"ServiceModelTraceListener\" traceOutputOptions=\"Timestamp\"  maxSizeinMB=\"100\" maxTraceCount=\"10\">\r\n                    <filter type=\"\" />\r\n                  </add>\r\n                </sharedListeners>\r\n                <trace autoflush=\"true\" />\r\n                </system.diagnostics>"
        .Replace("{RollingXmlZipTrace}", WCFConfigTraceOps.RollingTraceType.AssemblyQualifiedName);
    }
  }

  internal static class ProcessMonitor
  {
    static ProcessMonitor()
    {
      // Runs once before ProcessMonitor is first used and installs a lazy HostProcessInfo, so the
      // factory builds the instance only when it is first requested.
      HostProcessInfo._instance = LazyExtensions.Create<HostProcessInfo>(new HostProcessInfoFactory());
    }

    /// <summary>
    /// Never returns, because the loop has no exit other than an exception, which is why the result
    /// type T can be anything; the unit argument is not read.
    /// </summary>
    internal static T RunMonitor<T>(HostProcessInfo info, string tsqlConString, string dbProviderName, Unit unit)
    {
      while (true)
      {
        Logger.logDebug("Process monitor running...");
        // ToArray copies the table names at the start of each pass, so a name added during a pass
        // is first used in the next pass.
        foreach (string tableName in info.tableNames.ToArray())
        {
          var table = BraviNo.FS.CyvaTor.DataAccess.ProcessStatistics.ProcessStatisticsTableOps.getInstance.Invoke(
            new Tuple<string, string, string>(dbProviderName, tsqlConString, tableName));
          Tuple<string, int, double, double> procInfo = Utils.getCurProcessInfo();
          // Item4 is divided by 1024 before storing, so 2048 is written as 2.0; each table gets
          // its own fresh sample, and 720 is passed unchanged on every insert.
          table.Insert(720, procInfo.Item2, procInfo.Item3, procInfo.Item4 / 1024d);
        }
        Thread.Sleep(5000);
      }
    }

    [Serializable]
    internal class HostProcessInfoFactory : FSharpFunc<Unit, HostProcessInfo>
    {
      internal HostProcessInfoFactory()
      {
      }

      public override HostProcessInfo Invoke(Unit unit)
      {
        return new HostProcessInfo();
      }
    }

    [Serializable]
    internal class ProcessMonitorClosure : FSharpTypeFunc
    {
      private readonly HostProcessInfo info;
      private readonly string tsqlConString;
      private readonly string dbProviderName;

      internal ProcessMonitorClosure(HostProcessInfo info, string tsqlConString, string dbProviderName)
      {
        this.info = info;
        this.tsqlConString = tsqlConString;
        this.dbProviderName = dbProviderName;
      }

      /// <summary>
      /// Each type instantiation gets a new ProcessMonitorFunc&lt;T&gt; carrying the same captured
      /// info and connection settings.
      /// </summary>
      public override object Specialize<T>()
      {
        return new ProcessMonitorFunc<T>(info, tsqlConString, dbProviderName, this);
      }
    }

    [Serializable]
    internal class ProcessMonitorFunc<T> : FSharpFunc<Unit, T>
    {
      private readonly HostProcessInfo info;
      private readonly string tsqlConString;
      private readonly string dbProviderName;
      private readonly FSharpTypeFunc typeFunc;

      internal ProcessMonitorFunc(HostProcessInfo info, string tsqlConString, string dbProviderName, FSharpTypeFunc typeFunc)
      {
        this.info = info;
        this.tsqlConString = tsqlConString;
        this.dbProviderName = dbProviderName;
        this.typeFunc = typeFunc;
      }

      public override T Invoke(Unit unit)
      {
        return RunMonitor<T>(info, tsqlConString, dbProviderName, unit);
      }
    }
  }
}
