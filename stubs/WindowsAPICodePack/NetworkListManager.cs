// Stands in for Microsoft.WindowsAPICodePack.Net (the Network List Manager): one connection, connected to the
// internet when the machine has a working network interface.
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Microsoft.WindowsAPICodePack.Net
{
    public static class NetworkListManager
    {
        public static IEnumerable<NetworkConnection> GetNetworkConnections()
        {
            bool up = NetworkInterface.GetIsNetworkAvailable();
            yield return new NetworkConnection { Network = new Network { IsConnected = up, IsConnectedToInternet = up } };
        }
    }

    public class NetworkConnection
    {
        public Network Network { get; internal set; }
    }

    public class Network
    {
        public bool IsConnected { get; internal set; }
        public bool IsConnectedToInternet { get; internal set; }
    }
}
