namespace Bootstrap {
    internal static class Startup {
        internal static readonly Microsoft.FSharp.Core.FSharpFunc<string, string> TimestampFormatter;
        internal static readonly BraviNo.FS.CyvaTor.Interfaces.IWriter PrimaryWriter;
        internal static readonly BraviNo.FS.CyvaTor.Interfaces.IWriter SecondaryWriter;
        internal static readonly Microsoft.FSharp.Collections.FSharpList<BraviNo.FS.CyvaTor.Interfaces.IWriter> DefaultWriters;
        internal static int InitTrigger;
        static Startup() {
            // The application logger is created lazily: the factory runs only on first access of
            // the instance, not here.
            BraviNo.FS.CyvaTor.DataAccess.Logger.AppLogger._instance = Microsoft.FSharp.Control.LazyExtensions.Create<BraviNo.FS.CyvaTor.DataAccess.Logger.AppLogger>(new BraviNo.FS.CyvaTor.DataAccess.Logger.AppLoggerFactory());
            BraviNo.FS.CyvaTor.DataAccess.Logger.AppLogger.InitializationState = 2;
            // The start time is captured once at type initialization and fixed into the formatter
            // for the life of the process.
            TimestampFormatter = new BraviNo.FS.CyvaTor.DataAccess.Logger.DateFormatter(System.DateTime.Now);
            PrimaryWriter = new BraviNo.FS.CyvaTor.DataAccess.Logger.TraceWriter();
            SecondaryWriter = new BraviNo.FS.CyvaTor.DataAccess.Logger.NullWriter();
            // The default writer list holds only the diagnostics trace writer.
            DefaultWriters = Microsoft.FSharp.Collections.FSharpList<BraviNo.FS.CyvaTor.Interfaces.IWriter>.Cons(BraviNo.FS.CyvaTor.DataAccess.Logger.diagnosticsTraceWriter, Microsoft.FSharp.Collections.FSharpList<BraviNo.FS.CyvaTor.Interfaces.IWriter>.Empty);
        }
    }
}
