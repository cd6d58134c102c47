/*
 * Tests whether a TCP port can be bound on all IPv4 interfaces by starting a listener and stopping
 * it at once; callers use the shared tcp instance or their own ITcpPort.
 */
using System.Net;
using System.Net.Sockets;

namespace BraviNo.FS.CyvaTor.Common
{
    public interface ITcpPort
    {
        bool IsAvailable(int port);
    }

    public static class TcpPortOps
    {
        /// <summary>A port is available when a listener can bind it at this moment.</summary>
        sealed class TcpPort : ITcpPort
        {
            public bool IsAvailable(int port)
            {
                var listener = new TcpListener(IPAddress.Any, port);
                try
                {
                    // Start throws SocketException when the port is taken; finally stops the
                    // listener either way.
                    listener.Start();
                    return true;
                }
                catch (SocketException) { return false; }
                finally { listener.Stop(); }
            }
        }

        public static readonly ITcpPort tcp = new TcpPort();
    }
}
