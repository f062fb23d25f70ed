/*
 * Loads the native drive communication libraries and sets up a logical port for RS-485, Ethernet
 * or USB, or loads a simulation library instead. It then sends every register read and write
 * through the API wrapper that matches the current connection method. The ConnectionMethod setter
 * picks ActiveApiWrapper, so Initialize or SetConnectionMethod must run before Connect and the
 * register methods, which use that wrapper. Connect stores a DriveConnection that later reads,
 * writes and Disconnect pass to the wrapper. Multi-register transfers are split into blocks of at
 * most 16 registers, and any nonzero error code from the wrapper becomes a notification event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Communication.Engine.Driver;
using Communication.Engine.Driver.DataStructures;
using Communication.Engine.Driver.DataStructures.PortInfoSerialization;
using RenvarelLib.Events;
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Base.Enums;
using Microsoft.Win32;

namespace Communication.Engine
{
    public partial class CommunicationEngine
    {
        /// <summary>
        /// Assigned through the ConnectionMethod setter, so it follows the current method, and
        /// cleared by Deinitialize.
        /// </summary>
        private CommunicationApiWrapperBase ActiveApiWrapper;

        /// <summary>
        /// Directory of the entry assembly; in this code it appears only in the simulation-library
        /// error messages.
        /// </summary>
        private static string ApplicationBin => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        /// <summary>
        /// Backing field; write through the ConnectionMethod property so that ActiveApiWrapper
        /// stays in step with it.
        /// </summary>
        private ConnectionMethod _ConnectionMethod;

        private ConnectionMethod ConnectionMethod
        {
            get => _ConnectionMethod;
            set
            {
                _ConnectionMethod = value;
                // Any value other than Simulation selects the real wrapper, including the logical
                // port numbers that Initialize casts into this enum. The chosen wrapper is still
                // null if Initialize has not created it.
                ActiveApiWrapper = _ConnectionMethod == ConnectionMethod.Simulation ? (CommunicationApiWrapperBase)SimulatedCommunicationApiWrapper : CommunicationApiWrapper;
            }
        }
        public bool IsSimulationActive => ConnectionMethod == ConnectionMethod.Simulation;
        /// <summary>
        /// Becomes true once a method is set after the wrappers are built, and false again after
        /// Deinitialize.
        /// </summary>
        public bool IsApiInitialized() => ActiveApiWrapper != null;
        #region Core wrapper methods

        /// <summary>
        /// Returns Error for any loading failure and PortInUse when no device list number is free.
        /// It returns Success once the simulation library loads, or once a logical port is
        /// registered and the server restarts. After RS-485 or Ethernet succeeds, the stored
        /// ConnectionMethod holds the logical port number, not the requested method.
        /// </summary>
        public CommunicationInitializeResult Initialize(ConnectionInitializationProperties connectionProperties)
        {
            var ixbezaPath = string.Empty;
            try
            {
                // The 32-bit registry view is tried first, then the native view. A missing key
                // leaves the path empty, which is thrown and caught below, so the call returns
                // Error.
                using (var ixbezaRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Ixbeza Electric Corp.\Integration Communication Platform")
                                           ?? Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixbeza Electric Corp.\Integration Communication Platform"))
                    ixbezaPath = ixbezaRegKey?.GetValue("Install Path").ToString() ?? "";

                if (string.IsNullOrEmpty(ixbezaPath)) throw new Exception();
                // Its result is not checked; only the second library's handle is tested and handed
                // to the wrapper.
                NativeMethods.LoadLibrary(Path.Combine(ixbezaPath, "YeCmLib.dll"));
                var dllPtr = NativeMethods.LoadLibrary(Path.Combine(ixbezaPath, "CMIF.dll"));
                if (dllPtr == IntPtr.Zero)
                {
                    var errorCode = Marshal.GetLastWin32Error().ToString();
                    EventLog.LogError("Failed to load communication library from {0}. Error Code: {1}", ixbezaPath, errorCode);
                    throw new Exception();
                }

                // The real wrapper is built for every method, simulation included.
                CommunicationApiWrapper = new CommunicationApiWrapper(ixbezaPath, dllPtr);

                if (connectionProperties.ConnectionMethod == ConnectionMethod.Simulation)
                {
                    // A folder named after both series and platform is preferred. For series "A"
                    // and platform "B", the library comes from folder "A B" if it exists there,
                    // otherwise from "A".
                    var modelSpecificDrivePath = Path.Combine(Directories.GetAppDriveModelsDirectoryPath(), $"{connectionProperties.DriveSeries} {connectionProperties.Platform}", "GEM.dll");
                    var driveSeriesDrivePath = Path.Combine(Directories.GetAppDriveModelsDirectoryPath(), connectionProperties.DriveSeries, "GEM.dll");
                    var simulationDllPath = File.Exists(modelSpecificDrivePath) ? modelSpecificDrivePath : driveSeriesDrivePath;
                    var simDllPtr = NativeMethods.LoadLibrary(simulationDllPath);
                    if (simDllPtr == IntPtr.Zero)
                    {
                        var errorCode = Marshal.GetLastWin32Error().ToString();
                        EventLog.LogError("Failed to load simulation library from {0}. Error Code: {1}", ApplicationBin, errorCode);
                        throw new Exception();
                    }

                    SimulatedCommunicationApiWrapper = new SimulatedCommunicationApiWrapper(simDllPtr);
                    // A failed DLL initialization ends in the catch below, which returns Error.
                    if (!SimulatedCommunicationApiWrapper.InitializeDll())
                    {
                        var errorCode = Marshal.GetLastWin32Error().ToString();
                        EventLog.LogError("Failed to initialize simulation dll from {0}. Error Code: {1}", ApplicationBin, errorCode);
                        throw new Exception();
                    }
                }
            }
            catch(Exception e)
            {
                EventLog.LogError("Failed to load communication library from {0}. Exception: {1}", ixbezaPath, e);
                return CommunicationInitializeResult.Error;
            }

            // Set only after every library has loaded, so the setter now selects the wrapper built
            // above.
            ConnectionMethod = connectionProperties.ConnectionMethod;
            // there is no need to complete the logic below, as the selected drive is the GEM
            if (ConnectionMethod == ConnectionMethod.Simulation)
                return CommunicationInitializeResult.Success;

            // Each transport blanks the address it doesn't use: COM port -1 for Ethernet and IP
            // "0" for RS-485. These values then feed the device list and logical port queries
            // below.
            if (ConnectionMethod == ConnectionMethod.Ethernet)
                connectionProperties.SelectedComPort = -1;
            else if (ConnectionMethod == ConnectionMethod.Rs485)
                connectionProperties.DeviceIpAddress = "0";

            var availableDeviceListNo = CommunicationApiWrapper.GetFirstAvailableDeviceListNumber(connectionProperties.SelectedComPort, connectionProperties.DeviceIpAddress);
            // Zero or negative means no device list number is free; listeners are notified before
            // PortInUse is returned.
            if (availableDeviceListNo <= 0)
            {
                CmServerDeviceListNoUnavailableEvent?.Invoke(this, null);
                return CommunicationInitializeResult.PortInUse;
            }

            LogicalPort port;
            if (connectionProperties.ConnectionMethod == ConnectionMethod.Rs485)
            {
                // A negative COM port or a non-positive baud rate cannot describe a serial port.
                if (connectionProperties.SelectedComPort < 0 || connectionProperties.BaudRate <= 0)
                    return CommunicationInitializeResult.Error;

                var serialPortNumber = CommunicationApiWrapper.GetLogicalPortInfo(ConnectionMethod.Rs485, connectionProperties.SelectedComPort, connectionProperties.DeviceIpAddress);
                port = new SerialPort(serialPortNumber, connectionProperties.SelectedComPort, 1, connectionProperties.BaudRate) {DeviceListNo = availableDeviceListNo};

                // Logical port numbers share the ConnectionMethod value space. Storing the number
                // here makes Connect treat the link as serial and open it as Master.
                if (Driver.CommunicationApiWrapper.IsSerialLogicalPort((ConnectionMethod)port.Number))
                    ConnectionMethod = (ConnectionMethod)port.Number;
                else
                    return CommunicationInitializeResult.Error;
            }
            else if (connectionProperties.ConnectionMethod == ConnectionMethod.Ethernet)
            {
                var ethernetPortNumber = CommunicationApiWrapper.GetLogicalPortInfo(ConnectionMethod.Ethernet, connectionProperties.SelectedComPort, connectionProperties.DeviceIpAddress);
                port = new EthernetPort(ethernetPortNumber, connectionProperties.DeviceIpAddress) { DeviceListNo = availableDeviceListNo};
                if (Driver.CommunicationApiWrapper.IsTcpLogicalPort((ConnectionMethod)port.Number))
                    ConnectionMethod = (ConnectionMethod)port.Number;
                else
                {
                    // Fallback when the first query gives no TCP port: reuse the first port's
                    // device number, clear the Ethernet logical port settings and query once more.
                    // Only a TCP result counts as success.
                    var success = false;
                    var firstPortDeviceNo = CommunicationApiWrapper.GetFirstPortDeviceNo();
                    if (firstPortDeviceNo > 0)
                    {
                        //clear the Control Module Port Settings, so that we don't find an offline drive on a different port
                        availableDeviceListNo = firstPortDeviceNo;
                        if (CommunicationApiWrapper.ClearLogicalPortInfo((int)ConnectionMethod.Ethernet))
                        {
                            ethernetPortNumber = CommunicationApiWrapper.GetLogicalPortInfo(ConnectionMethod.Ethernet, connectionProperties.SelectedComPort, connectionProperties.DeviceIpAddress);
                            port = new EthernetPort(ethernetPortNumber, connectionProperties.DeviceIpAddress) {DeviceListNo = availableDeviceListNo};
                            if(Driver.CommunicationApiWrapper.IsTcpLogicalPort((ConnectionMethod)port.Number))
                            {
                                ConnectionMethod = (ConnectionMethod)port.Number;
                                success = true;
                            }
                        }
                    }

                    if (!success)
                        return CommunicationInitializeResult.Error;
                }
            }
            else if(connectionProperties.ConnectionMethod == ConnectionMethod.Usb)
            {
                // USB keeps ConnectionMethod as Usb and receives -1 as its port argument.
                port = new UsbPort(-1)
                {
                    DeviceListNo = availableDeviceListNo
                };
            }
            else
                return CommunicationInitializeResult.Error;

            // Blocks the calling thread for one second before the port is registered.
            Thread.Sleep(1000);

            // The port is added to the engine-wide settings object, which is pushed in full. The
            // server restart must also succeed for the call to return Success.
            LocalConnectionSettings.AddLogicalPort(port);
            if (CommunicationApiWrapper.UpdateLogicalPorts(LocalConnectionSettings, port.Number))
            {
                if (!CommunicationApiWrapper.RestartCmServer())
                    return CommunicationInitializeResult.Error;

                return CommunicationInitializeResult.Success;
            }

            return CommunicationInitializeResult.Error;
        }

        public void Deinitialize()
        {
            // Disposes both wrappers and drops ActiveApiWrapper with them, until the method is set
            // again.
            CommunicationApiWrapper?.Dispose();
            CommunicationApiWrapper = null;

            SimulatedCommunicationApiWrapper?.Dispose();
            SimulatedCommunicationApiWrapper = null;
            ActiveApiWrapper = null;
        }

        /// <summary>
        /// Starts as an empty connection so GetIsConnected can be called before Connect; Connect
        /// replaces it.
        /// </summary>
        private DriveConnection DriveConnection { get; set; } = new DriveConnection();
        /// <summary>
        /// Kept for the engine's lifetime and passed in full to UpdateLogicalPorts by Initialize.
        /// </summary>
        private LocalConnectionSettings LocalConnectionSettings = new LocalConnectionSettings();

        /// <summary>
        /// Requires ActiveApiWrapper to be set. Serial logical ports open as Master and every other
        /// method opens as Slave; LogonTimeout reuses Timeout. A zero handle triggers one more open
        /// with the same settings, and the result is true only if the handle is then nonzero.
        /// </summary>
        public bool Connect(ConnectionInfo settings)
        {
            var driveConnectionSettings = new DriveConnectionSettings
            {
                Timeout = settings.Timeout,
                LogonTimeout = settings.Timeout,
                ConnectionMethod = ConnectionMethod,
                DataDirection = Driver.CommunicationApiWrapper.IsSerialLogicalPort(ConnectionMethod) ? DataDirection.Master : DataDirection.Slave,
                IpAddress = settings.IpAddress,
                UnitNo = settings.DeviceNo
            };

            DriveConnection = ActiveApiWrapper.OpenConnection(driveConnectionSettings);
            // Settings are attached to the first attempt's result; a second attempt's result gets
            // them below only if it has none.
            DriveConnection.Settings = driveConnectionSettings;
            if (DriveConnection.ConnectionHandle == IntPtr.Zero)
                DriveConnection = ActiveApiWrapper.OpenConnection(driveConnectionSettings);
            if (DriveConnection.Settings == null)
                DriveConnection.Settings = driveConnectionSettings;
            return DriveConnection.ConnectionHandle != IntPtr.Zero;
        }

        public bool Disconnect()
        {
            var driveConnection = DriveConnection;
            // Simulation is stopped first and that result is ignored; the return value reflects
            // only CloseConnection.
            if (IsSimulationActive) StopSimulation();
            return ActiveApiWrapper.CloseConnection(ref driveConnection);
        }

        public bool GetIsConnected()
        {
            // Reads the stored connection, which before Connect is the default DriveConnection.
            return DriveConnection.IsConnected;
        }

        /// <summary>
        /// Succeeds only when the wrapper returns true and reports error code 0, and value stays 0
        /// on failure. suppressComErrors skips the popup event but the method still returns false.
        /// </summary>
        public bool GetRegisterValue(int register, bool isConnectionParameter, out ushort value, bool suppressComErrors = false)
        {
            value = 0;
            byte[] response;
            int errorCode;
            var driveConnection = DriveConnection;
            if (!ActiveApiWrapper.ReadRegister(ref driveConnection, register, ConnectionMethod, isConnectionParameter, out response, out errorCode) || errorCode != 0)
            {
                if (!suppressComErrors)
                    HandleCommErrorCode(errorCode);
                return false;
            }

            // The reply's byte count is at index 2 and its data starts at index 3; see
            // IntifyResponse.
            value = IntifyResponse(response);
            return true;
        }

        //Note: This is 16 bit reads
        public bool GetContinuousRegisterValues(int startRegisterAddress, bool areConnectionParameters, uint noOfRegisters, out byte[] returnData)
        {
            var driveConnection = DriveConnection;
            byte[] response = new byte[0];
            returnData = new byte[0];

            // Reads in blocks of up to 16 registers: start 100 with 40 registers reads 100 (16),
            // 116 (16) and 132 (8). Zero registers returns true with empty data.
            var registers = DivideRegisters(startRegisterAddress, noOfRegisters);

            foreach (var register in registers)
            {
                byte[] individualResponse = new byte[0];
                int errorCode;
                if (!ActiveApiWrapper.ReadRegisters(ref driveConnection, register.Key, ConnectionMethod, register.Value, areConnectionParameters, out response, out errorCode) || errorCode != 0)
                {
                    HandleCommErrorCode(errorCode);
                    // When a block fails, returnData keeps the bytes of the blocks already read.
                    return false;
                }

                individualResponse = ByteArrayifyResponse(response);

                // Each block's data bytes, two per register, are appended in the order the blocks
                // were read.
                returnData = returnData.Concat(individualResponse).ToArray();
            }

            return true;
        }

        /// <summary>
        /// Same read path as GetRegisterValue, but uses the parameter's register number and always
        /// reports errors.
        /// </summary>
        public bool GetParameterValue(IParameter parameter, bool isConnectionParameter, out ushort value)
        {
            value = 0;
            byte[] response;
            int errorCode;
            var driveConnection = DriveConnection;
            if (!ActiveApiWrapper.ReadRegister(ref driveConnection, parameter.RegisterNumber, ConnectionMethod, isConnectionParameter, out response, out errorCode) || errorCode != 0)
            {
                HandleCommErrorCode(errorCode);
                return false;
            }

            value = IntifyResponse(response);
            return true;
        }

        public bool SetRegisterValue(int register, bool isConnectionParameter, ushort value)
        {
            int errorCode;
            var driveConnection = DriveConnection;
            var success = ActiveApiWrapper.WriteRegister(ref driveConnection, register, ConnectionMethod, isConnectionParameter, value, out errorCode);
            if (!success || errorCode != 0)
            {
                // HandleCommErrorCode ignores code 0, so a failed call that reports 0 raises no
                // popup but still returns false.
                HandleCommErrorCode(errorCode);
            }

            return success && errorCode == 0;
        }

        public bool SetContinuousRegisterValues(int register, bool areConnectionParameters, byte[] data)
        {
            var driveConnection = DriveConnection;

            // Register count is data.Length / 2, so 10 bytes write 5 registers; with an odd length
            // the last byte is not sent.
            var registers = DivideRegisters(register, (uint) data.Length / 2);
            var dataStartIndex = 0;

            foreach (var individualRegister in registers)
            {
                int errorCode;
                var individualData = new byte[individualRegister.Value * 2];
                // dataStartIndex walks the buffer so each block takes its next Value*2 bytes. For
                // 40 bytes, blocks of 16 and 4 registers take bytes 0-31 and 32-39.
                Array.Copy(data, dataStartIndex, individualData, 0, individualRegister.Value * 2);
                dataStartIndex += (int) individualRegister.Value * 2;
                if (!ActiveApiWrapper.WriteRegisters(ref driveConnection, individualRegister.Key, ConnectionMethod, areConnectionParameters, individualData, out errorCode) || errorCode != 0)
                {
                    HandleCommErrorCode(errorCode);
                    // Blocks written before the failing one stay written.
                    return false;
                }
            }

            return true;
        }

        public bool SetParameterValue(IParameter parameter, bool isConnectionParameter, ushort value)
        {
            int errorCode;
            var driveConnection = DriveConnection;
            var success = ActiveApiWrapper.WriteRegister(ref driveConnection, parameter.RegisterNumber, ConnectionMethod, isConnectionParameter, value, out errorCode);
            if (!success || errorCode != 0)
            {
                HandleCommErrorCode(errorCode);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Every parameter is read even after a failure; success is the AND of all reads, and
        /// failed entries hold 0. A repeated parameter makes ToDictionary throw.
        /// </summary>
        public bool GetParameterValues(List<IParameter> parameters, bool areConnectionParameters, out Dictionary<IParameter, ushort> values)
        {
            var success = true;

            values = parameters.ToDictionary(parameter => parameter, p =>
            {
                ushort value;
                success &= GetParameterValue(p, areConnectionParameters, out value);
                return value;
            });

            return success;
        }

        public Dictionary<IParameter, bool> SetParameterValues(Dictionary<IParameter, ushort> parameters, bool areParameterValues)
        {
            // Each entry is written with areParameterValues passed as the isConnectionParameter
            // flag. The result maps each parameter to the outcome of its own write.
            return parameters.ToDictionary(parameter => parameter.Key, parameter => SetParameterValue(parameter.Key, areParameterValues, parameter.Value));
        }

        #endregion

        /// <summary>
        /// Switches the active wrapper without reloading anything. Choosing Simulation selects a
        /// null wrapper unless Initialize loaded the simulation library.
        /// </summary>
        public void SetConnectionMethod(ConnectionMethod method)
        {
            ConnectionMethod = method;
        }

        #region Helpers

        /// <summary>
        /// Code 0 means no error, so nothing is raised for it. Code 2 (Modbus illegal data address)
        /// and codes 0x21 to 0x24 each map to a dedicated popup type; any other code goes out
        /// through the generic event with its number.
        /// </summary>
        private void HandleCommErrorCode(int errorCode)
        {
            if (errorCode == 0)
                return;

            switch (errorCode)
            {
                case 2:
                    FireNotificationPopupEvent(NotificationPopupType.ModbusResponseIllegalDataAddress);
                    break;
                case 0x21:
                    FireNotificationPopupEvent(NotificationPopupType.ModbusResponseSore52DisabledCannotWrite);
                    break;
                case 0x22:
                    FireNotificationPopupEvent(NotificationPopupType.ModbusResponseSvonOnCannotWrite);
                    break;
                case 0x23:
                    FireNotificationPopupEvent(NotificationPopupType.ModbusResponseWriteProtectedRegister);
                    break;
                case 0x24:
                    FireNotificationPopupEvent(NotificationPopupType.ModbusResponseUnablSelectDevice);
                    break;
                default:
                    FireNotificationPopupEvent(NotificationPopupType.ModbusErrorResponse, errorCode);
                    break;
            }
        }

        private void FireNotificationPopupEvent(NotificationPopupType type, int errorCode = 0)
        {
            if (errorCode != 0)
            {
                // A nonzero code goes to the generic event, and the type argument is not used.
                this.FireEvent(GenericCommErrorNotificationPopupEvent, errorCode);
                return;
            }

            this.FireEvent(NotificationPopupEvent, type);
        }

        /// <summary>
        /// Splits a range into blocks of at most 16 registers, keyed by start address; the
        /// addresses rise, so keys never repeat.
        /// </summary>
        private Dictionary<int, uint> DivideRegisters(int startRegisterAddress, uint noOfRegisters)
        {
            var registerDictionary = new Dictionary<int, uint>();
            while (noOfRegisters > 0)
            {
                if (noOfRegisters > 16)
                {
                    registerDictionary.Add(startRegisterAddress, 16);
                    startRegisterAddress += 16;
                    noOfRegisters -= 16;
                }
                else
                {
                    registerDictionary.Add(startRegisterAddress, noOfRegisters);
                    noOfRegisters = 0;
                }
            }

            return registerDictionary;
        }

        //Expected format: "0x30 0x32 0x00"
        private static string StringifyResponse(byte[] response)
        {
            // The byte count at index 2, minus 2, gives how many data bytes are formatted. Each is
            // written as "0x.. " with a trailing space, so a count of 5 formats bytes 3 to 5.
            int noBytes = response[2] - 2;

            var stringResponse = new System.Text.StringBuilder(noBytes * 2);
            for (int i = 0; i < noBytes; i++)
            {
                stringResponse.AppendFormat("0x{0:x2} ", response[3 + i]);
            }

            return stringResponse.ToString();
        }

        /// <summary>
        /// Treats index 2 as the byte count and the data from index 3 as big-endian. Data 0x12 0x34
        /// is reversed to 0x34 0x12, which BitConverter reads on a little-endian host as 0x1234. A
        /// single data byte is returned as is, and with more than two bytes only the last two form
        /// the value.
        /// </summary>
        private static ushort IntifyResponse(byte[] response)
        {
            var byteCount = (int) response[2];
            var responseArray = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                responseArray[i] = response[3 + i];
            }

            if (responseArray.Length < 2) return responseArray[0];
            return BitConverter.ToUInt16(responseArray.Reverse().ToArray(), 0);
        }

        private static byte[] ByteArrayifyResponse(byte[] response)
        {
            // Copies exactly the counted data bytes, so callers that concatenate replies get data
            // without the header.
            int noBytes = response[2]; // 2 = Byte Count

            var responseArray = new byte[noBytes];
            for (int i = 0; i < noBytes; i++)
            {
                responseArray[i] = response[3 + i];
            }

            return responseArray;
        }
        #endregion
        #region Simulation

        /// <summary>
        /// The simulation helpers return false (or 0) when no simulation library was loaded, so
        /// they can be called in any mode.
        /// </summary>
        public bool SetSimulatedValue(int portValue, int simulatedValue)
        {
            if (SimulatedCommunicationApiWrapper == null)
                return false;

            return SimulatedCommunicationApiWrapper.WriteSimulatedValue(portValue, simulatedValue);
        }

        public int GetSimulatedValue(int portValue, out int result)
        {
            if (SimulatedCommunicationApiWrapper != null)
                return SimulatedCommunicationApiWrapper.ReadSimulatedValue(portValue, out result);

            // Without a simulation wrapper, the method returns 0 and sets result to 1.
            result = 1;
            return 0;
        }

        public bool ResetSimulatedValue(int portValue)
        {
            if (SimulatedCommunicationApiWrapper == null)
                return false;

            return SimulatedCommunicationApiWrapper.ResetSimulatedValue(portValue);
        }

        public bool StartSimulation(uint frequency, uint interval)
        {
            if (SimulatedCommunicationApiWrapper == null)
                return false;

            return SimulatedCommunicationApiWrapper.StartSimulation(frequency, interval);
        }

        public bool StopSimulation()
        {
            if (SimulatedCommunicationApiWrapper == null)
                return false;

            return SimulatedCommunicationApiWrapper.StopSimulation();
        }

        public bool StepSimulation(uint frequency, uint interval)
        {
            if (SimulatedCommunicationApiWrapper == null)
                return false;

            return SimulatedCommunicationApiWrapper.StepSimulation(frequency, interval);
        }

        public bool ResetSimulation()
        {
            // Resets by running the simulation library's initialization again; returns false when
            // none is loaded.
            return SimulatedCommunicationApiWrapper?.InitializeDll() ?? false;
        }
        #endregion
    }
}
