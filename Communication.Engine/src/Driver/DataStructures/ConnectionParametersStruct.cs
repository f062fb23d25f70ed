using System.Runtime.InteropServices;

namespace Communication.Engine.Driver.DataStructures
{
    /// <summary>
    /// Pack = 1 leaves no padding, so field order and sizes must match the native structure byte
    /// for byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
    internal struct ConnectionParametersStruct
    {
        internal ushort ConnectionMethod; // WORD
        internal uint Timeout; // DWORD
        internal uint LogonTimeout; // DWORD
        internal ushort RetryFrequency; // WORD
        [MarshalAs(UnmanagedType.U1)]
        internal byte CommAttribute; // BYTE
        [MarshalAs(UnmanagedType.U1)]
        internal byte DataDirection; // BYTE
        internal ushort UnitNumber; // WORD
        internal uint IpAddress; // DWORD
        internal byte RelayCount; // BYTE
        /// <summary>
        /// Exactly 8 entries are marshalled, so the array must hold 8 elements when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        internal RelayParametersStruct[] RelayPathList;

        internal ushort DeviceNumber; // WORD
        internal ushort NetworkNumber;
        internal ushort StationNumber;
    }

    /// <summary>
    /// Cast to a byte in the connection struct, so values must stay within 0 to 255.
    /// </summary>
    public enum DataDirection
    {
        DeviceNumber = 0x00, // Direct connection (Data direction: device number)
        IpAddress = 1, // Direct connection (Data direction: device IP address)
        DeviceDisabled = 2, // Direct connection (Data direction: device disabled)
        ModuleStop = 3, // Direct connection (Data direction: module stop)
        Master = DeviceNumber, // serial links address the drive by its device (unit) number
        Slave = IpAddress, // TCP links address the drive by its IP address
    }

    public static class Dwez_Defines
    {
        /// <summary>
        /// Entries of ConnectionParametersStruct.RelayPathList (its SizeConst).
        /// </summary>
        public const int MaxRelayCount = 8;
    }
}

namespace Communication.Engine.Driver
{
    /// <summary>
    /// This has no Pack setting, unlike the connection struct; since it holds only three bytes it
    /// is 3 bytes long either way.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct RelayParametersStruct
    {
        internal byte LineNumber;
        internal byte DeviceId;
        internal byte ModuleAddress;
    }
}
