using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using Compilation.Engine;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Enums;
using Xunit;

namespace FenriRix.Tests
{
    public class CompilationEngineTests
    {
        // Template blocks: two monitors (outputs only), an operation block, three output blocks.
        private static readonly TestBlock Speed = Template(1, "Speed", false, Out(11, 0x101));
        private static readonly TestBlock Add = Template(2, "Add", true, In(21, 0x201, 1), In(22, 0x202, 2), Out(23, 0x203));
        private static readonly TestBlock Torque = Template(3, "Torque", false, Out(31, 0x301));
        private static readonly TestBlock Limit = Template(4, "Limit", true, In(41, 0x401, 1));
        private static readonly TestBlock Ref = Template(5, "Ref", false, In(51, 0x501, 1));
        private static readonly TestBlock Gain = Template(6, "Gain", false, In(61, 0x601, 1));
        private static readonly SubroutinePortInfo Sub = new SubroutinePortInfo(-1001, 1,
            new TestPort(-2, 0x7001, PortType.SubroutineEnd, 1), new TestPort(-3, 0x7002, PortType.NumericOutput, 1));
        private static readonly TestSpecial Temp = new TestSpecial { Id = 7, WriteValue = 0x7F01, ReadValue = 0x7F02 };
        private static readonly List<string> Params = Enumerable.Range(1, 16).Select(i => $"Q1-{i:00}").ToList();

        private CompilationEngine NewEngine(IEnumerable<ISpecialConnection> temps = null, int parameters = 16)
        {
            var engine = new CompilationEngine();
            engine.Initialize(new[] { Speed, Add, Torque, Limit, Ref, Gain }, temps ?? new[] { Temp }, Params.Take(parameters));
            return engine;
        }

        /// <summary>
        /// Subroutine page: Torque -> output. Page 1: Speed, SUB1 -> Add -> Limit and Ref (fan-out
        /// through the temporary register). Page 2: Torque -> Gain.
        /// </summary>
        private static List<BlockGroup> Program()
        {
            var sTorque = Torque.Place(1);
            var sOut = new TestBlock { Id = -2, Number = 2, UseOnce = true, Ports = new[] { Sub.InternalOutputPort } };
            var speed = Speed.Place(1);
            var add = Add.Place(2);
            var call = new TestBlock { Id = Sub.Id, Number = 3, Ports = new[] { Sub.ExternalOutputPort } };
            var limit = Limit.Place(4);
            var reff = Ref.Place(5);
            var torque = Torque.Place(1);
            var gain = Gain.Place(2);
            return new List<BlockGroup>
            {
                Group(1, false, new[] { speed, add, call, limit, reff }, Link(add, 23, limit, 41), Link(speed, 11, add, 21), Link(call, -3, add, 22), Link(add, 23, reff, 51)),
                Group(2, false, new[] { torque, gain }, Link(torque, 31, gain, 61)),
                Group(3, true, new[] { sTorque, sOut }, Link(sTorque, 31, sOut, -2)),
            };
        }

        [Fact]
        public void TwoPagesAndASubroutineCompileToConnectorPairsInRunOrder()
        {
            var result = NewEngine().CompileConnections(Program(), 100, 1);

            Assert.True(result.Successful);
            // Subroutine first, the feeders of Add before Add's output, the temporary register once.
            var values = new[] { 0x301, 0x7001, 0x101, 0x201, 0x7002, 0x202, 0x203, 0x7F01, 0x7F02, 0x401, 0x7F02, 0x501, 0x301, 0x601 };
            Assert.Equal(values, result.CompiledConnectors.Select(c => c.RegisterValue));
            Assert.Equal(Params.Take(14), result.CompiledConnectors.Select(c => c.ParameterId));
            Assert.Equal(Enumerable.Range(1, 14), result.CompiledConnectors.Select(c => c.ConnectionNumber));
            Assert.Equal("Q1-15", result.NextAvailableRegister);
            Assert.Equal(new[] { 1, 3, 5, 13 }, result.CompiledConnections.Select(c => c.SourceConnector.ConnectionNumber));
            Assert.Equal(new[] { 41, 51 }, result.TempRegisterConnections.Select(c => c.Link.TargetPort.Id));
            Assert.Equal(6, result.CompiledConnections.Concat(result.TempRegisterConnections).Select(c => c.Link).Distinct().Count());

            var words = values.SelectMany(v => new[] { (byte) (v >> 8), (byte) v }).ToArray();
            Assert.Equal(MD5.Create().ComputeHash(words), result.CheckSum);
            Assert.Equal(result.CheckSum, NewEngine().CompileConnections(Program(), 100, 1).CheckSum);
        }

