using RenvarelLib.Logging;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Enums;
using FenriRix.Core;
using FenriRix.CustomControls;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using FenriRix.Utilities.LegacyFileFormat;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Extensions;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace FenriRix.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {

        /// <summary>
        /// Decompile previously compiled project and load pages into program
        /// </summary>
        public void Decompile(string directory, string fileName)
        {
            ResetUploadProgress();
            IsDecompiling = true;

            var connectors = GetUploadedConnectors();
            if (!connectors.Any())
            {
                Notify(NotificationPopupType.NoProgramOnDrive);              
                CloseProject();
                return;
            }

            if (!Session.IsProjectOpen)
            {
                var projectInfo = new ProjectInfo()
                {
                    Name = ListManager.GetNewProjectName(directory, fileName),
                    Directory = directory,
                    DriveModel = CommunicationSetupViewModel.DriveSeries,
                    SelectedPlatform = CommunicationSetupViewModel.Platform,
                    Properties = new ProjectProperties()
                };

                // A failed software-id read is only logged, so the project is still created, with
                // that property left unset.
                try
                {
                    projectInfo.Properties.SoftwareId = DriveStateEngine.GetSoftwareId();
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Could not get software id from drive: " + ex);
                }

                CreateNewProject(projectInfo);
            }
            else
            {
                System.Windows.MessageBox.Show("Project must be closed");
                return;
            }

            // availableSubroutines lets the engine match subroutine blocks. A null result or any
            // reported error abandons the whole upload in the else branch below.
            var uploadedProgram = CompilationEngine.Decompile(connectors, availableSubroutines);
            if (uploadedProgram != null && !uploadedProgram.Errors.Any())
            {
                var pageDataList = new List<PageData>();
                foreach (var uploadedGroup in uploadedProgram.Groups)
                {
                    // Page choice per group: the first group always gets a new page. The first
                    // non-subroutine group, when it is not also the first group, switches to the
                    // first regular page instead. Later regular groups each get a new page. Other
                    // subroutine groups add none here; their page comes from AddSubroutine below.
                    if (uploadedProgram.Groups.First() != uploadedGroup)
                    {
                        if (uploadedProgram.Groups.First(g => !g.IsSubroutineGroup) != uploadedGroup)
                        {
                            if (!uploadedGroup.IsSubroutineGroup)
                            {
                                AddPage();
                            }
                        }
                        else
                        {
                            ChangePage(Pages.First(p => !(p is SubroutinePage)).ID);
                        }
                    }
                    else
                    {
                        AddPage();
                    }

                    SubroutinePortInfo subroutinePortInfo = null;
                    var blockModels = new List<BlockModel>();
                    // Blocks with Id at or below zero stand for subroutines and are taken in
                    // block-number order.
                    foreach (var block in uploadedGroup.Blocks.Where(b => b.Id <= 0).OrderBy(b => b.Number))
                    {
                        TemplateBlock templateBlock = null;
                        // Found by block Id among the known subroutines; in a subroutine group it
                        // is replaced right below by the port info of the newly added subroutine.
                        subroutinePortInfo = availableSubroutines.FirstOrDefault(s => s.Id == block.Id);

                        // In a subroutine group the block becomes the new page's output block. The
                        // first block model on that page takes the uploaded number, and links
                        // whose target port is 0 are pointed at the output block's first port.
                        if (uploadedGroup.IsSubroutineGroup)
                        {
                            subroutinePortInfo = AddSubroutine();
                            templateBlock = (ActivePage as SubroutinePage)?.OutputBlock;
                            var blockModel = ActivePage.GraphSource.Items.OfType<BlockModel>().ToList().FirstOrDefault();
                            if (blockModel != null)
                            {
                                blockModel.Number = block.Number;
                            }

                            foreach (var link in uploadedGroup.Links)
                            {
                                if (link.TargetPortId == 0)
                                {
                                    link.TargetPortId = templateBlock.Ports.FirstOrDefault().Id;
                                }
                            }
                        }

                        // On a regular page the block is a call of the subroutine, so its template
                        // is the one whose BlockId matches the subroutine's Id. Links with source
                        // port 0 then start at that template's first port.
                        if (!uploadedGroup.IsSubroutineGroup)
                        {
                            templateBlock = TemplateBlocks.FirstOrDefault(tb => tb.BlockId == subroutinePortInfo?.Id);
                            foreach (var link in uploadedGroup.Links)
                            {
                                if (link.SourcePortId == 0)
                                {
                                    link.SourcePortId = templateBlock.Ports.FirstOrDefault().Id;
                                }
                            }
                        }

                        // Only one model per subroutine template BlockId is kept in a group; a
                        // later block with the same template is not added.
                        if (!blockModels.Any(b => b.TemplateBlock.BlockId == templateBlock?.BlockId))
                        {
                            var blockModel = new BlockModel(templateBlock) { Number = block.Number };
                            blockModels.Add(blockModel);
                        }
                    }

                    var missingBlockNumbers = new List<int>();
                    // Ordinary blocks are matched to a template by Id, falling back to the Id that
                    // LegacyFileManager.SearchForBlock returns for it.
                    foreach (var block in uploadedGroup.Blocks.Where(b => b.Id > 0).OrderBy(b => b.Number))
                    {
                        var templateBlock = TemplateBlocks.FirstOrDefault(tb => tb.BlockId == block.Id);
                        if (templateBlock == null)
                        {
                            int templateBlockId = LegacyFileManager.SearchForBlock(block.Id);
                            templateBlock = TemplateBlocks.FirstOrDefault(tb => tb.BlockId == templateBlockId);
                        }
                        // A block unknown to both is left out, with its links below, as
                        // FileManager.RemoveMissingBlocks does.
                        if (templateBlock == null)
                        {
                            missingBlockNumbers.Add(block.Number);
                            continue;
                        }
                        var blockModel = new BlockModel(templateBlock) { Number = block.Number };
                        blockModels.Add(blockModel);
                    }

                    var blockLinks = new List<BlockLinkModel>();
                    // Links refer to blocks by number. A target number with no model falls back to
                    // the first existing block on the active page.
                    foreach (var subGroup in uploadedGroup.UploadedSubGroups)
                    {
                        foreach (var link in subGroup.Links)
                        {
                            if (missingBlockNumbers.Contains(link.SourceBlockNumber) || missingBlockNumbers.Contains(link.TargetBlockNumber))
                            {
                                continue;
                            }

                            var source = blockModels.FirstOrDefault(b => b.Number == link.SourceBlockNumber);
                            var target = blockModels.FirstOrDefault(b => b.Number == link.TargetBlockNumber) ?? ActivePage.GetAllBlocks().FirstOrDefault();

                            // Port Id 0 stands for the template's first port; any other value is
                            // used as it is.
                            var sourcePortId = link.SourcePortId == 0 ? source.TemplateBlock.Ports.FirstOrDefault().Id : link.SourcePortId;
                            var targetPortId = link.TargetPortId == 0 ? target.TemplateBlock.Ports.FirstOrDefault().Id : link.TargetPortId;

                            // A negative target port on a subroutine page sets the subroutine's
                            // output type from the source block's first output port.
                            if (link.TargetPortId < 0 && ActivePage is SubroutinePage)
                            {
                                var subroutinePage = (ActivePage as SubroutinePage);
                                subroutinePage.OutputType = source.TemplateBlock.OutputPorts.FirstOrDefault().Type;
                            }

                            blockLinks.Add(new BlockLinkModel(source, target, sourcePortId, targetPortId));
                        }
                    }

                    // Runs on the UI thread and waits for it. The graph is cleared and refilled in
                    // number order with UseExistingBlockNumbers on, so each node keeps the
                    // uploaded number that the links refer to; the switch is then turned off for
                    // later edits.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        ActivePage.GraphSource.UseExistingBlockNumbers = true;
                        ActivePage.GraphSource.Clear();
                        foreach (var block in blockModels.OrderBy(b => b.Number))
                        {
                            ActivePage.GraphSource.AddNode(block);
                        }
                        ActivePage.GraphSource.UseExistingBlockNumbers = false;
                        pageDataList.Add(new PageData(ActivePage, blockLinks));
                    });


                    // Parameters of every block on the page, one per name, with the first one seen
                    // kept.
                    var pageParameters = ActivePage.GetAllBlocks().Select(blockModel => blockModel.TemplateBlock).ToList().SelectMany(tb => tb.Parameters).ToList().GroupBy(p => p.Name).Select(s => s.First());
                    var parameters = pageParameters.OfType<RegularParameter>().Select(s => ParameterEngine.GetParameterInfo(s.Name));
                    var bitParameters = pageParameters.OfType<BitParameter>();

                    // Regular parameters are registered as related and read from the drive before
                    // bit parameters read their base values below.
                    DriveStateEngine.SetRelatedParameters(parameters);
                    DriveStateEngine.UploadRelatedParameters();
                    foreach (var bitParameter in bitParameters)
                    {
                        // Worked case: mask 0x0C and base value 0x0D give 0x0C, so the selection
                        // whose BitSelectionValue is 0x0C is chosen; with no match SelectedValue
                        // becomes null.
                        var baseValue = ParameterEngine.GetParameterInfo(bitParameter.BaseParameterName).CurrentValue;
                        var selection = bitParameter.Selections.FirstOrDefault(s => s.BitSelectionValue == (bitParameter.BitMaskValue & baseValue));
                        bitParameter.SelectedValue = selection;
                    }
                }

                // Links are added only after every group is processed. Each page's work is queued
                // at Background priority, so it runs on the UI thread after the nodes added above.
                // Ordering by target number, then source number, fixes the order in which links
                // are added.
                Parallel.ForEach(pageDataList, (pageData) =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                        try
                        {
                            foreach (var link in pageData.BlockLinks.OrderBy(b => b.Target.Number).ThenBy(b => b.Source.Number))
                            {
                                pageData.Page.GraphSource.AddLink(link);
                            }
                            pageData.Page.Decompiled = true;
                            UpdateLayout(pageData.Page, ProgrammingScreen.GetDiagramForPage(pageData.Page), false);

                            IsNewProject = true;
                        }
                        catch (Exception ex)
                        {
                            EventLog.LogError("Error occured while adding links to page during upload. Exception: {0}", ex.ToString());
                            throw;
                        }
                    }));
                });
            }
            else
            {
                Notify(NotificationPopupType.DecompilationFailed);
                CloseProject();
            }
        }

        /// <summary>
        /// Walks upstream from target depth first. It adds the target, then the links that feed
        /// block number, sorted by target port Id descending when there are several, and recurses
        /// into each source. A block reached along more than one path is added once per path.
        /// </summary>
        private void ReorderBlocksAndLinks(List<BlockModel> newBlockList, List<BlockLinkModel> newBlockLinks, List<BlockLinkModel> blockLinksToReorder, BlockModel target, int number)
        {
            newBlockList.Add(target);
            var blockLinks = blockLinksToReorder.Where(bl => bl.Target.Number == number).ToList();
            if (blockLinks.Count() > 1)
            {
                blockLinks = blockLinks.OrderByDescending(b => b.TargetPort.Id).ToList();
            }
            newBlockLinks.AddRange(blockLinks.ToList());
            foreach (var blockLink in blockLinks)
            {
                ReorderBlocksAndLinks(newBlockList, newBlockLinks, blockLinksToReorder, blockLink.Source, blockLink.Source.Number);
            }
        }
                

        /// <summary>
        /// Lays out a decompiled page: each chain of linked blocks gets its own band, top to
        /// bottom, and in it each block stands one column left of the block it feeds, so the
        /// signals run left to right. markModified leaves the project unsaved afterwards.
        /// </summary>
        private void UpdateLayout(PageBase page, BlockDiagram diagram, bool markModified)
        {
            // Spacing in diagram units: columns 220 apart, rows 130 apart, and a margin of 40 at
            // the left and around each chain band.
            const double columnWidth = 220, rowHeight = 130, margin = 40;
            var blocks = page?.GetAllBlocks();
            if (blocks == null || !blocks.Any())
            {
                return;
            }

            var links = page.GraphSource.Links.OfType<BlockLinkModel>().ToList();
            // Without a diagram, all blocks form a single chain.
            var chains = diagram?.GetAllBlockChains(blocks) ?? new[] { blocks };
            double top = margin;
            foreach (var chain in chains.Select(c => c.ToList()))
            {
                // A block's column counts the links on its longest path to the end of the chain.
                // Each block is reckoned once; one met again on its own path (a loop) counts 0 there.
                var distances = new Dictionary<BlockModel, int>();
                int Distance(BlockModel block)
                {
                    if (distances.TryGetValue(block, out int known))
                    {
                        return known;
                    }

                    distances[block] = 0;
                    // Seeding 0 before recursing is what stops a loop. The result is the longest
                    // outgoing path, or 0 for a block with no outgoing link.
                    return distances[block] = links.Where(l => l.Source == block && l.Target != null).Select(l => 1 + Distance(l.Target)).DefaultIfEmpty(0).Max();
                }
                // Worked case: the chain A→B→C gives distances 2, 1 and 0, so columns is 2 and A,
                // B and C land in columns 0, 1 and 2, at x 40, 260 and 480.
                int columns = chain.Max(Distance);

                int rows = 0;
                // Blocks with the same distance share a column and stack downward in block-number
                // order; the tallest column sets the band's height.
                foreach (var column in chain.GroupBy(b => columns - distances[b]))
                {
                    int row = 0;
                    foreach (var block in column.OrderBy(b => b.Number))
                    {
                        block.Position = new Point(margin + column.Key * columnWidth, top + row++ * rowHeight);
                    }
                    rows = Math.Max(rows, row);
                }
                // The next band starts below this one plus a margin; for example, a band of 3 rows
                // moves top by 3*130+40 = 430.
                top += rows * rowHeight + margin;
            }

            // Links are routed once for the new places and then kept as they are.
            foreach (var connection in diagram?.Connections.OfType<BlockConnection>() ?? Enumerable.Empty<BlockConnection>())
            {
                connection.Route = true;
                connection.ModifyMidpoints(detectCollisions: false);
                connection.Route = false;
            }

            if (markModified)
            {
                MainWindowViewModel.HasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Reads one register per connection parameter, in the order the database returns them, and
        /// numbers each connector by its position, starting at 1. The first zero register ends the
        /// scan: with values 5, 12, 0, 7, two connectors numbered 1 and 2 come back and the fourth
        /// register is never read.
        /// </summary>
        private List<UploadedConnector> GetUploadedConnectors()
        {
            var connectionLocationIds = DatabaseEngine.GetConnectionParameterIds();

            var uploadedConnectors = new List<UploadedConnector>();

            int blockNumberIterator = 0;
            foreach (var connectionLocationId in connectionLocationIds)
            {
                blockNumberIterator++;
                var parameter = ParameterEngine.GetParameterInfo(connectionLocationId);

                ushort unsignedRegValue;
                CommunicationEngine.GetRegisterValue(parameter.RegisterNumber, true, out unsignedRegValue);

                if (unsignedRegValue == 0) break; //No connected block. we are done

                uploadedConnectors.Add(new UploadedConnector(parameter.Name, blockNumberIterator, unsignedRegValue));
            }

            return uploadedConnectors;
        }

        /// <summary>
        /// Gives localized text for three error types; ParseFailed and every other type give an
        /// empty string.
        /// </summary>
        private string GetCompliationErrorMessage(CompilationErrorType compilationErrorType)
        {
            switch (compilationErrorType)
            {
                case CompilationErrorType.ExceededMaximumMemory:
                    return CultureManager.GetLocalizedString("Compile_ExceededMaximumMemory");
                case CompilationErrorType.TemporaryRegistersFull:
                    return CultureManager.GetLocalizedString("Compile_TemporaryRegistersFull");
                case CompilationErrorType.InsufficientConnectionParameters:
                    return CultureManager.GetLocalizedString("Compile_InsufficientConnectionParameters");
                case CompilationErrorType.ParseFailed:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Compares template references, so only blocks built from this page's own SubroutineBlock
        /// count. Subroutine pages are skipped, so a subroutine placed only inside another
        /// subroutine returns false.
        /// </summary>
        private bool IsSubroutineInUse(SubroutinePage subroutinePage)
        {
            var subroutineTemplate = subroutinePage.SubroutineBlock;
            foreach (var page in Pages)
            {
                if (!(page is SubroutinePage))
                {
                    if (page.GraphSource.InternalItems.OfType<BlockModel>().Any(b => b.TemplateBlock == subroutineTemplate))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each error is tied to a page whose ID equals PageNumber and to a block on it by Number.
        /// If either is not found, the error is still added, without a location.
        /// </summary>
        private void AddCompilationErrors(IEnumerable<CompilationError> compilationErrors)
        {
            foreach (var error in compilationErrors)
            {
                var page = Pages.FirstOrDefault(p => p.ID == error.PageNumber);
                var block = page != null ? page.GraphSource.InternalItems.OfType<BlockModel>().FirstOrDefault(b => b.Number == error.BlockNumber) : null;

                if (block != null)
                {
                    CompilationErrors.Add(new ErrorResult(page, block, GetErrorMessage(error.ErrorMessageType, error.ErrorData)));
                }
                else
                {
                    CompilationErrors.Add(new ErrorResult(GetErrorMessage(error.ErrorMessageType, error.ErrorData)));
                }
            }
        }


        /// <summary>
        /// The three listed types insert errorData into their localized template through
        /// string.Format; other types, ParseFailed included, give an empty string.
        /// </summary>
        private string GetErrorMessage(CompilationErrorType errorMessageType, string errorData)
        {
            switch (errorMessageType)
            {
                case CompilationErrorType.DuplicateBlock:
                    return string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_DuplicateBlock"), errorData);
                case CompilationErrorType.MissingConnection:
                    return string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_MissingConnection"), errorData);
                case CompilationErrorType.EmptyProject:
                    return string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_EmptyProject"), errorData);
                case CompilationErrorType.ParseFailed:
                default:
                    return string.Empty;
            }
        }
    }
}
