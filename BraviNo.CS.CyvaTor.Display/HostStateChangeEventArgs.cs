/*
 * Carries a service's details with its previous and new host state. All three values are set once
 * in the constructor.
 */
using System;
using BraviNo.FS.CyvaTor.Entities;

namespace BraviNo.CS.CyvaTor.Display
{
    public class HostStateChangeEventArgs : EventArgs
    {
        public ServiceDetails Service { get; private set; }
        public HostState PreviousState { get; private set; }
        public HostState NewState { get; private set; }

        public HostStateChangeEventArgs(ServiceDetails svc, HostState prev, HostState next)
        {
            Service = svc;
            PreviousState = prev;
            NewState = next;
        }
    }
}