        [Fact]
        public void DecompilingTheConnectorsGivesBackTheBlocksAndLinks()
        {
            var engine = NewEngine();
            var connectors = engine.CompileConnections(Program(), 100, 1).CompiledConnectors
                .Select(c => new UploadedConnector(c.ParameterId, c.ConnectionNumber, c.RegisterValue)).ToList();
            double progress = 0;
            engine.UploadProgressChanged += (s, d) => progress += d;

            var program = engine.Decompile(connectors, new List<SubroutinePortInfo> { Sub });

            Assert.Empty(program.Errors);
            Assert.Equal(100, progress, 6);
            Assert.Equal(new[] { true, false }, program.Groups.Select(g => g.IsSubroutineGroup));
            // The subroutine's output link ends on port 0, the output block the new page gets.
            Assert.Equal(new[] { "3:31->-2:0" }, Describe(program.Groups[0]));
            Assert.Equal(new[] { "1:11->2:21", "-1001:-3->2:22", "2:23->4:41", "2:23->5:51", "3:31->6:61" }, Describe(program.Groups[1]));
            // Two chains on the main page; the sub groups hold the same link objects.
            Assert.Equal(new[] { 4, 1 }, program.Groups[1].UploadedSubGroups.Select(g => g.Links.Count));
            Assert.Same(program.Groups[1].Links[4], program.Groups[1].UploadedSubGroups[1].Links[0]);
        }

        [Fact]
        public void PreCompileFindsAnEmptyProject()
        {
            var error = NewEngine().PreCompile(new List<BlockGroup> { Group(1, false, new[] { Speed.Place(1) }) }).Single();
            Assert.Equal(CompilationErrorType.EmptyProject, error.ErrorMessageType);
        }

        [Fact]
        public void PreCompileFindsAUseOnceBlockUsedTwice()
        {
            var groups = Program();
            var torque = Torque.Place(1);
            var secondLimit = Limit.Place(2);
            groups[1] = Group(2, false, new[] { torque, secondLimit }, Link(torque, 31, secondLimit, 41));

            var error = NewEngine().PreCompile(groups).Single();
            Assert.Equal((2, 2, CompilationErrorType.DuplicateBlock, "Limit"), (error.PageNumber, error.BlockNumber, error.ErrorMessageType, error.ErrorData));
        }

        [Fact]
        public void PreCompileFindsAnUnconnectedInput()
        {
            var speed = Speed.Place(1);
            var add = Add.Place(2);
            var limit = Limit.Place(3);
            var groups = new List<BlockGroup> { Group(4, false, new[] { speed, add, limit }, Link(speed, 11, add, 22), Link(add, 23, limit, 41)) };

            var error = NewEngine().PreCompile(groups).Single();
            Assert.Equal((4, 2, CompilationErrorType.MissingConnection, "Add: port 21"), (error.PageNumber, error.BlockNumber, error.ErrorMessageType, error.ErrorData));
            Assert.Empty(NewEngine().PreCompile(Program()));
        }

        [Theory]
        [InlineData(6, 16, 1, CompilationErrorType.ExceededMaximumMemory, 12)]
        [InlineData(100, 13, 1, CompilationErrorType.InsufficientConnectionParameters, 12)]
        [InlineData(100, 16, 0, CompilationErrorType.TemporaryRegistersFull, 6)]
        public void CompileFailsPastItsLimits(int maxConnections, int parameters, int temps, CompilationErrorType expected, int connectorsSoFar)
        {
            var engine = NewEngine(new[] { Temp }.Take(temps), parameters);
            var result = engine.CompileConnections(Program(), maxConnections, 1);

            Assert.False(result.Successful);
            Assert.Equal(expected, result.CompilationErrorType);
            Assert.Equal(connectorsSoFar, result.CompiledConnectors.Count());
        }

