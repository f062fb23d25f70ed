/*
 * Wraps a network interface, found by its id, for data binding, and reads its IPv4 address from
 * the operating system each time IpAddress is read. GetAdapters lists the interfaces that are up
 * and not loopback. GetAdapterForAddress asks the OS routing table which local address reaches a
 * destination, then matches that address against the same list. RefreshAddress raises change
 * notifications only when the address differs from the last one it saw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using RenvarelLib.Events;

namespace FenriRix.Utilities.Networking
{
    public class NetworkAdapterInfo : NotifyPropertyChanged
    {
        public string Id { get; }
        public string Name { get; }
        public string DisplayName => $@"{IpAddress} ({Name})";
        /// <summary>
        /// Not cached: each read enumerates all interfaces again, and IPv6 is never used as a
        /// fallback here.
        /// </summary>
        public string IpAddress => GetAdapterAddress(Id, false);

        // Cached Values
        private string _CachedIpAddress = null;

        public NetworkAdapterInfo(string id)
        {
            var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(a => a.Id == id);
            if (adapter != null)
            {
                Id = adapter.Id;
                Name = adapter.Name;
            }
            else
            {
                Id = id;
                Name = "Unknown Adapter";
            }
        }

        private NetworkAdapterInfo(NetworkInterface adapter)
        {
            Id = adapter.Id;
            Name = adapter.Name;
        }

        public void RefreshAddress()
        {
            var newIp = GetAdapterAddress(Id, false);

            if (newIp != _CachedIpAddress)
            {
                _CachedIpAddress = newIp;
                FirePropertyChanged("IpAddress");
                FirePropertyChanged("DisplayName");
            }
        }

        public static string GetAdapterAddress(string adapterId, bool ipv6 = false)
        {
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.Id == adapterId)
                {
                    var adapterProperties = adapter.GetIPProperties();

                    // The first IPv4 unicast address wins; IPv6 is tried only when asked for and
                    // no IPv4 address exists.
                    var result = adapterProperties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (result != null)
                    {
                        return result.Address.ToString();
                    }
                    else if (ipv6)
                    {
                        result = adapterProperties.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetworkV6);
                        if (result != null)
                        {
                            return result.Address.ToString();
                        }
                    }
                }
            }
            // Returned when no interface has the id, or the matching one has no address of the
            // requested family.
            return "0.0.0.0";
        }

        public static IEnumerable<NetworkAdapterInfo> GetAdapters()
        {
            // A deferred query: each enumeration reads the interfaces again and creates new
            // instances.
            return NetworkInterface.GetAllNetworkInterfaces().Where(a => a.NetworkInterfaceType != NetworkInterfaceType.Loopback && a.OperationalStatus == OperationalStatus.Up).Select(a => new NetworkAdapterInfo(a));
        }

        public static NetworkAdapterInfo GetAdapterForAddress(string address)
        {
            try
            {
                IPEndPoint testEndPoint = new IPEndPoint(IPAddress.Parse(address), 0);
                SocketAddress destination = testEndPoint.Serialize();

                // The serialized endpoint is copied into a byte array because IOControl takes raw
                // bytes.
                byte[] reqBuffer = new byte[destination.Size];
                for (int i = 0; i < destination.Size; i++)
                {
                    reqBuffer[i] = destination[i];
                }

                using Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                byte[] adapterBuffer = new byte[reqBuffer.Length];
                // RoutingInterfaceQuery makes the OS fill adapterBuffer with the local socket
                // address it would use to reach the destination. Copying that back into
                // destination lets Create turn it into an endpoint.
                s.IOControl(IOControlCode.RoutingInterfaceQuery, reqBuffer, adapterBuffer);
                for (int i = 0; i < destination.Size; i++)
                {
                    destination[i] = adapterBuffer[i];
                }

                IPEndPoint adapterEndPoint = (IPEndPoint)testEndPoint.Create(destination);
                // The match is on the IPv4 string, so null comes back when the routed local
                // address belongs to no adapter that is up and not loopback.
                return GetAdapters().FirstOrDefault(a => a.IpAddress == adapterEndPoint.Address.ToString());
            }
            catch (FormatException) { }
            catch (SocketException) { }
            // Null is also returned for an unparsable address (FormatException) or a failed query
            // (SocketException); other exceptions propagate.
            return null;
        }
    }
}
