/*
 * Adapts a System.Timers.Timer to F# function objects so F# code can drive it. TimerSubscriber and
 * TimerUnsubscriber add or remove an ElapsedEventHandler, and ElapsedHandlerFactory builds that
 * handler from a curried callback through ElapsedHandlerBridge. HostTickHandler is such a callback
 * body: on each tick it runs HostHeartbeatUpdater over every host in HostCollection. Each
 * heartbeat update stretches the shared timer's interval and writes the host's state to the
 * current-services table.
 */
using System;
using System.Timers;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using BraviNo.FS.CyvaTor.DataAccess;
using BraviNo.FS.CyvaTor.DynamicHosting;
using BraviNo.FS.CyvaTor.Entities;
using BraviNo.FS.CyvaTor.Interfaces;

namespace Bootstrap
{
    internal static class TimerBindings
    {
        /// Attaches an elapsed handler to the timer
        internal class TimerSubscriber : FSharpFunc<ElapsedEventHandler, Unit>
        {
            public Timer timer;

            internal TimerSubscriber(Timer timer)
            {
                this.timer = timer;
            }

            public override Unit Invoke(ElapsedEventHandler eventDelegate)
            {
                // Subscribing the same delegate twice makes it fire twice per tick, so pair each
                // call with one TimerUnsubscriber call.
                timer.Elapsed += eventDelegate;
                // F# represents unit as null, so null is the only return value.
                return null;
            }
        }

        /// Detaches an elapsed handler from the timer
        internal class TimerUnsubscriber : FSharpFunc<ElapsedEventHandler, Unit>
        {
            public Timer timer;

            internal TimerUnsubscriber(Timer timer)
            {
                this.timer = timer;
            }

            public override Unit Invoke(ElapsedEventHandler eventDelegate)
            {
                timer.Elapsed -= eventDelegate;
                return null;
            }
        }

        /// Forwards a delegate call to a curried callback
        [Serializable]
        internal sealed class ElapsedHandlerBridge
        {
            public FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback;

            public ElapsedHandlerBridge(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, ElapsedEventArgs e)
            {
                // InvokeFast applies both curried arguments in one call, as sender then event
                // args.
                FSharpFunc<object, ElapsedEventArgs>.InvokeFast<Unit>(callback, sender, e);
            }
        }

        /// Wraps a curried callback in an ElapsedEventHandler
        [Serializable]
        internal class ElapsedHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>>, ElapsedEventHandler>
        {
            internal ElapsedHandlerFactory()
            {
            }

            public override ElapsedEventHandler Invoke(FSharpFunc<object, FSharpFunc<ElapsedEventArgs, Unit>> callback)
            {
                // The handler points at a fresh bridge each time, so unsubscribing needs this
                // exact returned delegate, not a second one built from the same callback.
                return new ElapsedEventHandler(new ElapsedHandlerBridge(callback).Invoke);
            }
        }

        /// Backs off the timer interval and records the heartbeat of a host
        internal class HostHeartbeatUpdater : FSharpFunc<IHostArtifact, Unit>
        {
            public Timer timer;

            internal HostHeartbeatUpdater(Timer timer)
            {
                this.timer = timer;
            }

            public override Unit Invoke(IHostArtifact host)
            {
                // The interval grows by 5000 per host, not per tick. Three hosts at 1000 give
                // 16000 after one tick. At 58000 it becomes 63000, and the next call caps it back
                // to 60000.
                timer.Interval =
                    timer.Interval < 60000.0
                        ? timer.Interval + 5000.0
                        : 60000.0;

                // A table instance is fetched for each host, using the provider and connection
                // string held by ServiceHostingContext.
                BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.Table curServices =
                    BraviNo.FS.CyvaTor.DataAccess.CurrentServicesTable.CurrentServiceTableOps.getInstance.Invoke(
                        new Tuple<string, string>(
                            ServiceHostingContext.Instance.DbProvider.Value,
                            ServiceHostingContext.Instance.TSqlConstring.Value));
                // The row is keyed by service type full name and host path. It is stamped with
                // local time, not UTC.
                curServices.UpdateServiceHeartbeat<HostState>(
                    host.ServiceHost.Value.Description.ServiceType.FullName,
                    host.Path,
                    StateOps.convertCommState(host.ServiceHost.Value.State),
                    DateTime.Now);
                return null;
            }
        }

        /// Updates the heartbeat of every known host on each tick
        internal class HostTickHandler : FSharpFunc<ElapsedEventArgs, Unit>
        {
            public Timer timer;

            internal HostTickHandler(Timer timer)
            {
                this.timer = timer;
            }

            public override Unit Invoke(ElapsedEventArgs args)
            {
                // One updater serves all hosts, so they all share and stretch the same timer.
                HostHeartbeatUpdater monitorHost = new HostHeartbeatUpdater(timer);
                HostCollection hosts = HostCollection.Instance;
                // The dictionary values are copied into an F# list before iterating.
                ListModule.Iterate<IHostArtifact>(monitorHost, SeqModule.ToList<IHostArtifact>(hosts._hosts.Values));
                return null;
            }
        }
    }
}
