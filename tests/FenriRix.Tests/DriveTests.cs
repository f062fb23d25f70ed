using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using FenriRix.Base;
using FenriRix.Base.Data;
using Microsoft.Win32;
using Xunit;

namespace FenriRix.Tests
{
    [CollectionDefinition(nameof(DriveTests), DisableParallelization = true)]
    public class DriveCollection { }

    /// <summary>
    /// The drive jobs through the engines composed from the engine assemblies that
    /// ComposableApp.GetCatalogs lists, a copy of that list, as ComposableApp can't load under
    /// Mono; on the sample drive model QZ300 and the stand-ins of stubs/native: the drive simulator
    /// and the communication platform with a drive at 127.0.0.1.
    /// </summary>
    [Collection(nameof(DriveTests))]
    public class DriveTests : IDisposable
    {
        private static readonly string Output = Path.GetDirectoryName(typeof(DriveTests).Assembly.Location);
        private readonly CompositionContainer _Container;
        private readonly IDatabaseEngine _Database;
        private readonly IParameterEngine _Parameters;
        private readonly ICommunicationEngine _Communication;
        private readonly IDriveStateEngine _Drive;
        private readonly ICompilationEngine _Compiler;
        private readonly List<NotificationPopupType> _Popups = new List<NotificationPopupType>();

        public DriveTests()
        {
            // The communication platform's install path, as its installer records it.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ixbeza Electric Corp.\Integration Communication Platform"))
                key.SetValue("Install Path", Path.Combine(Output, "CommPlatform"));
            // The drive models where the program keeps them, a folder of this machine that every test run shares.
            // A file as new as ours stays; a newer one is copied beside it and swapped in by name, as another run's
            // test host may have the old library loaded and crashes if it is rewritten in place.
            foreach (var file in Directory.GetFiles(Path.Combine(Output, "DriveModels"), "*", SearchOption.AllDirectories))
            {
                var target = Directories.GetAppDriveModelsDirectoryPath() + file.Substring(Path.Combine(Output, "DriveModels").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target) || File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(target))
                {
                    var copy = target + "." + Guid.NewGuid().ToString("N");
                    File.Copy(file, copy);
                    if (File.Exists(target))
                        File.Replace(copy, target, null);
                    else
                        File.Move(copy, target);
                }
            }
            Directory.CreateDirectory(Directories.GetAppDataDirectoryPath());

            _Container = new CompositionContainer(new AggregateCatalog(
                new TypeCatalog(typeof(ComposerTests.TestOutputConsole)),
                new AssemblyCatalog(typeof(Database.Engine.DatabaseEngine).Assembly),
                new AssemblyCatalog(typeof(Parameter.Engine.ParameterEngine).Assembly),
                new AssemblyCatalog(typeof(Communication.Engine.CommunicationEngine).Assembly),
                new AssemblyCatalog(typeof(DriveState.Engine.DriveStateEngine).Assembly),
                new AssemblyCatalog(typeof(Compilation.Engine.CompilationEngine).Assembly)));
            _Database = _Container.GetExportedValue<IDatabaseEngine>();
            _Parameters = _Container.GetExportedValue<IParameterEngine>();
            _Communication = _Container.GetExportedValue<ICommunicationEngine>();
            _Drive = _Container.GetExportedValue<IDriveStateEngine>();
            _Compiler = _Container.GetExportedValue<ICompilationEngine>();
            _Communication.NotificationPopupEvent += (sender, type) => _Popups.Add(type);
        }

        public void Dispose()
        {
            if (_Communication.IsApiInitialized())
                _Drive.Disconnect();
            _Drive.Deinitialize();
            _Communication.Deinitialize();
            _Parameters.Deinitialize();
            _Database.Deinitialize();
            _Container.Dispose();
        }

