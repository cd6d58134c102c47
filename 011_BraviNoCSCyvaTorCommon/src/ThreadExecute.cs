using System;
using System.Threading;

namespace BraviNo.CS.CyvaTor.Common
{
    /// <summary>Runs f on its own background thread: Start begins it; Result begins it if need be and waits for its value.</summary>
    public class ThreadExecute<T>
    {
        readonly Thread thread;
        bool started;
        T result;

        public ThreadExecute(Func<T> f)
        {
            thread = new Thread(() => result = f()) { IsBackground = true };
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
