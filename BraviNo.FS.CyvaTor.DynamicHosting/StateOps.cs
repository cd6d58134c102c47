/*
 * Maps WCF communication states to the host's own state values.
 */
using System.ServiceModel;
using System.Runtime.CompilerServices;
using BraviNo.FS.CyvaTor;

namespace BraviNo.FS.CyvaTor.DynamicHosting
{
  public static class StateOps
  {
    public static Entities.HostState convertCommState(CommunicationState state)
    {
      switch (state)
      {
        // Both Created and Opening map to Open, so a host that has not finished opening reads as
        // Open; any value outside the listed states maps to Invalid.
        case CommunicationState.Created:
          return Entities.HostState.Open;
        case CommunicationState.Opening:
          return Entities.HostState.Open;
        case CommunicationState.Opened:
          return Entities.HostState.Opened;
        case CommunicationState.Closing:
          return Entities.HostState.Closing;
        case CommunicationState.Closed:
          return Entities.HostState.Closed;
        case CommunicationState.Faulted:
          return Entities.HostState.Faulted;
        default:
          return Entities.HostState.Invalid;
      }
    }
  }
}
