using System;
using System.Threading;

namespace BraviNo.CS.CyvaTor.Common
{
    /// <summary>
    /// Runs f on its own background thread: Start begins it; Result begins it if need be and waits for its value.
    /// An exception of f is traced and ends only its thread, whose Result is then default(T).
    /// </summary>
    public class ThreadExecute<T>
    {
        readonly Thread thread;
        bool started;
        T result;

        public ThreadExecute(Func<T> f)
        {
            thread = new Thread(() => { try { result = f(); } catch (Exception e) { System.Diagnostics.Trace.TraceError(e.ToString()); } }) { IsBackground = true };
        }

        public void Start()
        {
            lock (thread)
            {
                if (!started) thread.Start();
                started = true;
            }
        }

        public T Result
        {
            get
            {
                Start();
                thread.Join();
                return result;
            }
        }
    }
}
