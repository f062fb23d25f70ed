#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using FenriRix.Base;
using FenriRix.Base.Enums;
using FenriRix.Enums;

#endregion

namespace Compilation.Engine
{
    /// <summary>
    /// Turns the pages' blocks and links into the connection list written to the drive's
    /// connection parameters, and reads such a list back into pages (CompilationEngine.Decompile.cs).
    /// Each link is one connection of two connectors: the source port's value, then the target
    /// port's value, on two consecutive connection parameters.
    /// </summary>
    public partial class CompilationEngine : ICompilationEngine
    {
        private List<IBlock> TemplateBlocks { get; set; } = new List<IBlock>();
        private List<ISpecialConnection> TempRegisters { get; set; } = new List<ISpecialConnection>();
        private List<string> ConnectionParameterIds { get; set; } = new List<string>();

        public event EventHandler<double> UploadProgressChanged;
        public event EventHandler<UploadStage> UploadDescriptionChanged;

        public bool Initialize(IEnumerable<IBlock> templateBlocks, IEnumerable<ISpecialConnection> tempRegisters, IEnumerable<string> connectionParamIds)
        {
            TemplateBlocks = templateBlocks.ToList();
            TempRegisters = tempRegisters.ToList();
            ConnectionParameterIds = connectionParamIds.ToList();
            return true;
        }

        public bool Deinitialize()
        {
            TemplateBlocks.Clear();
            TempRegisters.Clear();
            ConnectionParameterIds.Clear();
            return true;
        }

        public IEnumerable<CompilationError> PreCompile(List<BlockGroup> blockGroups)
        {
            var errors = new List<CompilationError>();
            if (!blockGroups.Any(g => g.Links.Any()))
            {
                errors.Add(new CompilationError(CompilationErrorType.EmptyProject, string.Empty));
                return errors;
            }

            // A use-once block stands once in the whole program; each later use is reported.
            var usedOnce = new HashSet<int>();
            foreach (var group in blockGroups)
            {
                var links = group.Links.ToList();
                foreach (var block in group.Blocks.OrderBy(b => b.Number))
                {
                    if (block.UseOnce && !usedOnce.Add(block.Id))
                        errors.Add(new CompilationError(group.PageNumber, block.Number, CompilationErrorType.DuplicateBlock, block.DisplayName));

                    // Every input of a block needs a link; an output may stay unused.
                    foreach (var port in block.Ports.Where(p => p.Type.IsInputPort()).OrderBy(p => p.Number))
                        if (!links.Any(l => l.TargetBlock == block && l.TargetPort.Id == port.Id))
                            errors.Add(new CompilationError(group.PageNumber, block.Number, CompilationErrorType.MissingConnection,
                                $"{block.DisplayName}: {port.Description}"));
                }
            }

            return errors;
        }

        public CompilationResult CompileConnections(List<BlockGroup> blockGroups, int maxConnections, int selectedScanTime)
        {
            var program = new CompiledProgram(this, maxConnections);
            try
            {
                // Subroutine pages run first, so the main pages read results of the same scan.
                foreach (var group in blockGroups.OrderBy(g => g.IsSubroutine ? 0 : 1))
                {
                    var links = group.Links.ToList();
                    var compiled = new HashSet<IBlockLink>();
                    var inProgress = new HashSet<IBlockLink>();
                    var tempRegisterOfOutput = new Dictionary<Tuple<IBlock, int>, ISpecialConnection>();
                    foreach (var link in links)
                        CompileLink(group, link, links, compiled, inProgress, tempRegisterOfOutput, program);
                }
            }
            catch (CompileFailedException ex)
            {
                return new CompilationResult(ex.ErrorType, program.Connectors) { ErrorMessage = ex.Message };
            }

            byte[] checkSum;
            using (var md5 = MD5.Create())
                checkSum = md5.ComputeHash(program.Connectors.SelectMany(c => new[] { (byte) (c.RegisterValue >> 8), (byte) c.RegisterValue }).ToArray());

            var nextRegister = ConnectionParameterIds.ElementAtOrDefault(program.Connectors.Count);
            return new CompilationResult(program.Connectors, program.Connections, program.TempRegisterConnections, checkSum, nextRegister);
        }

