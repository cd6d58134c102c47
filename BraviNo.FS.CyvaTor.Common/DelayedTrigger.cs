using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>
    /// Collapses bursts of calls: Run(key, action) runs the last action given for key once no further Run
    /// with that key has come for a quiet period (a file copy raises several change events).
    /// </summary>
    public class DelayedTrigger
    {
        const int QuietMs = 2000;

        readonly Dictionary<string, Tuple<Timer, FSharpFunc<Unit, Unit>>> pending =
            new Dictionary<string, Tuple<Timer, FSharpFunc<Unit, Unit>>>();

        public void Run(string key, FSharpFunc<Unit, Unit> action)
        {
            lock (pending)
            {
                Tuple<Timer, FSharpFunc<Unit, Unit>> p;
                Timer timer = pending.TryGetValue(key, out p) ? p.Item1 : new Timer(Fire, key, Timeout.Infinite, Timeout.Infinite);
                pending[key] = Tuple.Create(timer, action);
                timer.Change(QuietMs, Timeout.Infinite);
            }
        }

        void Fire(object key)
        {
            Tuple<Timer, FSharpFunc<Unit, Unit>> p;
            lock (pending)
            {
                if (!pending.TryGetValue((string)key, out p)) return;
                pending.Remove((string)key);
            }
            p.Item1.Dispose();
            try
            {
                p.Item2.Invoke(null);
            }
            catch (Exception e)
            {
                // An exception in a timer callback would end the process.
                Trace.TraceError("Delayed action failed: " + e);
            }
        }
    }
}
