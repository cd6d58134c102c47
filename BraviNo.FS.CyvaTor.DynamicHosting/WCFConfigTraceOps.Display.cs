using System.Xml;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  /// <summary>Switches WCF tracing and performance counters in a service configuration (the admin console's commands).</summary>
  public static partial class WCFConfigTraceOps
  {
    /// <summary>Puts the trace template, writing to path\svcName_tracelog.svclog, in place of any system.diagnostics section.</summary>
    public static void enableTracing(XmlDocument config, string path, string svcName)
    {
      disableTracing(config);
      XmlDocument trace = Utils.tryParseXml(traceXml.Replace("{Path}", path).Replace("{SvcName}", svcName)).Value;
      config.DocumentElement.AppendChild(config.ImportNode(trace.DocumentElement, true));
    }

    public static void disableTracing(XmlDocument config)
    {
      XmlNode diagnostics = config.DocumentElement.SelectSingleNode("system.diagnostics");
      if (diagnostics != null)
      {
        config.DocumentElement.RemoveChild(diagnostics);
      }
    }

    public static void enablePerfCounters_All(XmlDocument config)
    {
      setPerfCounters(config, PerfCounterState.All);
    }

    public static void enablePerfCounters_SvcOnly(XmlDocument config)
    {
      setPerfCounters(config, PerfCounterState.ServiceOnly);
    }

    public static void disablePerfCounters(XmlDocument config)
    {
      setPerfCounters(config, PerfCounterState.Off);
    }
  }
}
