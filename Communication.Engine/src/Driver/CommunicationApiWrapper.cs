/*
 * Wraps a native communication library, whose handle is passed to the constructor, to manage the
 * CmServer process, the logical-port file PortInfo.xml, drive connections and framed register
 * messages. The port-management methods first call the native port-settings getter with the
 * PortInfo.xml path in the app-data directory, then scan that XML to find matching or free port
 * and device-list numbers. Updates go the other way: settings are serialized to the same file and
 * its path is handed to the native setter. OpenConnection sets the shared ConnectionActive flag,
 * CloseConnection and read timeouts clear it, and SendCustomMessage will not send while it is
 * false. Base-class register reads and writes reach SendCustomMessage, which adds a TCP header or
 * a serial CRC, calls the native message function and strips the TCP header from the reply; over
 * TCP the register address is first lowered by one.
 */
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Base.CustomExceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Communication.Engine.Driver.DataStructures;
using Communication.Engine.Driver.DataStructures.PortInfoSerialization;
using Communication.Engine.Driver.Utilities;
using DriveConnectionSettings = Communication.Engine.Driver.DataStructures.DriveConnectionSettings;
using EventLog = RenvarelLib.Logging.EventLog;

namespace Communication.Engine.Driver
{
    public class CommunicationApiWrapper : CommunicationApiWrapperBase
    {
        #region Constants
        /// <summary>
        /// Upper bound for both device-list and logical-port numbers; the used-number arrays are
        /// indexed by number minus one, so numbers 1 to 16 fit.
        /// </summary>
        private const int CMSERVER_MAX_DEVICES = 16;
        /// <summary>
        /// GetLogicalPortInfo uses this and the serial limit as loop bounds, handing out ports 1 to
        /// 4 for TCP and 5 to 8 for RS485.
        /// </summary>
        private const int CMSERVER_TCP_MAX_PORT_NUMBER = 4;
        private const int CMSERVER_SERIAL_MAX_PORT_NUMBER = 8;
        /// <summary>
        /// A port whose IPAdress matches counts as the same TCP endpoint only when its SocketPort
        /// element equals this value.
        /// </summary>
        private const int TCP_SOCKETPORT = 502;
        /// <summary>
        /// The MIN/MAX pairs are inclusive enum bounds, so the TCP and serial range tests depend on
        /// the declaration order of ConnectionMethod members.
        /// </summary>
        private const ConnectionMethod TCP_MIN = ConnectionMethod.TCP;
        private const ConnectionMethod TCP_MAX = ConnectionMethod.TCPIP_3;
        private const ConnectionMethod SERIAL_MIN = ConnectionMethod.RS485;
        private const ConnectionMethod SERIAL_MAX = ConnectionMethod.USB;
        /// <summary>
        /// Native status from the custom-message call that SendCustomMessage turns into
        /// ConnectionTimeoutException after clearing ConnectionActive.
        /// </summary>
        private const uint CMERR_READ_TIMEOUT = 0x2000075D;
        /// <summary>
        /// Protocol code set on the handle of every TCP connection in OpenConnection.
        /// </summary>
        private const ushort ETHERNET_PROTOCOL_MODBUS = 1;
        #endregion Constants
        #region Properties
        private String InstallPath { get; set; }
        /// <summary>
        /// Shared send gate: set by OpenConnection, cleared by CloseConnection and by a read
        /// timeout, and checked by SendCustomMessage, which returns 1 without sending while it is
        /// false.
        /// </summary>
        public bool ConnectionActive { get; set; }
        #endregion Properties
        #region Constructor + Destructor

        public CommunicationApiWrapper(String installPath, IntPtr dllPointer) : base(dllPointer)
        {
            InstallPath = installPath;
        }
        #endregion
        #region CmServer Start/Stop methods

        public void KillCmServer()
        {
            // Path.GetFileNameWithoutExtension("CmServer") is just "CmServer", so every process
            // with that name is targeted, wherever it was started from.
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("CmServer"));
            foreach (Process process in processes)
            {
                try
                {
                    // A failure on one process is swallowed so the loop still tries the rest; the
                    // caller is not told which processes survived.
                    process.Kill();
                }
                catch (Exception)
                {
                    // Just kill as many as possible
                }
            }
        }

