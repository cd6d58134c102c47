/*
 * Edits a WCF configuration document for tracing and performance counters. setPerfCounters swaps
 * in a fresh diagnostics element built from a template, and CommentOutDiagnostics turns any
 * existing one into an XML comment; traceXml and RollingTraceType expose the trace settings built
 * in TraceConfigHolder.
 */
using System;
using System.Xml;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.Common;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public enum PerfCounterState { Off, ServiceOnly, All }

  public static partial class WCFConfigTraceOps
  {
    /// <summary>
    /// The {PerfCounterState} placeholder is replaced by Off, ServiceOnly or All, matching the enum
    /// member names.
    /// </summary>
    private const string DiagnosticsTemplate =
      "\r\n            <diagnostics performanceCounters=\"{PerfCounterState}\">\r\n                <messageLogging logEntireMessage=\"true\" logMalformedMessages=\"true\"\r\n                    logMessagesAtServiceLevel=\"true\" logMessagesAtTransportLevel=\"true\" />\r\n            </diagnostics>";

    internal static string traceXml
    {
      get
      {
        return Bootstrap.TraceConfigHolder.TraceConfigXml;
      }
    }

    internal static Type RollingTraceType
    {
      get
      {
        return Bootstrap.TraceConfigHolder.RollingTraceType;
      }
    }

    internal static void setPerfCounters(XmlDocument config, PerfCounterState stat)
    {
      XmlNodeList serviceModelNodes = config.GetElementsByTagName("system.serviceModel");
      if (serviceModelNodes.Count == 0)
      {
        throw new Exception("Configuration file is invalid. <system.ServiceModel> section is missing!");
      }
      XmlDocument diagnostics;
      // The new element is built before the document is touched, so an undefined enum value throws
      // and leaves config unchanged.
      switch (stat)
      {
        case PerfCounterState.Off:
          diagnostics = Utils.tryParseXml(DiagnosticsTemplate.Replace("{PerfCounterState}", "Off")).Value;
          break;
        case PerfCounterState.ServiceOnly:
          diagnostics = Utils.tryParseXml(DiagnosticsTemplate.Replace("{PerfCounterState}", "ServiceOnly")).Value;
          break;
        case PerfCounterState.All:
          diagnostics = Utils.tryParseXml(DiagnosticsTemplate.Replace("{PerfCounterState}", "All")).Value;
          break;
        default:
          throw new Exception("Invalid performance counter status!");
      }
      XmlNode serviceModel = serviceModelNodes[0];
      // Removing the old child first keeps a single diagnostics element; the new one then goes in
      // as the first child of the first system.serviceModel element, or is appended if that
      // element has no children.
      XmlNode existing = serviceModel.SelectSingleNode("diagnostics");
      if (existing != null)
      {
        serviceModel.RemoveChild(existing);
      }
      XmlNode firstChild = serviceModel.FirstChild;
      XmlNode imported = config.ImportNode(diagnostics.DocumentElement, true);
      serviceModel.InsertBefore(imported, firstChild);
    }

    internal static void CommentOutDiagnostics(XmlDocument config, Unit unit)
    {
      XmlNodeList serviceModelNodes = config.GetElementsByTagName("system.serviceModel");
      // The document must contain a system.serviceModel element: the indexer returns null for an
      // empty list, and the next call then throws NullReferenceException.
      XmlNode serviceModel = serviceModelNodes[0];
      XmlNode diagnostics = serviceModel.SelectSingleNode("diagnostics");
      if (diagnostics != null)
      {
        XmlComment comment = config.CreateComment(diagnostics.OuterXml);
        serviceModel.ReplaceChild(comment, diagnostics);
      }
    }
  }
}