        [Fact]
        public void CompileRefusesACycle()
        {
            var add = Add.Place(1);
            var limit = Limit.Place(2);
            var speed = Speed.Place(3);
            var groups = new List<BlockGroup> { Group(1, false, new[] { add, limit, speed },
                Link(add, 23, limit, 41), Link(add, 23, add, 21), Link(speed, 11, add, 22)) };

            var result = NewEngine().CompileConnections(groups, 100, 1);

            Assert.False(result.Successful);
            Assert.Equal(CompilationErrorType.ExceededMaximumMemory, result.CompilationErrorType);
            Assert.Contains("Cycle", result.ErrorMessage);
        }

        private static IEnumerable<string> Describe(UploadedGroup group)
        {
            Func<int, int> id = number => group.Blocks.Single(b => b.Number == number).Id;
            return group.Links.Select(l => $"{id(l.SourceBlockNumber)}:{l.SourcePortId}->{id(l.TargetBlockNumber)}:{l.TargetPortId}");
        }

        private static TestBlock Template(int id, string name, bool useOnce, params TestPort[] ports) =>
            new TestBlock { Id = id, DisplayName = name, UseOnce = useOnce, Ports = ports };
        private static TestPort In(int id, int value, int number) => new TestPort(id, value, PortType.NumericInput, number);
        private static TestPort Out(int id, int value) => new TestPort(id, value, PortType.NumericOutput, 1);
        private static BlockGroup Group(int page, bool isSubroutine, IEnumerable<IBlock> blocks, params IBlockLink[] links) =>
            new BlockGroup(page, isSubroutine, blocks.ToList(), links);
        private static TestLink Link(IBlock source, int sourcePort, IBlock target, int targetPort) => new TestLink
        {
            SourceBlock = source, SourcePort = source.Ports.Single(p => p.Id == sourcePort),
            TargetBlock = target, TargetPort = target.Ports.Single(p => p.Id == targetPort)
        };

        private class TestPort : IPort
        {
            public TestPort(int id, int value, PortType type, int number)
            {
                Id = id;
                Value = value;
                Type = type;
                Number = number;
            }

            public int Id { get; }
            public int Value { get; }
            public PortType Type { get; set; }
            public int Number { get; }
            public string Description => "port " + Id;
            public string DetailedDescription => Description;
            public string DisplayedDescription { get; set; }
        }

        private class TestBlock : IBlock
        {
            public int Id { get; set; }
            public int Number { get; set; }
            public string DisplayName { get; set; }
            public bool UseOnce { get; set; }
            public IEnumerable<IPort> Ports { get; set; }
            /// <summary>A new instance of this template on a page, numbered there.</summary>
            public TestBlock Place(int number) => new TestBlock { Id = Id, Number = number, DisplayName = DisplayName, UseOnce = UseOnce, Ports = Ports };
            public int BlockTabId => 0;
            public int BlockSubTabId => 0;
            public int BlockOrder => 0;
            public string Description => DisplayName;
            public string DetailedDescription => DisplayName;
            public string GraphicOneTextLineOne => DisplayName;
            public string GraphicOneTextLineTwo => "";
            public string HexColor => "#FFFFFF";
            public IEnumerable<string> ParameterIds => new string[0];
            public IEnumerable<IBitParameter> BitParameters => new IBitParameter[0];
            public Dictionary<string, int> HiddenParameterIdsAndValues => new Dictionary<string, int>();
            public Dictionary<string, int> AnalogOutputParameterIdsAndValues => new Dictionary<string, int>();
            public byte[] Image => null;
            public Point Position => new Point();
            public bool IsCommentSynced => false;
            public int? BlockPairGroupId => null;
            public bool RequiresProMode => false;
            public string HelpFileLink => "";
            public bool SimulatedInputEnabled => false;
        }

        internal class TestLink : IBlockLink
        {
            public IPort SourcePort { get; set; }
            public IPort TargetPort { get; set; }
            public IBlock SourceBlock { get; set; }
            public IBlock TargetBlock { get; set; }
            public string LiveData { get; set; }
        }

        private class TestSpecial : ISpecialConnection
        {
            public int Id { get; set; }
            public SpecialConnectionType Type => SpecialConnectionType.TemporaryRegister;
            public int WriteValue { get; set; }
            public int ReadValue { get; set; }
        }
    }
}