        /// <summary>
        /// Will check whether the CmServer.exe process is running
        /// </summary>
        /// <returns>True: CmServer running, false: CmServer stopped</returns>
        public bool IsCmServerRunning()
        {
            // Any process named CmServer counts, not only one started from InstallPath.
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension("CmServer"));
            return processes.Length > 0;
        }

        /// <summary>
        /// Starts the CmServer process from the install path
        /// </summary>
        /// <returns>True if the process was started, false otherwise</returns>
        public bool StartCmServer()
        {
            try
            {
                // Only a failure to launch returns false; the method returns as soon as the
                // process starts, without waiting for it to communicate.
                Process.Start(InstallPath.ToString() + "\\CmServer.exe");
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the CmServer process if it is not running, otherwise waits up to 5s for it to communicate
        /// </summary>
        /// <returns>True if CmServer was started or is communicating.  False if it could not be started or did not communicate in time</returns>
        public bool RestartCmServer()
        {
            // When no CmServer is running it is launched and that result is returned at once, with
            // no communication check.
            if (!IsCmServerRunning())
            {
                return StartCmServer();
            }

            var CmIsCommunicate_ptr = GetUnmanagedDelegate<CmIsCommunicate>();

            // Polls CmIsCommunicate every 10 ms, 500 times, so for roughly 5 seconds; a result of
            // 1 means the server is communicating.
            for (int i = 0; i < 500; i++)
            {
                Thread.Sleep(10);
                if (CmIsCommunicate_ptr() == 1)
                {
                    // The extra 1 s pause happens on success and on timeout, so the call blocks at
                    // least that long whenever CmServer was already running.
                    Thread.Sleep(1000);
                    return true;
                }
            }

            Thread.Sleep(1000);
            return false;
        }
        #endregion
        #region DPort management
        /// <summary>
        /// Deletes any duplicate ports with the same comPort or ipAddress
        /// </summary>
        /// <param name="logicalPort">The port whose duplicates are deleted</param>
        public void DeleteDuplicateLogicalPorts(LogicalPort logicalPort)
        {
            // Collects the numbers of matching ports; they are removed through RemoveLogicalPorts
            // only after the whole file has been scanned.
            var PortDeleteList = new List<int>();

            try
            {
                var CmGetLogicalPortSetting_ptr = GetUnmanagedDelegate<CmGetLogicalPortSetting>();
                // Port -1 is passed with the PortInfo.xml path; the XML is scanned only when this
                // native call returns non-zero, and otherwise nothing is deleted.
                var portSettingsRead = CmGetLogicalPortSetting_ptr(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml"), new IntPtr(-1)) != 0;

                using (var reader = XmlReader.Create(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml")))
                {
                    if (portSettingsRead && reader?.ReadToDescendant("LogicalPort") == true)
                    {
                        do
                        {
                            // Only LogicalPort elements with a numeric No attribute are
                            // considered, and that number is what gets deleted.
                            if ((reader.NodeType == XmlNodeType.Element && reader.HasAttributes)
                                && int.TryParse(reader.GetAttribute("No"), out var number))
                            {

                                switch (logicalPort.Type)
                                {
                                    case "ETHERNET":
                                        // ReadToDescendant moves into this port to read its
                                        // IPAdress text; the do-while then continues with
                                        // ReadToFollowing to the next LogicalPort.
                                        if ((reader.GetAttribute("Type")?.Equals("ETHERNET") ?? false) && reader.ReadToDescendant("IPAdress"))
                                        {
                                            var ipAddress = reader.ReadElementContentAsString();
                                            if (ipAddress != null && ipAddress.Equals(((EthernetPort)logicalPort).IPAdress))
                                            {
                                                PortDeleteList.Add(number);
                                            }
                                        }

                                        break;
                                    case "SERIAL":
                                        if ((reader.GetAttribute("Type")?.Equals("SERIAL") ?? false) && reader.ReadToDescendant("COM"))
                                        {
                                            try
                                            {
                                                // A COM value that is not an integer throws here and
                                                // is skipped, so that port is neither matched nor
                                                // deleted.
                                                if (reader.ReadElementContentAsInt() == ((SerialPort)logicalPort).COM)
                                                {
                                                    PortDeleteList.Add(number);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                //reading port failed, and we don't need it so continue
                                            }
                                        }

                                        break;
                                    case "USB":
                                        // USB ports are matched by type alone, so every USB
                                        // logical port is collected when the given port is USB.
                                        if (reader.GetAttribute("Type")?.Equals("USB") ?? false)
                                        {
                                            PortDeleteList.Add(number);
                                        }

                                        break;
                                }
                            }
                        } while (reader != null && reader.ReadToFollowing("LogicalPort"));
                    }

                    reader.Close();
                }

                // Each collected port is overwritten with empty settings; if the scan threw,
                // control went to the catch below instead and nothing was removed.
                RemoveLogicalPorts(PortDeleteList);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or a missing native export, is logged and
                // swallowed; the caller gets no result.
                EventLog.LogError("XML Open Failed", ex);
                return;
            }
        }

        /// <summary>
        /// Returns the device-list number of the port whose COM equals comPort, or whose IPAdress
        /// equals ipAddress on socket port 502; otherwise the lowest free number from 1 to 16, or
        /// -1 when all 16 are taken.
        /// </summary>
        public int GetFirstAvailableDeviceListNumber(int comPort, string ipAddress)
        {
            var deviceListNo = 0;
            var port_com = 0;
            var socketPort = 0;
            var port_ip = "0";
            // Index n-1 holds n when device-list number n is in use; zero means free.
            var usedDeviceListNumbers = Enumerable.Repeat(0, CMSERVER_MAX_DEVICES).ToArray();

            try
            {
                var CmGetLogicalPortSetting_ptr = GetUnmanagedDelegate<CmGetLogicalPortSetting>();
                var portSettingsRead = CmGetLogicalPortSetting_ptr(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml"), new IntPtr(-1)) != 0;

                using (var reader = XmlReader.Create(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml")))
                {
                    if (portSettingsRead)
                    {

                        // Walks every element in document order; the COM, IPAdress and SocketPort
                        // values compared are the last ones read before each DeviceListNo and are
                        // not reset between ports.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                                if (reader.Name.Equals("COM"))
                                {
                                    port_com = reader.ReadElementContentAsInt();
                                }
                                else if (reader.Name.Equals("IPAdress"))
                                {
                                    port_ip = reader.ReadElementContentAsString();
                                }
                                else if (reader.Name.Equals("SocketPort"))
                                {
                                    socketPort = reader.ReadElementContentAsInt();
                                }
                                else if (reader.LocalName == "DeviceListNo")
                                {
                                    // A DeviceListNo outside 1 to 16 throws on the array index and
                                    // ends the scan through the catch, which returns 0.
                                    var tempListNo = reader.ReadElementContentAsInt();
                                    usedDeviceListNumbers[tempListNo - 1] = tempListNo;

                                    // port_com starts at 0, so a comPort of 0 also matches a
                                    // DeviceListNo that appears before any COM element.
                                    if (port_com == comPort)
                                    {
                                        reader.Close();
                                        return tempListNo;
                                    }

                                    if (port_ip == ipAddress && TCP_SOCKETPORT == socketPort)
                                    {
                                        reader.Close();
                                        return tempListNo;
                                    }
                                }
                        }

                        reader.Close();
                    }

                    // Example: if numbers 1, 2 and 4 were recorded, index 2 is the first zero and
                    // 3 is returned; when the settings were not read the array is all zero and 1
                    // is returned.
                    for (var i = 0; i < CMSERVER_MAX_DEVICES; i++)
                        if (usedDeviceListNumbers[i] == 0)
                        {
                            deviceListNo = i + 1;

                            return deviceListNo;
                        }

                    return -1;
                }
            }
            catch (Exception ex)
            {
                // deviceListNo is still 0 here, so a failure returns 0, which differs from the -1
                // returned for a full table.
                EventLog.LogError("XML Open Failed", ex);
                   // if this failed there is no point in continuing.
                return deviceListNo;
            }
        }

        /// <summary>
        /// Returns the logical port whose COM equals comPort, or whose IPAdress equals ipAddress
        /// with SocketPort 502; otherwise a free number in the range for connectionMethod, or 0.
        /// </summary>
        public int GetLogicalPortInfo(ConnectionMethod connectionMethod, int comPort, string ipAddress)
        {
            var portNo = 0;
            int socketPort = 0;
            var port_ip = "0";
            // Same convention as in GetFirstAvailableDeviceListNumber: index n-1 holds n for each
            // LogicalPort No found.
            var usedPortNumbers = Enumerable.Repeat(0, CMSERVER_MAX_DEVICES).ToArray();

            try
            {
                var CmGetLogicalPortSetting_ptr = GetUnmanagedDelegate<CmGetLogicalPortSetting>();
                var portSettingsRead = CmGetLogicalPortSetting_ptr(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml"), new IntPtr(-1)) != 0;

                using (var reader = XmlReader.Create(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml")))
                {
                    if (portSettingsRead)
                    {
                        while (reader.Read())
                        {
                            // Elements with attributes are LogicalPort candidates; the else branch
                            // handles every other node, including the attribute-less COM, IPAdress
                            // and SocketPort elements inside a port.
                            if ((reader.NodeType == XmlNodeType.Element) && reader.HasAttributes)
                            {
                                if (reader.Name.Equals("LogicalPort"))
                                {
                                    // Only the first attribute is checked, so a port is counted
                                    // only when No is the first attribute on its LogicalPort
                                    // element.
                                    reader.MoveToAttribute(0);
                                    if (reader.Name.Equals("No"))
                                    {
                                        // portNo keeps the current port's number while its child
                                        // elements are read, so a later match returns this number.
                                        portNo = int.TryParse(reader.Value, out var number) ? number : 0;
                                        usedPortNumbers[portNo - 1] = portNo;
                                    }
                                }
                            }
                            else
                            {
                                if (reader.Name.Equals("COM"))
                                {
                                    // A COM match returns at once, whatever connectionMethod is.
                                    if (reader.ReadElementContentAsInt() == comPort)
                                    {
                                        reader.Close();
                                        return portNo;
                                    }
                                }
                                else if (reader.Name.Equals("IPAdress"))
                                {
                                    port_ip = reader.ReadElementContentAsString();
                                }
                                else if (reader.Name.Equals("SocketPort"))
                                {
                                    // The IP match is tested only when SocketPort is reached, so
                                    // IPAdress must come before SocketPort within the port.
                                    socketPort = reader.ReadElementContentAsInt();

                                    if (port_ip == ipAddress && TCP_SOCKETPORT == socketPort)
                                    {
                                        reader.Close();
                                        return portNo;
                                    }
                                }
                            }
                        }
                    }

                    reader.Close();
                }

                // No existing port matched; portNo is reset so the free-number search below starts
                // from 0.
                portNo = 0;

                // TCP takes the first free number of 1 to 4 and RS485 the first free of 5 to 8;
                // any other method, or a full range, returns 0. Example: with ports 1, 2 and 5 in
                // use, TCP gives 3 and RS485 gives 6.
                switch (connectionMethod)
                {
                    case ConnectionMethod.TCP:
                        for (var i = 0; i < CMSERVER_TCP_MAX_PORT_NUMBER; i++)
                        {
                            if (usedPortNumbers[i] == 0)
                            {
                                portNo = i + 1;
                                break;
                            }
                        }
                        break;
                    case ConnectionMethod.RS485:
                        for (var i = CMSERVER_TCP_MAX_PORT_NUMBER; i < CMSERVER_SERIAL_MAX_PORT_NUMBER; i++)
                        {
                            if (usedPortNumbers[i] == 0)
                            {
                                portNo = i + 1;
                                break;
                            }
                        }
                        break;
                }

                return portNo;
            }
            catch (Exception ex)
            {
                // On failure the portNo held at that moment is returned, which can be the last
                // port number read rather than 0.
                EventLog.LogError("XML Open Failed", ex);
                return portNo;
            }
        }

        /// <summary>
        /// Clears one logical port in the native layer; the number is passed as a pointer-sized
        /// integer, and any non-zero byte result counts as success.
        /// </summary>
        public bool ClearLogicalPortInfo(int portNo)
        {
            var CmClearLogicalPortSetting_ptr = GetUnmanagedDelegate<CmClearLogicalPortSetting>();

            return CmClearLogicalPortSetting_ptr(new IntPtr(portNo)) != 0;
        }

        /// <summary>
        /// Reads PortInfo.xml as it stands, without calling the native getter first, and returns
        /// the DeviceListNo of logical port 1; returns 0 when that port or a parseable number is
        /// missing, or on error.
        /// </summary>
        public int GetFirstPortDeviceNo()
        {
            try
            {
                using (var reader = XmlReader.Create(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml")))
                {
                    while (reader.Read())
                    {
                        if ((reader.NodeType == XmlNodeType.Element) && reader.HasAttributes && reader.Name.Equals("LogicalPort"))
                        {
                            var no = reader.GetAttribute("No");

                            if (no != null && int.TryParse(no, out var portNo) && portNo == 1)
                            {
                                // If DeviceListNo is missing, the read below throws or yields no
                                // number, and 0 is returned either way.
                                reader.ReadToDescendant("DeviceListNo");

                                int.TryParse(reader.ReadElementContentAsString() ?? string.Empty, out var listNo);

                                return listNo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError("XML Open Failed", ex);
                return 0;
            }

            return 0;
        }

        #endregion
        #region Drive Connection

        /// <summary>
        /// Inclusive range test from TCP to TCPIP_3; the negated comparison means connectionMethod
        /// &lt;= TCP_MAX.
        /// </summary>
        public static bool IsTcpLogicalPort(ConnectionMethod connectionMethod)
        {
            return (TCP_MIN <= connectionMethod) && !(TCP_MAX < connectionMethod);
        }

        /// <summary>
        /// Inclusive range test from RS485 to USB over the enum's underlying order.
        /// </summary>
        public static bool IsSerialLogicalPort(ConnectionMethod connectionMethod)
        {
            return (SERIAL_MIN <= connectionMethod) && !(SERIAL_MAX < connectionMethod);
        }

        private void GrantAccess(string fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            // Grants the user running the program full control of the directory and its children
            // so that PortInfo.xml can be rewritten.
            dSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            // The new rule takes effect only once the modified security object is written back;
            // NoPropagateInherit limits inheritance to the directory's immediate children.
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Overwrites PortInfo.xml with the serialized settings, then passes the path and port
        /// number to the native setter, retrying that call once; returns whether the native layer
        /// reported success.
        /// </summary>
        public bool UpdateLogicalPorts(LocalConnectionSettings settings, int logicalPortNo)
        {
            IntPtr logicalPortNoPtr = new IntPtr(logicalPortNo);

            XmlSerializer serializer = new XmlSerializer(typeof(LocalConnectionSettings));

            try
            {
                // A failure to change permissions is only logged; the write below is still
                // attempted and throws if access is denied.
                GrantAccess(Directories.GetAppDataDirectoryPath());
            }
            catch (Exception e)
            {
                EventLog.LogError("Failed to grant access to port info directory: " + e);
            }

            // The whole file is replaced, so afterwards it holds only this one settings object.
            XmlTextWriter textWriter = new XmlTextWriter(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml"), Encoding.UTF8)
            {
                Formatting = Formatting.Indented
            };

            // Serializer and writer exceptions are not caught here and reach the caller.
            serializer.Serialize(textWriter, settings);

            textWriter.Close();

            var CmSetLogicalPortSetting_ptr = GetUnmanagedDelegate<CmSetLogicalPortSetting>();

            var portSettingsSet = CmSetLogicalPortSetting_ptr
                (Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml"), logicalPortNoPtr) != 0;

            // A zero result gets exactly one more identical attempt, with no delay.
            if (!portSettingsSet)
            {
                portSettingsSet = CmSetLogicalPortSetting_ptr
                    (Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml"), logicalPortNoPtr) != 0;
            }

            return portSettingsSet;
        }

        /// <summary>
        /// Clears each listed port by writing default LocalConnectionSettings for it; continues
        /// after a failure and returns true only if every update succeeded, or when the list is
        /// empty.
        /// </summary>
        public bool RemoveLogicalPorts(IEnumerable<int> portDeleteList)
        {
            var isOK = true;

            foreach (var portDelete in portDeleteList)
            {
                isOK &= UpdateLogicalPorts(new LocalConnectionSettings(), portDelete);
            }

            return isOK;
        }

        public override DriveConnection OpenConnection(DriveConnectionSettings driveConnectionSettings)
        {
            var connection = new DriveConnection();

            // The settings struct is copied into CoTaskMem because the native open takes a
            // pointer; the block is freed after the open and protocol calls.
            var driveConnParamStructPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(ConnectionParametersStruct)));
            Marshal.StructureToPtr(driveConnectionSettings.ToStruct(), driveConnParamStructPtr, false);

            var CmPortOpen_ptr = GetUnmanagedDelegate<CmPortOpen>();

            // The native handle is stored as returned; a zero handle leaves connection.IsConnected
            // false.
            connection.ConnectionHandle = CmPortOpen_ptr(driveConnParamStructPtr);

            // TCP connections get ETHERNET_PROTOCOL_MODBUS set on their handle right after
            // opening.
            if (IsTcpLogicalPort(driveConnectionSettings.ConnectionMethod))
            {
                var CmSetEthernetProtocol_ptr = GetUnmanagedDelegate<CmSetEthernetProtocol>();
                CmSetEthernetProtocol_ptr(connection.ConnectionHandle, ETHERNET_PROTOCOL_MODBUS);
            }

            Marshal.FreeCoTaskMem(driveConnParamStructPtr);
            // Set whatever handle came back; this opens the gate that SendCustomMessage checks.
            ConnectionActive = true;

            return connection;
        }

        /// <summary>
        /// This attribute lets the bare catch below also catch corrupted-state exceptions, such as
        /// access violations, raised by the native close.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public override bool CloseConnection(ref DriveConnection connection)
        {
            // The gate is closed before the native close, so no further messages go out even if
            // closing fails.
            ConnectionActive = false;

            // A connection with a zero handle is treated as already closed and reports success.
            if (connection.IsConnected)
            {
                try
                {
                    var CmPortClose_ptr = GetUnmanagedDelegate<CmPortClose>();
                    var error = (int)CmPortClose_ptr(connection.ConnectionHandle);
                    if (error != 0)
                    {
                        // On a native error the handle is kept and the code is stored on the
                        // connection for the caller.
                        connection.ErrorCode = error;
                        return false;
                    }

                    // Zeroing the handle makes IsConnected false, so a second close does nothing
                    // and returns true.
                    connection.ConnectionHandle = IntPtr.Zero;

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }
        #endregion Drive Connection
        #region Read/Write Methods

        /* When communicating via a TCP port, the register addresses need to be offset by one.
         *  Add an "Adjust" variant on the base classes read/write to perform this adjustment.
         */
        public override bool ReadRegisters(ref DriveConnection connection, int registerStartAddress, ConnectionMethod connMethod, uint readSize, bool isConnectionParameter, out byte[] response, out int errorCode)
        {
            return base.ReadRegisters(ref connection, AdjustRegisterAddress(registerStartAddress, connMethod), connMethod, readSize, isConnectionParameter, out response, out errorCode);
        }

        public override bool WriteRegisters(ref DriveConnection connection, int registerStartAddress, ConnectionMethod connMethod, bool isConnectionParameter, byte[] data, out int errorCode)
        {
            return base.WriteRegisters(ref connection, AdjustRegisterAddress(registerStartAddress, connMethod), connMethod, isConnectionParameter, data, out errorCode);
        }

        /// <summary>
        /// Example: register 100 over any TCP method is sent as 99; serial and USB addresses pass
        /// unchanged.
        /// </summary>
        private static int AdjustRegisterAddress(int registerStartAddress, ConnectionMethod connMethod)
        {
            if (IsTcpLogicalPort(connMethod))
            {
                return registerStartAddress - 1;
            }

            return registerStartAddress;
        }

        /* Sends the message, retrying up to retryAttempts times with retryInterval ms between attempts. */
        private bool SendMessage(ref DriveConnection connection, ConnectionMethod connMethod, byte[] message, ref byte[] response, int retryAttempts = 0, int retryInterval = 0)
        {
            for (var i = 0; i <= retryAttempts; ++i)
            {
                if (i > 0)
                {
                    Thread.Sleep(retryInterval);
                }

                if (SendCustomMessage(ref connection, connMethod, message, ref response) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public override uint SendCustomMessage(ref DriveConnection connection, ConnectionMethod connMethod, byte[] message, ref byte[] response)
        {
            // Returns 1 without calling native code while ConnectionActive is false; the retry
            // loop treats any non-zero result as failure.
            if (!ConnectionActive)
                return 1;

            // Declared outside the try so the finally can free whatever was allocated; freeing
            // IntPtr.Zero does nothing.
            IntPtr sendBufferPtr = IntPtr.Zero, receiveBufferPtr = IntPtr.Zero, userMessageReqPtr = IntPtr.Zero, userMessageAnsPtr = IntPtr.Zero;
            try
            {
                /* As this is a general function, we need to wrap the message in the required
                 * headers for TCP and serial connections. This means changing the length
                 * requirements of the messages layout. */
                var userMessageReq = new CmUserMessageReq();
                var userMessageAns = new CmUserMessageAns();

                var sendBufferSize = 0;

                // The header bytes are never set, so they stay zero.
                var header = new byte[4];
                // The CRC is computed on every call but appended only for serial framing.
                var crcBuffer = CRC16Calculator.calculate(message);

                // TCP frame: 4 header bytes, a 2-byte length, then the message; serial frame: the
                // message, then the CRC. Example: a 6-byte read request becomes 12 bytes over TCP.
                if (IsTcpLogicalPort(connMethod))
                    sendBufferSize = header.Length + 2 + message.Length;
                else
                    sendBufferSize = message.Length + crcBuffer.Length;

                var sendBuffer = new byte[sendBufferSize];

                if (IsTcpLogicalPort(connMethod))
                {
                    Buffer.BlockCopy(header, 0, sendBuffer, 0, header.Length);
                    // BitConverter gives host byte order; reversing puts the high byte first on a
                    // little-endian host, so a 6-byte message gets 0x00 0x06.
                    Buffer.BlockCopy((BitConverter.GetBytes((UInt16) (message.Length & 0xffff))).Reverse().ToArray(), 0,
                        sendBuffer, header.Length, 2);
                    Buffer.BlockCopy(message, 0, sendBuffer, header.Length + 2, message.Length);
                }
                else
                {
                    Buffer.BlockCopy(message, 0, sendBuffer, 0, message.Length);
                    Buffer.BlockCopy(crcBuffer, 0, sendBuffer, message.Length, crcBuffer.Length);
                }

                sendBufferPtr = Marshal.AllocCoTaskMem(sendBuffer.Length);
                Marshal.Copy(sendBuffer, 0, sendBufferPtr, sendBuffer.Length);

                userMessageReq.ProtocolId = 0;
                userMessageReq.SendSize = (uint) sendBuffer.Length;
                userMessageReq.SendBuffer = sendBufferPtr;

                // The native layer is told the size allocated here, response.Length; the callers
                // use 100.
                receiveBufferPtr = Marshal.AllocCoTaskMem(response.Length);

                userMessageAns.ReceiveBuffer = receiveBufferPtr;
                userMessageAns.RecieveBufferSize = (uint) response.Length;
                // ResponseSize is preset before the call; the copy below uses the value read back
                // from unmanaged memory afterwards.
                userMessageAns.ResponseSize = 37;

                userMessageReqPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(userMessageReq));
                userMessageAnsPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(userMessageAns));

                // fDeleteOld is false because the blocks were just allocated and hold no earlier
                // structure to release.
                Marshal.StructureToPtr(userMessageReq, userMessageReqPtr, false);
                Marshal.StructureToPtr(userMessageAns, userMessageAnsPtr, false);

                var CmUserCustomMessage_ptr = GetUnmanagedDelegate<CmUserCustomMessage>();
                var _error 
                    = CmUserCustomMessage_ptr(connection.ConnectionHandle, userMessageReqPtr, userMessageAnsPtr);

                //If message got timed out kill connection.
                if (_error == CMERR_READ_TIMEOUT)
                {
                    ConnectionActive = false;
                    throw new ConnectionTimeoutException();
                }
                else if(_error != 0)
                {
                    // Any other non-zero status gets one immediate resend using the same request
                    // and answer blocks.
                    _error = CmUserCustomMessage_ptr(connection.ConnectionHandle, userMessageReqPtr, userMessageAnsPtr);
                }

                // A timeout on the resend is handled the same way; any other error from the resend
                // falls through, the reply is still copied, and that code is returned.
                if (_error == CMERR_READ_TIMEOUT)
                {
                    ConnectionActive = false;
                    throw new ConnectionTimeoutException();
                }
                
                // The answer struct is read back so values the native call wrote into the
                // unmanaged block are seen.
                userMessageAns = (CmUserMessageAns)Marshal.PtrToStructure(userMessageAnsPtr, userMessageAns.GetType());

                // Over TCP the 6 header bytes of the reply are skipped, e.g. ResponseSize 11
                // copies 5 bytes. A size larger than response throws, which ends in the generic
                // catch returning 1.
                if (IsTcpLogicalPort(connMethod))
                    Marshal.Copy(userMessageAns.ReceiveBuffer + (header.Length + 2), response, 0,
                        (int) (userMessageAns.ResponseSize - (header.Length + 2)));

                else
                    Marshal.Copy(userMessageAns.ReceiveBuffer, response, 0, (int) userMessageAns.ResponseSize);

                return _error;
            }
            catch (Exception ex) when (ex is ConnectionTimeoutException)
            {
                throw;
            }
            catch (Exception)
            {
                return 1;
            }
            finally
            {
                Marshal.FreeCoTaskMem(sendBufferPtr);
                Marshal.FreeCoTaskMem(receiveBufferPtr);
                Marshal.FreeCoTaskMem(userMessageAnsPtr);
                Marshal.FreeCoTaskMem(userMessageReqPtr);
            }
        }
        #endregion Write/Read Methods
        #region Unmanaged delegates

        /// <summary>
        /// GetUnmanagedDelegate looks up each delegate's type name as the export name, so these
        /// names must match the native library's exports exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate byte CmClearLogicalPortSetting(IntPtr in_shPortNo);

        /// <summary>
        /// Byte-returning functions here are read as success when non-zero; the path is marshalled
        /// as an ANSI string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate byte CmGetLogicalPortSetting([In, MarshalAs(UnmanagedType.LPStr)] string in_pcPath, IntPtr in_shPortNo);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate byte CmIsCommunicate();

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate uint CmPortClose(IntPtr in_hCmHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate IntPtr CmPortOpen(IntPtr in_pOpen);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate uint CmSetEthernetProtocol(IntPtr in_hCm, ushort nEthernetProtocol);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate byte CmSetLogicalPortSetting([In, MarshalAs(UnmanagedType.LPStr)] string in_pcPath, IntPtr in_shPortNo);

        /// <summary>
        /// Returns the native status word that SendCustomMessage compares with CMERR_READ_TIMEOUT
        /// and with zero.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
        private delegate uint CmUserCustomMessage(IntPtr in_hCm, IntPtr in_pUserMsgReq, IntPtr io_pUserMsgAns);
        #endregion Unmanaged delegates
    }
}
