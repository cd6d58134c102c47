using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;

namespace BraviNo.FS.CyvaTor.Common
{
    /// <summary>A queue of actions run in order by its worker threads; tasks may be added before or after Start.</summary>
    public interface IQueuedTasks
    {
        void Start();
        /// <summary>Queues the task; None is ignored.</summary>
        void AddTask(FSharpOption<FSharpFunc<Unit, Unit>> task);
        /// <summary>Takes no more tasks; the queued ones still run. wait: return only when they have.</summary>
        void Shutdown(bool wait);
        /// <summary>Drops the queued tasks and aborts the running ones.</summary>
        void Abort();
    }

    public static class QueuedTasks
    {
        /// <summary>
        /// A queue with the given number of workers (at least one). oneShot marks a queue shut down right after
        /// use; the queue behaves the same either way. Workers are background threads, since long-lived queues
        /// run endless loops (the process monitor) that must not keep a process alive.
        /// </summary>
        public static IQueuedTasks queue(int workers, bool oneShot)
        {
            return new TaskQueue(Math.Max(1, workers));
        }

        sealed class TaskQueue : IQueuedTasks
        {
            readonly BlockingCollection<FSharpFunc<Unit, Unit>> tasks = new BlockingCollection<FSharpFunc<Unit, Unit>>();
            readonly Thread[] workers;
            bool started;

            internal TaskQueue(int n)
            {
                workers = Enumerable.Range(0, n).Select(_ => new Thread(Work) { IsBackground = true, Name = "QueuedTasks" }).ToArray();
            }

            public void Start()
            {
                lock (workers)
                {
                    if (started) return;
                    started = true;
                    foreach (var t in workers) t.Start();
                }
            }

            public void AddTask(FSharpOption<FSharpFunc<Unit, Unit>> task)
            {
                if (task != null) tasks.Add(task.Value);
            }

            public void Shutdown(bool wait)
            {
                tasks.CompleteAdding();
                lock (workers)
                {
                    if (!wait || !started) return;
                }
                foreach (var t in workers)
                    if (t != Thread.CurrentThread) t.Join();
            }

            public void Abort()
            {
                tasks.CompleteAdding();
                FSharpFunc<Unit, Unit> dropped;
                while (tasks.TryTake(out dropped)) { }
                lock (workers)
                {
                    if (!started) return;
                }
                foreach (var t in workers)
                    if (t.IsAlive && t != Thread.CurrentThread) t.Abort();
            }

            void Work()
            {
                foreach (var task in tasks.GetConsumingEnumerable())
                {
                    try
                    {
                        task.Invoke(null);
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        // One failing task must not end the worker (nor, unhandled, the process).
                        Trace.TraceError("Queued task failed: " + e);
                    }
                }
            }
        }
    }
}
