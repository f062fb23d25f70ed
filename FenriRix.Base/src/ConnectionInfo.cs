using System;
using System.Net;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that contains Connection info for an Ethernet Device
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>
        /// The IPv4 Address
        /// </summary>
        public uint IpAddress { get; set; }
        /// <summary>
        /// The Device Network Route number, defaults to 31
        /// </summary>
        public byte DeviceNo { get; set; }
        /// <summary>
        /// The time out option in milliseconds
        /// </summary>
        public uint Timeout { get; set; }

        /// <summary>
        /// Constructor that takes a string representing the Network IP address, a default Device Network Route number of 31 \n
        /// and other default time out values are set during initialization
        /// </summary>
        /// <param name="ipAddress">The string IP address</param>
        /// <param name="deviceNo">The Device Network Route Number</param>
        /// <param name="timeout">The time out value in milliseconds</param>
        public ConnectionInfo(string ipAddress, int deviceNo = 31, int timeout = 3000)
        {
            // A string that does not parse leaves IpAddress at 0 with no error.
            if (IPAddress.TryParse(ipAddress, out var ip))
            {
                IpAddress = BitConverter.ToUInt32(ip.GetAddressBytes(), 0);
            }
            // Only the low byte is kept, e.g. 287 becomes 31.
            DeviceNo = Convert.ToByte(deviceNo & 0xFF);
            Timeout = (uint)timeout;
        }
    }
}