        /// <summary>What the program does on Connect: the model's engines, then the drive state engine's Connect.</summary>
        private ConnectResult Connect(ConnectionMethod method, string driveIp = "127.0.0.1")
        {
            Assert.True(_Database.Initialize(Directories.GetAppDriveModelsDirectoryPath(), "QZ300", "1"));
            var model = _Database.GetDriveModelInfo();
            Assert.True(_Parameters.Initialize(_Database.GetDriveModelDirectory(),
                method == ConnectionMethod.Simulation ? model.ParameterSimulationDllName : model.ParameterDllName));
            _Drive.Initialize(model, _Database.GetStatusParameterNames().ToDictionary(s => s.Key,
                s => int.TryParse(s.Value, out var register) ? new ParameterInfo { RegisterNumber = register } : (IParameter)_Parameters.GetParameterInfo(s.Value)));
            _Compiler.Initialize(_Database.GetBlocks(), _Database.GetSpecialConnections().Where(c => c.Type == SpecialConnectionType.BaseMux || c.Type == SpecialConnectionType.Feedback),
                _Database.GetConnectionParameterIds());
            return _Drive.Connect(new ConnectionInitializationProperties
            {
                ConnectionMethod = method, DriveSeries = "QZ300", Platform = "1", DeviceAddress = 1, Timeout = 300,
                DeviceIpAddress = driveIp, DriveIpAddress = driveIp
            }, new List<string>());
        }

        /// <summary>Analog input A1 linked to the analog output, compiled and downloaded as the program does.</summary>
        private (CompilationResult Result, CompilationEngineTests.TestLink Link) Download()
        {
            var templates = _Database.GetBlocks().ToList();
            var input = new Placed(templates.Single(b => b.DisplayName == "AI A1"), 1);
            var output = new Placed(templates.Single(b => b.DisplayName == "AO"), 2);
            var link = new CompilationEngineTests.TestLink { SourceBlock = input, SourcePort = input.Ports.Single(), TargetBlock = output, TargetPort = output.Ports.Single() };
            var groups = new List<BlockGroup> { new BlockGroup(1, false, new IBlock[] { input, output }, new[] { link }) };

            Assert.Empty(_Compiler.PreCompile(groups));
            var result = _Compiler.CompileConnections(groups, 6, 1);
            Assert.True(result.Successful);
            _Drive.SaveCompilationData(result, input.ParameterIds.Concat(output.ParameterIds).Select(_Parameters.GetParameterInfo));
            Assert.Equal(DownloadResult.Success, _Drive.Download(DownloadOption.Program | DownloadOption.RelatedParameters, true));
            return (result, link);
        }

        /// <summary>The drive's connection parameters in database order up to the first 0, as the program uploads them.</summary>
        private List<UploadedConnector> UploadedConnectors()
        {
            var connectors = new List<UploadedConnector>();
            foreach (var id in _Database.GetConnectionParameterIds())
            {
                var parameter = _Parameters.GetParameterInfo(id);
                Assert.True(_Communication.GetRegisterValue(parameter.RegisterNumber, true, out var value));
                if (value == 0) break;
                connectors.Add(new UploadedConnector(parameter.Name, connectors.Count + 1, value));
            }
            return connectors;
        }

        private static bool Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void TheSimulatedDriveConnectsAndKeepsAWrittenParameter()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            Assert.True(_Communication.IsSimulationActive);

