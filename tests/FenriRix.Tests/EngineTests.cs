using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Communication.Engine.Driver;
using Communication.Engine.Driver.DataStructures;
using Communication.Engine.Driver.DataStructures.PortInfoSerialization;
using Communication.Engine.Driver.Utilities;
using DriveState.Engine;
using FenriRix.Base;
using FenriRix.Base.Enums;
using Parameter.Engine;
using Xunit;

namespace FenriRix.Tests
{
    /// <summary>
    /// The communication, parameter and drive state engines through their own code, with the
    /// native stand-ins of stubs/native laid beside the tests (CommPlatform/, DriveModels/).
    /// </summary>
    public class EngineTests
    {
        private static readonly string Output = Path.GetDirectoryName(typeof(EngineTests).Assembly.Location);
        private static readonly string ModelFolder = Path.Combine(Output, "DriveModels", "QZ300 1");

        [Fact]
        public void Crc16OfAMemobusFrameIsLowByteFirst()
        {
            // Read 10 registers from 0 of unit 1: the well-known frame ends C5 CD.
            Assert.Equal(new byte[] { 0xC5, 0xCD }, CRC16Calculator.calculate(new byte[] { 1, 3, 0, 0, 0, 0x0A }));
        }

        [Fact]
        public void LogicalPortsWrittenToPortInfoXmlAreFoundAgainByIpOrComPort()
        {
            var platform = Path.Combine(Output, "CommPlatform");
            var wrapper = new CommunicationApiWrapper(platform, NativeMethods.LoadLibrary(Path.Combine(platform, "CMIF.dll")));
            Directory.CreateDirectory(Directories.GetAppDataDirectoryPath());
            for (var i = 1; i <= 16; i++)
                wrapper.ClearLogicalPortInfo(i);

            var settings = new LocalConnectionSettings();
            settings.AddLogicalPort(new EthernetPort(1, "127.0.0.1") { DeviceListNo = 1 });
            settings.AddLogicalPort(new SerialPort(5, 3, 1, 19200) { DeviceListNo = 2 });
            Assert.True(wrapper.UpdateLogicalPorts(settings, 1));
            Assert.True(wrapper.UpdateLogicalPorts(settings, 5));

            // A known IP on socket port 502 or a known COM port gets its port and device list
            // number back; anything else gets the next free ones.
            Assert.Equal(1, wrapper.GetLogicalPortInfo(ConnectionMethod.Ethernet, -1, "127.0.0.1"));
            Assert.Equal(5, wrapper.GetLogicalPortInfo(ConnectionMethod.Rs485, 3, "0"));
            Assert.Equal(2, wrapper.GetLogicalPortInfo(ConnectionMethod.Ethernet, -1, "127.0.0.2"));
            Assert.Equal(6, wrapper.GetLogicalPortInfo(ConnectionMethod.Rs485, 4, "0"));
            Assert.Equal(2, wrapper.GetFirstAvailableDeviceListNumber(3, "0"));
            Assert.Equal(3, wrapper.GetFirstAvailableDeviceListNumber(-1, "127.0.0.2"));
            var xml = File.ReadAllText(Path.Combine(Directories.GetAppDataDirectoryPath(), "PortInfo.xml"));
            Assert.Contains("<BaundRate>19200</BaundRate>", xml);
        }

        [Fact]
        public void ParameterInfoComesFromTheLibraryUnderTheNamesNumericId()
        {
            var engine = new ParameterEngine();
            Assert.True(engine.Initialize(ModelFolder, "QZ300Param.dll"));
            try
            {
                // "H1-02" is asked for as 8102, "Q1-01" as 17101.
                var info = engine.GetParameterInfo("H1-02");
                Assert.Equal((0x0401, 0, 3, 4), (info.RegisterNumber, info.LowerLimit, info.UpperLimit, info.SelectValues.Count));
                Assert.Equal(0x2001, engine.GetParameterInfo("Q1-01").RegisterNumber);
                Assert.Equal(0x2400, engine.GetMonitorParameterRegister("Q1-01"));
                Assert.True(engine.SetParameterValue("H1-02", 3));
                Assert.Equal(3, engine.GetParameterInfo("H1-02").CurrentValue);
                Assert.False(engine.SetParameterValue("H1-02", 9));
                Assert.Null(engine.GetParameterInfo("H1"));
            }
            finally
            {
                engine.Deinitialize();
            }
        }

