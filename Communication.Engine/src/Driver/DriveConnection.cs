/*
 * Pairs a native connection handle with its settings and error codes; IsConnected only reports
 * whether the handle is non-zero.
 */
using System;
using Communication.Engine.Driver.DataStructures;

namespace Communication.Engine.Driver
{
    public class DriveConnection
    {
        public IntPtr ConnectionHandle { get; set; }
        public int ErrorCode { get; set; }
        public int ErrorDetails { get; set; }
        public bool IsConnected => ConnectionHandle != IntPtr.Zero;
        public DriveConnectionSettings Settings { get; set; }
    }
}
