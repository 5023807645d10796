using System;
using System.Net;
using System.Net.Sockets;

namespace AlroVex.NetworkLibrary.Common
{
    /// <summary>
    /// Helpers shared by the network components
    /// </summary>
    public static class NetComponentsHelper
    {
        /// <summary>
        /// Gets the IPv4 address of a host name or of address text
        /// </summary>
        public static IPAddress GetAddress(string host)
        {
            return Array.Find(Dns.GetHostAddresses(host), address => address.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