            Assert.Equal(WriteParameterResult.Success, _Drive.ParameterWrite("A1-02", 2));
            Assert.True(_Communication.GetParameterValue(_Parameters.GetParameterInfo("A1-02"), false, out var value));
            Assert.Equal(2, value);
        }

        [Fact]
        public void ADownloadedProgramIsInTheConnectionParametersAndUploadsAsItWasDrawn()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            var (result, _) = Download();

            foreach (var connector in result.CompiledConnectors)
            {
                Assert.True(_Communication.GetRegisterValue(_Parameters.GetParameterInfo(connector.ParameterId).RegisterNumber, true, out var value));
                Assert.Equal(connector.RegisterValue, value);
            }
            var checksumStart = _Parameters.GetParameterInfo(_Database.GetStatusParameterNames()["CHKSUM"]).RegisterNumber;
            Assert.True(_Communication.GetContinuousRegisterValues(checksumStart, true, 8, out var onDrive));
            Assert.Equal(result.CheckSum, onDrive);

            var uploaded = _Compiler.Decompile(UploadedConnectors(), _Database.GetSubroutinePorts().ToList());
            var group = uploaded.Groups.Single();
            var link = group.UploadedSubGroups.Single().Links.Single();
            Assert.Equal(3, group.Blocks.Single(b => b.Number == link.SourceBlockNumber).Id);
            Assert.Equal(4, group.Blocks.Single(b => b.Number == link.TargetBlockNumber).Id);
        }

        [Fact]
        public void MonitoringShowsTheSimulatedInputOnItsLinkWhileTheSimulationRunsOrSteps()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            var (_, link) = Download();
            Assert.True(_Drive.SetMonitoringMode(true, null, false));
            var inputPort = link.SourcePort.Value;

            Assert.True(_Communication.StartSimulation(0, 500));
            Assert.True(_Communication.SetSimulatedValue(inputPort, 1234));
            Assert.True(Eventually(() => link.LiveData == "12.34%"), link.LiveData);

            Assert.True(_Communication.StopSimulation());
            Assert.True(_Communication.SetSimulatedValue(inputPort, 5000));
            Assert.Equal(5000, _Communication.GetSimulatedValue(inputPort, out var status));
            Assert.Equal(0, status);
            Thread.Sleep(300);
            Assert.Equal("12.34%", link.LiveData);

            Assert.True(_Communication.StepSimulation(1, 500));
            Assert.True(Eventually(() => link.LiveData == "50.00%"), link.LiveData);
        }

        [Fact]
        public void KeepingTheDrivesParametersTakesANegativeValueWithItsSign()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            Download();
            Assert.Equal(WriteParameterResult.Success, _Drive.ParameterWrite("H3-02", unchecked((ushort)-3000)));

            // The answer "keep the drive's parameters": they are uploaded into the project, then the program is written.
            Assert.Equal(DownloadResult.Success, _Drive.Download(DownloadOption.ControllerRunMode, true));
            Assert.Equal(-3000, _Parameters.GetParameterInfo("H3-02").CurrentValue);
        }

        [Fact]
        public void EraseLeavesNoProgramOnTheDrive()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            Download();
            Assert.NotEmpty(UploadedConnectors());

            Assert.True(_Drive.EraseDriveProgram());
            Assert.Empty(UploadedConnectors());
        }

        [Fact]
        public void TheDriveOverTcpConnectsAndRefusesWritesWithItsMemobusErrorCodes()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Ethernet));
            Assert.False(_Communication.IsSimulationActive);
            Assert.Equal(0.25, _Drive.GetCpuLoad());

            Assert.Equal(WriteParameterResult.Success, _Drive.ParameterWrite("A1-02", 1));
            // Above the upper limit (3): the drive answers 21h.
            Assert.Equal(WriteParameterResult.WriteFail, _Drive.ParameterWrite("A1-02", 9));
            // A monitor: the drive answers 23h.
            Assert.Equal(WriteParameterResult.WriteFail, _Drive.ParameterWrite("U1-21", 1));
            Assert.Equal(new List<NotificationPopupType> { NotificationPopupType.ModbusResponseSore52DisabledCannotWrite, NotificationPopupType.ModbusResponseWriteProtectedRegister }, _Popups);
            Assert.True(_Communication.GetParameterValue(_Parameters.GetParameterInfo("A1-02"), false, out var value));
            Assert.Equal(1, value);
        }

        [Fact]
        public void AConnectionToAnAddressWhereNoDriveAnswersTimesOut()
        {
            var openFailed = false;
            _Drive.ConnectionOpenFailedEvent += (sender, e) => openFailed = true;
            // Another address of this machine, where no drive is.
            Assert.Equal(ConnectResult.OpenCommunicationFailed, Connect(ConnectionMethod.Ethernet, "127.0.0.2"));
            Assert.True(openFailed);
            Assert.False(_Communication.GetIsConnected());
        }

        [Fact]
        public void AfterDeinitializeTheCommunicationApiIsNoLongerInitialized()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            Assert.True(_Drive.Disconnect());

            _Communication.Deinitialize();
            Assert.False(_Communication.IsApiInitialized());
        }

        [Fact]
        public void ADownloadWhoseConnectionsTheDriveRefusesFails()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            // A connection on a monitor register: the drive answers its write with 23h.
            var connectors = new[] { new CompiledConnector(1, "U1-21", 0x1234, "", 3, 1, 1) };
            _Drive.SaveCompilationData(new CompilationResult(connectors, new CompiledConnection[0], new CompiledConnection[0], new byte[16], null), new IParameter[0]);

            Assert.Equal(DownloadResult.WriteConnectionParametersFailed, _Drive.Download(DownloadOption.ProgramOnly, true));
        }

        [Fact]
        public void ASimulatorThatFailsToStartGivesNoConnection()
        {
            // A drive model folder with the simulator but without the parameter table it starts from.
            var platform = Guid.NewGuid().ToString("N");
            var folder = Path.Combine(Directories.GetAppDriveModelsDirectoryPath(), "QZ300 " + platform);
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Output, "DriveModels", "QZ300 1", "GEM.dll"), Path.Combine(folder, "GEM.dll"));
            try
            {
                Assert.Equal(ConnectResult.OpenCommunicationFailed, _Drive.Connect(new ConnectionInitializationProperties
                {
                    ConnectionMethod = ConnectionMethod.Simulation, DriveSeries = "QZ300", Platform = platform, DeviceAddress = 1, Timeout = 300
                }, new List<string>()));
                Assert.False(_Communication.IsSimulationActive);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ADriveWithFewerConnectionsThanItsModelCountsTheOnesItHas()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            // This drive has 14 of the model's 16 connections: CON15 and CON16 are registers it doesn't have.
            var statusRegisters = _Database.GetStatusParameterNames().ToDictionary(s => s.Key,
                s => int.TryParse(s.Value, out var register) ? new ParameterInfo { RegisterNumber = register } : (IParameter)_Parameters.GetParameterInfo(s.Value));
            statusRegisters["CON15"] = new ParameterInfo { RegisterNumber = 0x3015 };
            statusRegisters["CON16"] = new ParameterInfo { RegisterNumber = 0x3016 };
            _Drive.Initialize(_Database.GetDriveModelInfo(), statusRegisters);

            Assert.Equal(ConnectResult.Success, _Drive.VerifyConnection(new List<string>(), false));
            Assert.Equal(14, _Drive.GetMaxSupportedConnections());

            // With 15 of them, only CON16 is missing.
            statusRegisters["CON15"] = _Parameters.GetParameterInfo("Q1-15");
            _Drive.Initialize(_Database.GetDriveModelInfo(), statusRegisters);
            Assert.Equal(ConnectResult.Success, _Drive.VerifyConnection(new List<string>(), false));
            Assert.Equal(15, _Drive.GetMaxSupportedConnections());
        }

        /// <summary>A template block placed on a page under a number, as the program's block model.</summary>
        private class Placed : IBlock
        {
            private readonly IBlock _Template;

            public Placed(IBlock template, int number)
            {
                _Template = template;
                Number = number;
                Ports = template.Ports;
            }

            public int Id => _Template.Id;
            public int Number { get; }
            public IEnumerable<IPort> Ports { get; set; }
            public int BlockTabId => _Template.BlockTabId;
            public int BlockSubTabId => _Template.BlockSubTabId;
            public int BlockOrder => _Template.BlockOrder;
            public string DisplayName => _Template.DisplayName;
            public string Description => _Template.Description;
            public string DetailedDescription => _Template.DetailedDescription;
            public bool UseOnce => _Template.UseOnce;
            public string GraphicOneTextLineOne => _Template.GraphicOneTextLineOne;
            public string GraphicOneTextLineTwo => _Template.GraphicOneTextLineTwo;
            public string HexColor => _Template.HexColor;
            public IEnumerable<string> ParameterIds => _Template.ParameterIds;
            public IEnumerable<IBitParameter> BitParameters => _Template.BitParameters;
            public Dictionary<string, int> HiddenParameterIdsAndValues => _Template.HiddenParameterIdsAndValues;
            public Dictionary<string, int> AnalogOutputParameterIdsAndValues => _Template.AnalogOutputParameterIdsAndValues;
            public byte[] Image => null;
            public Point Position => new Point();
            public bool IsCommentSynced => _Template.IsCommentSynced;
            public int? BlockPairGroupId => _Template.BlockPairGroupId;
            public bool RequiresProMode => _Template.RequiresProMode;
            public string HelpFileLink => _Template.HelpFileLink;
            public bool SimulatedInputEnabled => _Template.SimulatedInputEnabled;
        }
    }
}
