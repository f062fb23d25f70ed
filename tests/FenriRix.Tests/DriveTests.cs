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
    /// The drive jobs through the engines composed as the program composes them (006's catalogs),
    /// on the sample drive model QZ300 and the stand-ins of stubs/native: the drive simulator and
    /// the communication platform with a drive at 127.0.0.1.
    /// </summary>
    [Collection(nameof(DriveTests))]
    public class DriveTests : IDisposable
    {
        private static readonly string Output = Path.GetDirectoryName(typeof(DriveTests).Assembly.Location);
        private readonly CompositionContainer container;
        private readonly IDatabaseEngine database;
        private readonly IParameterEngine parameters;
        private readonly ICommunicationEngine communication;
        private readonly IDriveStateEngine drive;
        private readonly ICompilationEngine compiler;
        private readonly List<NotificationPopupType> popups = new List<NotificationPopupType>();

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
                    if (File.Exists(target)) File.Replace(copy, target, null); else File.Move(copy, target);
                }
            }
            Directory.CreateDirectory(Directories.GetAppDataDirectoryPath());

            container = new CompositionContainer(new AggregateCatalog(
                new TypeCatalog(typeof(ComposerTests.TestOutputConsole)),
                new AssemblyCatalog(typeof(Database.Engine.DatabaseEngine).Assembly),
                new AssemblyCatalog(typeof(Parameter.Engine.ParameterEngine).Assembly),
                new AssemblyCatalog(typeof(Communication.Engine.CommunicationEngine).Assembly),
                new AssemblyCatalog(typeof(DriveState.Engine.DriveStateEngine).Assembly),
                new AssemblyCatalog(typeof(Compilation.Engine.CompilationEngine).Assembly)));
            database = container.GetExportedValue<IDatabaseEngine>();
            parameters = container.GetExportedValue<IParameterEngine>();
            communication = container.GetExportedValue<ICommunicationEngine>();
            drive = container.GetExportedValue<IDriveStateEngine>();
            compiler = container.GetExportedValue<ICompilationEngine>();
            communication.NotificationPopupEvent += (sender, type) => popups.Add(type);
        }

        public void Dispose()
        {
            if (communication.IsApiInitialized())
                drive.Disconnect();
            drive.Deinitialize();
            communication.Deinitialize();
            parameters.Deinitialize();
            database.Deinitialize();
            container.Dispose();
        }

        /// <summary>What the program does on Connect: the model's engines, then the drive state engine's Connect.</summary>
        private ConnectResult Connect(ConnectionMethod method, string driveIp = "127.0.0.1")
        {
            Assert.True(database.Initialize(Directories.GetAppDriveModelsDirectoryPath(), "QZ300", "1"));
            var model = database.GetDriveModelInfo();
            Assert.True(parameters.Initialize(database.GetDriveModelDirectory(),
                method == ConnectionMethod.Simulation ? model.ParameterSimulationDllName : model.ParameterDllName));
            drive.Initialize(model, database.GetStatusParameterNames().ToDictionary(s => s.Key,
                s => int.TryParse(s.Value, out var register) ? new ParameterInfo { RegisterNumber = register } : (IParameter)parameters.GetParameterInfo(s.Value)));
            compiler.Initialize(database.GetBlocks(), database.GetSpecialConnections().Where(c => c.Type == SpecialConnectionType.BaseMux || c.Type == SpecialConnectionType.Feedback),
                database.GetConnectionParameterIds());
            return drive.Connect(new ConnectionInitializationProperties
            {
                ConnectionMethod = method, DriveSeries = "QZ300", Platform = "1", DeviceAddress = 1, Timeout = 300,
                DeviceIpAddress = driveIp, DriveIpAddress = driveIp
            }, new List<string>());
        }

        /// <summary>Analog input A1 linked to the analog output, compiled and downloaded as the program does.</summary>
        private (CompilationResult Result, CompilationEngineTests.TestLink Link) Download()
        {
            var templates = database.GetBlocks().ToList();
            var input = new Placed(templates.Single(b => b.DisplayName == "AI A1"), 1);
            var output = new Placed(templates.Single(b => b.DisplayName == "AO"), 2);
            var link = new CompilationEngineTests.TestLink { SourceBlock = input, SourcePort = input.Ports.Single(), TargetBlock = output, TargetPort = output.Ports.Single() };
            var groups = new List<BlockGroup> { new BlockGroup(1, false, new IBlock[] { input, output }, new[] { link }) };

            Assert.Empty(compiler.PreCompile(groups));
            var result = compiler.CompileConnections(groups, 6, 1);
            Assert.True(result.Successful);
            drive.SaveCompilationData(result, input.ParameterIds.Concat(output.ParameterIds).Select(parameters.GetParameterInfo));
            Assert.Equal(DownloadResult.Success, drive.Download(DownloadOption.Program | DownloadOption.RelatedParameters, true));
            return (result, link);
        }

        /// <summary>The drive's connection parameters in database order up to the first 0, as the program uploads them.</summary>
        private List<UploadedConnector> UploadedConnectors()
        {
            var connectors = new List<UploadedConnector>();
            foreach (var id in database.GetConnectionParameterIds())
            {
                var parameter = parameters.GetParameterInfo(id);
                Assert.True(communication.GetRegisterValue(parameter.RegisterNumber, true, out var value));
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
            Assert.True(communication.IsSimulationActive);

            Assert.Equal(WriteParameterResult.Success, drive.ParameterWrite("A1-02", 2));
            Assert.True(communication.GetParameterValue(parameters.GetParameterInfo("A1-02"), false, out var value));
            Assert.Equal(2, value);
        }

        [Fact]
        public void ADownloadedProgramIsInTheConnectionParametersAndUploadsAsItWasDrawn()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            var (result, _) = Download();

            foreach (var connector in result.CompiledConnectors)
            {
                Assert.True(communication.GetRegisterValue(parameters.GetParameterInfo(connector.ParameterId).RegisterNumber, true, out var value));
                Assert.Equal(connector.RegisterValue, value);
            }
            var checksumStart = parameters.GetParameterInfo(database.GetStatusParameterNames()["CHKSUM"]).RegisterNumber;
            Assert.True(communication.GetContinuousRegisterValues(checksumStart, true, 8, out var onDrive));
            Assert.Equal(result.CheckSum, onDrive);

            var uploaded = compiler.Decompile(UploadedConnectors(), database.GetSubroutinePorts().ToList());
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
            Assert.True(drive.SetMonitoringMode(true, null, false));
            var inputPort = link.SourcePort.Value;

            Assert.True(communication.StartSimulation(0, 500));
            Assert.True(communication.SetSimulatedValue(inputPort, 1234));
            Assert.True(Eventually(() => link.LiveData == "12.34%"), link.LiveData);

            Assert.True(communication.StopSimulation());
            Assert.True(communication.SetSimulatedValue(inputPort, 5000));
            Assert.Equal(5000, communication.GetSimulatedValue(inputPort, out var status));
            Assert.Equal(0, status);
            Thread.Sleep(300);
            Assert.Equal("12.34%", link.LiveData);

            Assert.True(communication.StepSimulation(1, 500));
            Assert.True(Eventually(() => link.LiveData == "50.00%"), link.LiveData);
        }

        [Fact]
        public void KeepingTheDrivesParametersTakesANegativeValueWithItsSign()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            Download();
            Assert.Equal(WriteParameterResult.Success, drive.ParameterWrite("H3-02", unchecked((ushort)-3000)));

            // The answer "keep the drive's parameters": they are uploaded into the project, then the program is written.
            Assert.Equal(DownloadResult.Success, drive.Download(DownloadOption.ControllerRunMode, true));
            Assert.Equal(-3000, parameters.GetParameterInfo("H3-02").CurrentValue);
        }

        [Fact]
        public void EraseLeavesNoProgramOnTheDrive()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Simulation));
            Download();
            Assert.NotEmpty(UploadedConnectors());

            Assert.True(drive.EraseDriveProgram());
            Assert.Empty(UploadedConnectors());
        }

        [Fact]
        public void TheDriveOverTcpConnectsAndRefusesWritesWithItsMemobusErrorCodes()
        {
            Assert.Equal(ConnectResult.Success, Connect(ConnectionMethod.Ethernet));
            Assert.False(communication.IsSimulationActive);
            Assert.Equal(0.25, drive.GetCpuLoad());

            Assert.Equal(WriteParameterResult.Success, drive.ParameterWrite("A1-02", 1));
            // Above the upper limit (3): the drive answers 21h.
            Assert.Equal(WriteParameterResult.WriteFail, drive.ParameterWrite("A1-02", 9));
            // A monitor: the drive answers 23h.
            Assert.Equal(WriteParameterResult.WriteFail, drive.ParameterWrite("U1-21", 1));
            Assert.Equal(new List<NotificationPopupType> { NotificationPopupType.ModbusResponseSore52DisabledCannotWrite, NotificationPopupType.ModbusResponseWriteProtectedRegister }, popups);
            Assert.True(communication.GetParameterValue(parameters.GetParameterInfo("A1-02"), false, out var value));
            Assert.Equal(1, value);
        }

        [Fact]
        public void AConnectionToAnAddressWhereNoDriveAnswersTimesOut()
        {
            var openFailed = false;
            drive.ConnectionOpenFailedEvent += (sender, e) => openFailed = true;
            // Another address of this machine, where no drive is.
            Assert.Equal(ConnectResult.OpenCommunicationFailed, Connect(ConnectionMethod.Ethernet, "127.0.0.2"));
            Assert.True(openFailed);
            Assert.False(communication.GetIsConnected());
        }

        /// <summary>A template block placed on a page under a number, as the program's block model.</summary>
        private class Placed : IBlock
        {
            private readonly IBlock template;
            public Placed(IBlock template, int number) { this.template = template; Number = number; Ports = template.Ports; }
            public int Id => template.Id;
            public int Number { get; }
            public IEnumerable<IPort> Ports { get; set; }
            public int BlockTabId => template.BlockTabId;
            public int BlockSubTabId => template.BlockSubTabId;
            public int BlockOrder => template.BlockOrder;
            public string DisplayName => template.DisplayName;
            public string Description => template.Description;
            public string DetailedDescription => template.DetailedDescription;
            public bool UseOnce => template.UseOnce;
            public string GraphicOneTextLineOne => template.GraphicOneTextLineOne;
            public string GraphicOneTextLineTwo => template.GraphicOneTextLineTwo;
            public string HexColor => template.HexColor;
            public IEnumerable<string> ParameterIds => template.ParameterIds;
            public IEnumerable<IBitParameter> BitParameters => template.BitParameters;
            public Dictionary<string, int> HiddenParameterIdsAndValues => template.HiddenParameterIdsAndValues;
            public Dictionary<string, int> AnalogOutputParameterIdsAndValues => template.AnalogOutputParameterIdsAndValues;
            public byte[] Image => null;
            public Point Position => new Point();
            public bool IsCommentSynced => template.IsCommentSynced;
            public int? BlockPairGroupId => template.BlockPairGroupId;
            public bool RequiresProMode => template.RequiresProMode;
            public string HelpFileLink => template.HelpFileLink;
            public bool SimulatedInputEnabled => template.SimulatedInputEnabled;
        }
    }
}
