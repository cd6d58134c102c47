/*
 * Forwards trace records to an inner XmlWriterTraceListener on one file and rolls that file by
 * size. Each trace call first checks the listener's Filter. Do then, under one lock, opens the
 * writer if needed, writes, flushes and compares the file length with maxSizeinMB; once the limit
 * is reached, the file is closed and renamed with a timestamp, and renamed files beyond
 * maxTraceCount are deleted, oldest first. The next write opens a fresh file at the original path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>
    /// A trace listener writing XML trace records (the XmlWriterTraceListener format) to the file initializeData.
    /// When the file passes maxSizeinMB (default 100) it is renamed to name_yyyyMMddHHmmssfff.ext and a new file
    /// begins; at most maxTraceCount (default 10) renamed files are kept. Rolled files are not compressed.
    /// </summary>
    public class RollingXmlZipTrace : TraceListener
    {
        /// <summary>
        /// Made absolute at construction, so later changes of the current directory do not move the
        /// file.
        /// </summary>
        readonly string path;
        readonly object sync = new object();
        /// <summary>
        /// Null until the first write, and again after each roll or Close; only used under sync.
        /// </summary>
        XmlWriterTraceListener inner;

        public RollingXmlZipTrace(string initializeData)
        {
            // The trace config template writes Windows separators ("{Path}\{SvcName}_tracelog.svclog").
            path = Path.GetFullPath(initializeData.Replace('\\', Path.DirectorySeparatorChar));
        }

        protected override string[] GetSupportedAttributes()
        {
            // Only attributes listed here may appear on the listener element in configuration;
            // others raise a configuration error.
            return new[] { "maxSizeinMB", "maxTraceCount" };
        }

        int Setting(string name, int dflt)
        {
            int v;
            // Missing, non-numeric, zero or negative values give dflt; the attribute is read on
            // every check, not cached.
            return int.TryParse(Attributes[name], out v) && v > 0 ? v : dflt;
        }

        /// <summary>Runs write on the current file's writer (opened on first use, as the config sets options after construction), then rolls if due.</summary>
        void Do(Action<XmlWriterTraceListener> write)
        {
            lock (sync)
            {
                if (inner == null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // TraceOutputOptions is copied when the file opens, so a later change applies
                    // from the next open.
                    inner = new XmlWriterTraceListener(path) { TraceOutputOptions = TraceOutputOptions };
                }
                write(inner);
                inner.Flush();
                // Flushed bytes are counted. With the default 100 the limit is 104857600 bytes;
                // the long factors keep large settings from overflowing int.
                if (new FileInfo(path).Length < Setting("maxSizeinMB", 100) * 1024L * 1024L) return;
                // Closing first releases the file so it can be moved.
                inner.Close();
                inner = null;
                string dir = Path.GetDirectoryName(path), stem = Path.GetFileNameWithoutExtension(path), ext = Path.GetExtension(path);
                File.Move(path, Path.Combine(dir, stem + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ext));
                // The timestamp runs from year to millisecond, so descending name order is newest
                // first; Skip keeps the newest maxTraceCount files, so with 10 the eleventh and
                // older are deleted.
                foreach (string old in Directory.GetFiles(dir, stem + "_*" + ext).OrderByDescending(f => f).Skip(Setting("maxTraceCount", 10)))
                    File.Delete(old);
            }
        }

        bool Passes(TraceEventCache cache, string source, TraceEventType type, int id,
            string message = null, object[] args = null, object data1 = null, object[] data = null)
        {
            // No filter lets every record through; each overload passes only its own arguments,
            // and the rest stay null.
            return Filter == null || Filter.ShouldTrace(cache, source, type, id, message, args, data1, data);
        }

        public override void Write(string message)
        {
            // Write and WriteLine carry no event type, so they bypass Filter.
            Do(w => w.Write(message));
        }

        public override void WriteLine(string message)
        {
            Do(w => w.WriteLine(message));
        }

        public override void TraceData(TraceEventCache cache, string source, TraceEventType type, int id, object data)
        {
            if (Passes(cache, source, type, id, data1: data)) Do(w => w.TraceData(cache, source, type, id, data));
        }

        public override void TraceData(TraceEventCache cache, string source, TraceEventType type, int id, params object[] data)
        {
            if (Passes(cache, source, type, id, data: data)) Do(w => w.TraceData(cache, source, type, id, data));
        }

        public override void TraceEvent(TraceEventCache cache, string source, TraceEventType type, int id, string message)
        {
            if (Passes(cache, source, type, id, message)) Do(w => w.TraceEvent(cache, source, type, id, message));
        }

        public override void TraceEvent(TraceEventCache cache, string source, TraceEventType type, int id, string format, params object[] args)
        {
            if (Passes(cache, source, type, id, format, args)) Do(w => w.TraceEvent(cache, source, type, id, format, args));
        }

        public override void TraceTransfer(TraceEventCache cache, string source, int id, string message, Guid relatedActivityId)
        {
            if (Passes(cache, source, TraceEventType.Transfer, id, message)) Do(w => w.TraceTransfer(cache, source, id, message, relatedActivityId));
        }

        public override void Flush()
        {
            lock (sync)
            {
                if (inner != null) inner.Flush();
            }
        }

        public override void Close()
        {
            lock (sync)
            {
                if (inner != null) inner.Close();
                // Clearing inner lets a later write open the file again.
                inner = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
