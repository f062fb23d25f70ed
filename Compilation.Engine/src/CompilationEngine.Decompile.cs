#region

using System;
using System.Collections.Generic;
using System.Linq;
using RenvarelLib.Events;
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Enums;
using FenriRix.Enums;

#endregion

namespace Compilation.Engine
{
    public partial class CompilationEngine
    {
        /// <summary>
        /// Pairs the connectors (source value, target value), finds each value's block by port
        /// value, and gives one group per subroutine followed by one main page. The drive keeps no
        /// pages, so all main connections land on one page, each chain of linked blocks as a sub
        /// group. Subroutines are renumbered in order onto the available ones, as a new project
        /// adds their pages.
        /// </summary>
        public UploadedProgram Decompile(List<UploadedConnector> connectors, List<SubroutinePortInfo> availableSubroutines)
        {
            var program = new UploadedProgram();
            double progress = 0;
            Action<double> report = d =>
            {
                progress += d;
                EventHelper.FireEvent(this, UploadProgressChanged, d);
            };

            EventHelper.FireEvent(this, UploadDescriptionChanged, UploadStage.CheckExistingProgram);
            var ordered = connectors.OrderBy(c => c.ConnectionNumber).ToList();
            for (int i = 0; i + 1 < ordered.Count; i += 2)
                program.Connections.Add(new UploadedConnection(ordered[i], ordered[i + 1]));
            report(10);

            EventHelper.FireEvent(this, UploadDescriptionChanged, UploadStage.PrepareForDownload);
            var links = new List<Tuple<Endpoint, Endpoint>>();
            var tempRegisterSources = new Dictionary<int, Endpoint>();
            foreach (var connection in program.Connections)
            {
                var source = FindSource(connection.SourceOutput.Value, availableSubroutines, tempRegisterSources);
                var tempRegister = TempRegisters.FirstOrDefault(t => t.WriteValue == connection.TargetInput.Value);
                var target = tempRegister == null ? FindTarget(connection.TargetInput.Value, availableSubroutines) : null;
                if (source == null || tempRegister == null && target == null)
                {
                    EventLog.LogError("Decompile: connection {0} ({1} -> {2}) matches no block port",
                        connection.SourceOutput.ConnectionNumber, connection.SourceOutput.Value, connection.TargetInput.Value);
                    program.Errors.Add(new CompilationError(CompilationErrorType.DecompileFailed, connection.SourceOutput.RegisterName));
                }
                else if (tempRegister != null)
                    tempRegisterSources[tempRegister.Id] = source;
                else
                    links.Add(Tuple.Create(source, target));

                report(80.0 / program.Connections.Count);
            }

            if (ordered.Count % 2 != 0)
                program.Errors.Add(new CompilationError(CompilationErrorType.DecompileFailed, ordered.Last().RegisterName));

            EventHelper.FireEvent(this, UploadDescriptionChanged, UploadStage.FinishingSteps);
            if (!program.Errors.Any())
            {
                // The i-th subroutine the drive uses becomes the i-th available one.
                var usedSubroutines = links.SelectMany(l => new[] { l.Item1.Subroutine, l.Item2.Subroutine })
                    .Where(s => s != null).Distinct().OrderBy(s => s.Number).ToList();
                var subroutineOf = usedSubroutines.Zip(availableSubroutines.OrderBy(s => s.Number), Tuple.Create)
                    .ToDictionary(t => t.Item1, t => t.Item2);

                foreach (var subroutine in usedSubroutines)
                {
                    // A subroutine page holds the links into its output and all linked to them,
                    // except further uses of a block without inputs, which also stands on other pages.
                    var pageLinks = new List<Tuple<Endpoint, Endpoint>>();
                    var pageBlocks = new HashSet<string> { Endpoint.SubroutineOutput(subroutine).Key };
                    bool added = true;
                    while (added)
                    {
                        var next = links.Except(pageLinks).Where(l => pageBlocks.Contains(l.Item2.Key)
                            || pageBlocks.Contains(l.Item1.Key) && l.Item1.HasInputs).ToList();
                        pageLinks.AddRange(next);
                        pageBlocks.UnionWith(next.SelectMany(l => new[] { l.Item1.Key, l.Item2.Key }));
                        added = next.Any();
                    }

                    links = links.Except(pageLinks).ToList();
                    program.Groups.Add(CreateGroup(pageLinks, subroutineOf, true, Endpoint.SubroutineOutput(subroutine)));
                }

                program.Groups.Add(CreateGroup(links, subroutineOf, false, null));
            }

            report(100 - progress);
            return program;
        }

