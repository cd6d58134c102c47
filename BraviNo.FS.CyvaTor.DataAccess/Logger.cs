/*
 * Routes log messages from four level functions through a single AppLogger instance, created
 * lazily, to a list of IWriter objects. setup places the given database writer ahead of the
 * default writers taken from Startup and stores the combined list with SetOnce. Write passes the
 * message to every writer in list order. Debug messages are forwarded only when the "verbose" app
 * setting is exactly "true". Instance fails through FailStaticInit if it is read before
 * InitializationState reaches 2.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using Bootstrap;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using BraviNo.FS.CyvaTor.Common;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;

namespace BraviNo.FS.CyvaTor.DataAccess
{
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class Logger
  {
    [CompilationArgumentCounts(new int[] {1, 1})]
    internal static string format(DateTime dt, string msg)
    {
      // The placeholders are out of order: {0} is the time, {2} is the message and {1} is the
      // domain. So the time "9:05 AM", domain "App.exe" and message "started" give "cyvator: 9:05
      // AM-started, domain:App.exe". The time text depends on the current culture.
      return string.Format("cyvator: {0}-{2}, domain:{1}", dt.ToShortTimeString(), AppDomain.CurrentDomain.FriendlyName, msg);
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpFunc<string, string> formatWithDate
    {
      get
      {
        return Startup.TimestampFormatter;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static IWriter diagnosticsTraceWriter
    {
      get
      {
        return Startup.PrimaryWriter;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static IWriter diagnosticsDebugWriter
    {
      get
      {
        return Startup.SecondaryWriter;
      }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    internal static FSharpList<IWriter> defaultWriters
    {
      get
      {
        return Startup.DefaultWriters;
      }
    }

    public static void setup(IWriter dbWriter)
    {
      // The database writer goes first, so on each Write it receives the message before the
      // default writers do.
      FSharpList<IWriter> writers = Operators.op_Append<IWriter>(FSharpList<IWriter>.Cons(dbWriter, FSharpList<IWriter>.Empty), Logger.defaultWriters);
      // SetOnce returns a bool, as Setup shows, but the result is discarded here, so a repeated
      // call to setup gives no signal.
      Logger.AppLogger.Instance._writers.SetOnce(writers);
    }

    public static void logDebug(string msg) { Logger.AppLogger.Instance.Write(msg, LogLevel.Debug); }

    public static void logInfo(string msg) { Logger.AppLogger.Instance.Write(msg, LogLevel.Info); }

    public static void logWarn(string msg) { Logger.AppLogger.Instance.Write(msg, LogLevel.Warning); }

    public static void logError(string msg) { Logger.AppLogger.Instance.Write(msg, LogLevel.Error); }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public class AppLogger
    {
      internal Readonly<FSharpList<IWriter>> _writers;
      internal static Lazy<Logger.AppLogger> _instance;
      internal static int InitializationState;

      internal AppLogger()
      {
        this._writers = new Readonly<FSharpList<IWriter>>();
      }

      public static Logger.AppLogger Instance
      {
        get
        {
          // A value below 2 means static initialization has not finished, so access fails instead
          // of returning a logger that is not ready.
          if (InitializationState < 2)
            LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
          return _instance.Value;
        }
      }

      public bool Setup(FSharpList<IWriter> writers)
      {
        return this._writers.SetOnce(writers);
      }

      [CompilationArgumentCounts(new int[] {1, 1})]
      public void Write(string msg, LogLevel logLevel)
      {
        // Reads _writers.Value on every call and writes to the writers in list order.
        ListModule.Iterate<IWriter>(new LogWriteAction(msg, logLevel), this._writers.Value);
      }

      static AppLogger()
      {
        Startup.InitTrigger = 0;
      }
    }

    [Serializable]
    internal class AppLoggerFactory : FSharpFunc<Unit, Logger.AppLogger>
    {
      internal AppLoggerFactory()
      {
      }

      public override Logger.AppLogger Invoke(Unit unitVar0)
      {
        return new Logger.AppLogger();
      }
    }

    [Serializable]
    internal class LogWriteAction : FSharpFunc<IWriter, Unit>
    {
      public string msg;
      public LogLevel logLevel;

      internal LogWriteAction(string msg, LogLevel logLevel)
      {
        this.msg = msg;
        this.logLevel = logLevel;
      }

      public override Unit Invoke(IWriter w)
      {
        if (logLevel == LogLevel.Debug)
        {
          // The comparison is ordinal and case-sensitive, so "True" does not enable debug output
          // and a missing setting, which gives null, is treated as false. The setting is read
          // again for each writer and each message.
          if (string.Equals(ConfigurationManager.AppSettings["verbose"], "true"))
          {
            w.Write(msg, logLevel);
            return null;
          }
          return null;
        }
        w.Write(msg, logLevel);
        return null;
      }
    }

    [Serializable]
    internal class DateFormatter : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public DateTime dt;

      internal DateFormatter(DateTime dt)
      {
        this.dt = dt;
      }

      /// <summary>
      /// The date is fixed when the formatter is built, so a reused instance stamps every message
      /// with that same time.
      /// </summary>
      public override string Invoke(string msg)
      {
        return Logger.format(dt, msg);
      }
    }

    [Serializable]
    internal sealed class TraceWriter : IWriter
    {
      public TraceWriter()
      {
      }

      public void Write(string msg, LogLevel logLevel)
      {
        // The log level is ignored; every message goes to Trace with the formatting supplied by
        // Startup.
        Trace.WriteLine(Logger.formatWithDate.Invoke(msg));
      }
    }

    [Serializable]
    internal sealed class NullWriter : IWriter
    {
      public NullWriter()
      {
      }

      public void Write(string msg, LogLevel logLevel)
      {
      }
    }
  }
}
