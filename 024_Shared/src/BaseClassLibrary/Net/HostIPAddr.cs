using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Dazzle.BaseClassLibrary.Net
{
    public static class HostIPAddr
    {
        /// <summary>
        /// The local address this machine uses to reach the server of the given URL, or its first
        /// IPv4 address when there is no URL or the server cannot be resolved. Nothing is sent.
        /// </summary>
        public static string GetClientIPAddress(Uri serverUri = null)
        {
            try
            {
                if (serverUri != null)
                {
                    IPAddress server = Dns.GetHostAddresses(serverUri.Host).FirstOrDefault();
                    if (server != null)
                    {
                        using (Socket socket = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                        {
                            socket.Connect(server, serverUri.Port);
                            return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                        }
                    }
                }
                IPAddress local = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return local == null ? string.Empty : local.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
