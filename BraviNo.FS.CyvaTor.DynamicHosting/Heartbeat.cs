/*
 * Builds a 10-second auto-resetting timer whose Elapsed events go to a HostTickHandler; nothing
 * fires until Start is called, and Stop pauses it.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
    [Serializable]
    public class Heartbeat
    {
        internal Timer timer = null;

        public Heartbeat()
        {
            var tmr = new Timer(10000);
            tmr.AutoReset = true;
            // The handler gets the same timer it is attached to, and receives only the event args.
            var tickHandler = new Bootstrap.TimerBindings.HostTickHandler(tmr);
            tmr.Elapsed += (sender, args) => tickHandler.Invoke(args);

            timer = tmr;
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }
    }
}