        /// <summary>
        /// Numbers the blocks in order of first use and splits the links into chains of linked
        /// blocks. The group's links and its sub groups' links are the same objects. A subroutine
        /// output has port 0, the port of the output block the new page gets.
        /// </summary>
        private static UploadedGroup CreateGroup(List<Tuple<Endpoint, Endpoint>> links, Dictionary<SubroutinePortInfo, SubroutinePortInfo> subroutineOf,
            bool isSubroutine, Endpoint subroutineOutput)
        {
            var numbers = new Dictionary<string, int>();
            var blocks = new List<IBaseBlock>();
            var chainOf = new Dictionary<string, int>();
            Func<Endpoint, int> number = e =>
            {
                if (!numbers.TryGetValue(e.Key, out var n))
                {
                    n = numbers.Count + 1;
                    numbers.Add(e.Key, n);
                    chainOf.Add(e.Key, n);
                    blocks.Add(new UploadedBlock(e.Subroutine == null ? e.BlockId
                        : e.IsSubroutineOutput ? subroutineOf[e.Subroutine].InternalOutputPort.Id : subroutineOf[e.Subroutine].Id, n));
                }
                return n;
            };
            Func<Endpoint, int> portId = e => e.Subroutine == null ? e.PortId
                : e.IsSubroutineOutput ? 0 : subroutineOf[e.Subroutine].ExternalOutputPort.Id;

            if (subroutineOutput != null)
                number(subroutineOutput);
            var linkInfos = new List<Tuple<UploadedBlockLink, string, string>>();
            foreach (var link in links)
            {
                var info = new UploadedBlockLink(portId(link.Item1), portId(link.Item2), number(link.Item1), number(link.Item2));
                linkInfos.Add(Tuple.Create(info, link.Item1.Key, link.Item2.Key));
                // Joins the two chains: every block of the target's chain takes the source's.
                int from = chainOf[link.Item2.Key], to = chainOf[link.Item1.Key];
                foreach (var key in chainOf.Keys.Where(k => chainOf[k] == from).ToList())
                    chainOf[key] = to;
            }

            var subGroups = chainOf.Values.Distinct().OrderBy(c => c).Select(chain => new UploadedSubGroup(
                blocks.Where(b => chainOf[numbers.First(n => n.Value == b.Number).Key] == chain),
                linkInfos.Where(l => chainOf[l.Item2] == chain).Select(l => l.Item1), chain));
            return new UploadedGroup(blocks, linkInfos.Select(l => l.Item1), isSubroutine, subGroups);
        }

        private Endpoint FindSource(int value, List<SubroutinePortInfo> availableSubroutines, Dictionary<int, Endpoint> tempRegisterSources)
        {
            var tempRegister = TempRegisters.FirstOrDefault(t => t.ReadValue == value);
            if (tempRegister != null)
                return tempRegisterSources.TryGetValue(tempRegister.Id, out var source) ? source : null;

            var subroutine = availableSubroutines.FirstOrDefault(s => s.ExternalOutputPort.Value == value);
            return subroutine != null ? new Endpoint { Subroutine = subroutine } : FindBlockPort(value, p => p.IsOutputPort());
        }

        private Endpoint FindTarget(int value, List<SubroutinePortInfo> availableSubroutines)
        {
            var subroutine = availableSubroutines.FirstOrDefault(s => s.InternalOutputPort.Value == value);
            return subroutine != null ? Endpoint.SubroutineOutput(subroutine) : FindBlockPort(value, p => p.IsInputPort());
        }

        private Endpoint FindBlockPort(int value, Func<PortType, bool> portType)
        {
            foreach (var block in TemplateBlocks)
            {
                var port = block.Ports.FirstOrDefault(p => portType(p.Type) && p.Value == value);
                if (port != null)
                    return new Endpoint { BlockId = block.Id, PortId = port.Id, HasInputs = block.Ports.Any(p => p.Type.IsInputPort()) };
            }

            return null;
        }

        /// <summary>
        /// One end of a decompiled link: a template block's port, or a subroutine's call block or
        /// output block. Blocks with the same key are one block.
        /// </summary>
        private class Endpoint
        {
            public int BlockId { get; set; }
            public int PortId { get; set; }
            public bool HasInputs { get; set; }
            public SubroutinePortInfo Subroutine { get; set; }
            public bool IsSubroutineOutput { get; set; }

            public string Key => Subroutine == null ? "B" + BlockId : (IsSubroutineOutput ? "W" : "R") + Subroutine.Number;

            public static Endpoint SubroutineOutput(SubroutinePortInfo subroutine)
            {
                return new Endpoint { Subroutine = subroutine, IsSubroutineOutput = true, HasInputs = true };
            }
        }
    }
}