        [Fact]
        public void EveryDownloadTheProgramOffersReachesTheCaseThatDoesIt()
        {
            var drive = new RegisterDrive();
            var parameters = new ParameterEngine();
            Assert.True(parameters.Initialize(ModelFolder, "QZ300Param.dll"));
            var engine = new DriveStateEngine();
            var container = new CompositionContainer();
            container.ComposeExportedValue<ICommunicationEngine>(drive);
            container.ComposeExportedValue<IParameterEngine>(parameters);
            container.ComposeExportedValue<IOutputConsole>(drive);
            container.ComposeParts(engine);
            engine.Initialize(new DriveModel(), new Dictionary<string, IParameter>
            {
                ["PROGEN"] = new ParameterInfo { RegisterNumber = 0x2082 },
                ["ROMENTER"] = new ParameterInfo { RegisterNumber = 0x0910 },
                ["SWID"] = new ParameterInfo { RegisterNumber = 0x2084 },
                ["CHKSUM"] = new ParameterInfo { RegisterNumber = 0x2090 }
            });
            try
            {
                var related = new ParameterInfo { Name = "H1-02", RegisterNumber = 0x0401, UpperLimit = 3, CurrentValue = 2 };
                engine.SetRelatedParameters(new[] { related });
                engine.SetConnectionParameters(new[] { new CompiledConnector(1, "Q1-01", 0x1234, "", 1, 1, 1) });

                // Program checks the drive's related parameters first; the overwrite and
                // simulation variants write them; ControllerRunMode reads them from the drive.
                foreach (var (option, result, driveValue, softwareValue) in new[]
                {
                    (DownloadOption.Program, DownloadResult.DifferentRelatedParametersDetected, 1, 2),
                    (DownloadOption.ProgramOnly, DownloadResult.Success, 1, 2),
                    (DownloadOption.Program | DownloadOption.RelatedParameters, DownloadResult.Success, 2, 2),
                    (DownloadOption.RelatedParameters, DownloadResult.Success, 2, 2),
                    (DownloadOption.Simulation, DownloadResult.Success, 2, 2),
                    (DownloadOption.ControllerRunMode, DownloadResult.Success, 1, 1)
                })
                {
                    drive.Registers[0x0401] = 1;
                    drive.Registers[0x2001] = 0;
                    related.CurrentValue = 2;
                    Assert.Equal((option, result), (option, engine.Download(option, true)));
                    Assert.Equal((option, driveValue, softwareValue), (option, (int)drive.Registers[0x0401], related.CurrentValue));
                    Assert.Equal(result == DownloadResult.Success ? 0x1234 : 0, drive.Registers[0x2001]);
                }
            }
            finally
            {
                engine.Deinitialize();
                parameters.Deinitialize();
            }
        }

        [Fact]
        public void ANameWithLettersAfterItsLeadingLetterIsNoParameter()
        {
            var engine = new ParameterEngine();
            Assert.True(engine.Initialize(ModelFolder, "QZ300Param.dll"));
            try
            {
                // "Hold" gives "8old", no number: it names no parameter, not parameter 0.
                Assert.Null(engine.GetParameterInfo("Hold"));
            }
            finally
            {
                engine.Deinitialize();
            }
        }

        [Fact]
        public void AConnectionThroughOneRelayOpens()
        {
            var platform = Path.Combine(Output, "CommPlatform");
            var wrapper = new CommunicationApiWrapper(platform, NativeMethods.LoadLibrary(Path.Combine(platform, "CMIF.dll")));
            var settings = new DriveConnectionSettings { RelayCount = 1 };
            settings.RelayPathList.Add(new RelayParameters { LineNumber = 1, DeviceId = 2, ModuleAddress = 3 });

            var connection = wrapper.OpenConnection(settings);
            Assert.NotEqual(IntPtr.Zero, connection.ConnectionHandle);
            Assert.True(wrapper.CloseConnection(ref connection));
        }

        /// <summary>
        /// A drive reduced to its register memory, as the drive state engine sees it through
        /// ICommunicationEngine; it counts as a simulation, so the engine skips its waits.
        /// </summary>
        private class RegisterDrive : ICommunicationEngine, IOutputConsole
        {
            public readonly ConcurrentDictionary<int, ushort> Registers = new ConcurrentDictionary<int, ushort>();
            public bool IsSimulationActive => true;
            public bool GetIsConnected() => true;
            public bool GetRegisterValue(int register, bool isConnectionParameter, out ushort value, bool suppressComErrors = false) => Registers.TryGetValue(register, out value) || true;
            public bool GetParameterValue(IParameter parameter, bool isConnectionParameter, out ushort value) => GetRegisterValue(parameter.RegisterNumber, false, out value);
            public bool SetRegisterValue(int register, bool isConnectionParameter, ushort value) => (Registers[register] = value) == value;
            public bool SetParameterValue(IParameter parameter, bool isConnectionParameter, ushort value) => SetRegisterValue(parameter.RegisterNumber, false, value);
            public bool SetContinuousRegisterValues(int register, bool areConnectionParameters, byte[] data) =>
                Enumerable.Range(0, data.Length / 2).All(i => SetRegisterValue(register + i, true, (ushort)(data[2 * i] << 8 | data[2 * i + 1])));
            public void Print(string text) { }
            public void Clear() { }
            public CommunicationInitializeResult Initialize(ConnectionInitializationProperties connectionProperties) => throw new NotSupportedException();
            public bool Connect(ConnectionInfo settings) => throw new NotSupportedException();
            public bool Disconnect() => throw new NotSupportedException();
            public bool GetContinuousRegisterValues(int register, bool areConnectionParameters, uint noOfRegisters, out byte[] data) => throw new NotSupportedException();
            public bool GetParameterValues(List<IParameter> parameters, bool areConnectionParameters, out Dictionary<IParameter, ushort> values) => throw new NotSupportedException();
            public bool SetSimulatedValue(int portValue, int simulatedValue) => throw new NotSupportedException();
            public int GetSimulatedValue(int portValue, out int result) => throw new NotSupportedException();
            public bool ResetSimulatedValue(int portValue) => throw new NotSupportedException();
            public bool StartSimulation(uint frequency, uint interval) => throw new NotSupportedException();
            public bool StopSimulation() => throw new NotSupportedException();
            public bool StepSimulation(uint frequency, uint interval) => throw new NotSupportedException();
            public bool ResetSimulation() => throw new NotSupportedException();
            public Dictionary<IParameter, bool> SetParameterValues(Dictionary<IParameter, ushort> parameterValues, bool areConnectionParameters) => throw new NotSupportedException();
            public void SetConnectionMethod(ConnectionMethod method) => throw new NotSupportedException();
            public event EventHandler<NotificationPopupType> NotificationPopupEvent;
            public event EventHandler<int> GenericCommErrorNotificationPopupEvent;
            public event EventHandler CmServerDeviceListNoUnavailableEvent;
            public bool IsApiInitialized() => true;
            public void Deinitialize() { }
        }
    }
}