        /// <summary>
        /// Compiles the links feeding the source block first (the drive runs the connections in
        /// list order), then this link. A link met again while its feeders are compiled is a cycle.
        /// </summary>
        private void CompileLink(BlockGroup group, IBlockLink link, List<IBlockLink> links, HashSet<IBlockLink> compiled,
            HashSet<IBlockLink> inProgress, Dictionary<Tuple<IBlock, int>, ISpecialConnection> tempRegisterOfOutput, CompiledProgram program)
        {
            if (compiled.Contains(link))
                return;
            if (!inProgress.Add(link))
                throw new CompileFailedException(CompilationErrorType.ExceededMaximumMemory,
                    $"Cycle through block {link.TargetBlock.Number} on page {group.PageNumber}");

            foreach (var feedingLink in links.Where(l => l.TargetBlock == link.SourceBlock))
                CompileLink(group, feedingLink, links, compiled, inProgress, tempRegisterOfOutput, program);

            inProgress.Remove(link);
            compiled.Add(link);

            // An operation block's output feeding several inputs is computed once into a temporary
            // register, and each input reads that register.
            var sourcePorts = link.SourceBlock.Ports.ToList();
            bool isOperationBlock = sourcePorts.Any(p => p.Type.IsInputPort()) && sourcePorts.Any(p => p.Type.IsOutputPort());
            if (!isOperationBlock || links.Count(l => l.SourceBlock == link.SourceBlock && l.SourcePort.Id == link.SourcePort.Id) < 2)
            {
                program.Connections.Add(program.AddConnection(PortConnector(link.SourceBlock, link.SourcePort),
                    PortConnector(link.TargetBlock, link.TargetPort), link));
                return;
            }

            var output = Tuple.Create(link.SourceBlock, link.SourcePort.Id);
            if (!tempRegisterOfOutput.TryGetValue(output, out var tempRegister))
            {
                tempRegister = TempRegisters.Except(program.UsedTempRegisters).FirstOrDefault();
                if (tempRegister == null)
                    throw new CompileFailedException(CompilationErrorType.TemporaryRegistersFull,
                        $"No temporary register left for block {link.SourceBlock.Number} on page {group.PageNumber}");
                program.UsedTempRegisters.Add(tempRegister);
                tempRegisterOfOutput.Add(output, tempRegister);
                program.AddConnection(PortConnector(link.SourceBlock, link.SourcePort),
                    TempRegisterConnector(link.SourceBlock, link.SourcePort, tempRegister.WriteValue), null);
            }

            program.TempRegisterConnections.Add(program.AddConnection(TempRegisterConnector(link.SourceBlock, link.SourcePort, tempRegister.ReadValue),
                PortConnector(link.TargetBlock, link.TargetPort), link));
        }

        /// <summary>
        /// Connection number and parameter are given when the connector is placed.
        /// </summary>
        private static CompiledConnector PortConnector(IBlock block, IPort port)
        {
            return new CompiledConnector(0, null, port.Value, port.Description, block.Id, block.Number, port.Id);
        }

        private static CompiledConnector TempRegisterConnector(IBlock block, IPort port, int registerValue)
        {
            return new CompiledConnector(0, null, registerValue, "Temporary register", block.Id, block.Number, port.Id);
        }

        /// <summary>
        /// The connectors and connections of one compilation, placed on the connection parameters
        /// in order: connector k on parameter k, numbered k.
        /// </summary>
        private class CompiledProgram
        {
            private readonly CompilationEngine engine;
            private readonly int maxConnections;

            public List<CompiledConnector> Connectors { get; } = new List<CompiledConnector>();
            public List<CompiledConnection> Connections { get; } = new List<CompiledConnection>();
            public List<CompiledConnection> TempRegisterConnections { get; } = new List<CompiledConnection>();
            public List<ISpecialConnection> UsedTempRegisters { get; } = new List<ISpecialConnection>();

            public CompiledProgram(CompilationEngine engine, int maxConnections)
            {
                this.engine = engine;
                this.maxConnections = maxConnections;
            }

            public CompiledConnection AddConnection(CompiledConnector source, CompiledConnector target, IBlockLink link)
            {
                if (Connectors.Count / 2 >= maxConnections)
                    throw new CompileFailedException(CompilationErrorType.ExceededMaximumMemory, $"More than {maxConnections} connections");
                if (Connectors.Count + 2 > engine.ConnectionParameterIds.Count)
                    throw new CompileFailedException(CompilationErrorType.InsufficientConnectionParameters,
                        $"More than {engine.ConnectionParameterIds.Count} connection parameters");

                foreach (var connector in new[] { source, target })
                {
                    Connectors.Add(connector);
                    connector.ConnectionNumber = Connectors.Count;
                    connector.ParameterId = engine.ConnectionParameterIds[Connectors.Count - 1];
                }

                return new CompiledConnection(source, target, link);
            }
        }

        private class CompileFailedException : Exception
        {
            public CompilationErrorType ErrorType { get; }

            public CompileFailedException(CompilationErrorType errorType, string message) : base(message)
            {
                ErrorType = errorType;
            }
        }
    }
}
