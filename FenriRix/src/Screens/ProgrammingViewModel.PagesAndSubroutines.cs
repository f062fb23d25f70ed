/*
 * Manages the pages of the programming screen: it creates subroutine pages, switches and deletes
 * pages, and refreshes parameter and simulated values. Creating a subroutine builds a page with an
 * output block, makes it active and registers a template block in TemplateBlocks. Deleting a
 * subroutine page uses that same template block instance to find and remove its placed blocks,
 * their links and matching undo/redo commands, comparing by reference. Navigation, parameter
 * refreshes and simulated values go through the application dispatcher, because they touch diagram
 * or bound state.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using FenriRix.Models;
using FenriRix.Base;
using RenvarelLib.Threading;
using FenriRix.CustomControls;
using System.Windows;
using System.Text.RegularExpressions;

using RenvarelLib;
using RenvarelLib.Logging;
using System.Windows.Threading;
using Telerik.Windows.Diagrams.Core;

using FenriRix.Core;
using FenriRix.Utilities;
using FenriRix.UIHelperClasses;
using FenriRix.Base.Data;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;

namespace FenriRix.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        /// <summary>
        /// Derives the candidate number from the numbers of existing subroutine pages. It stops
        /// with a notification when no entry in availableSubroutines carries that number. Otherwise
        /// it raises RenamePopup with "SUB" plus the number as the default name and the number as
        /// CustomData. The save action casts CustomData back to int and passes it with the entered
        /// name to AddSubroutine.
        /// </summary>
        private void PromptUserForNewSubroutineName()
        {
            int subroutineNumber = ListManager.GetNextNumber(Pages.Where(p => p is SubroutinePage).Select(p => p.Number));
            // Checked before the popup, so the user is not asked to name a subroutine that cannot
            // be created. AddSubroutine repeats the check because it can also be called directly.
            if (availableSubroutines.All(s => s.Number != subroutineNumber))
            {
                Notify(NotificationPopupType.NoMoreSubroutines);
                return;
            }
            // With no subscriber, nothing is shown and no subroutine is created.
            RenamePopup?.Invoke(this, new RenamePopupEventArgs()
            {
                PopupType = RenamePopupType.CreateSubroutine,
                Value = $"SUB{subroutineNumber}",
                CustomData = subroutineNumber,
                SaveAction = (o, v) => { AddSubroutine((int)o, v); }
            });
        }

        /// <summary>
        /// A negative number means "pick the next one", and a null or empty name means "SUB" plus
        /// the number. It returns the matching SubroutinePortInfo, or null after notifying when the
        /// number has no entry in availableSubroutines. The page is built and wired, added and made
        /// active, and its output block is placed on its graph. The template block is then made
        /// available in TemplateBlocks.
        /// </summary>
        private SubroutinePortInfo AddSubroutine(int subroutineNumber = -1, string name = null)
        {
            List<PageBase> subroutinePages = Pages.Where(p => p is SubroutinePage).ToList();
            if (subroutineNumber < 0)
            {
                subroutineNumber = ListManager.GetNextNumber(subroutinePages.Select(p => p.Number));
            }
            IEnumerable<string> pageNames = subroutinePages.Select(p => p.Name);
            // Uniqueness is checked only against subroutine page names, so a subroutine may share
            // a name with a regular page.
            string subName = ListManager.GetNextString(!string.IsNullOrEmpty(name) ? name : $"SUB{subroutineNumber}", pageNames);
            SubroutinePortInfo info = availableSubroutines.FirstOrDefault(s => s.Number == subroutineNumber);
            if (info == null)
            {
                Notify(NotificationPopupType.NoMoreSubroutines);
                return null;
            }
            
            // The page ID comes from the IDs of all pages, while the subroutine number comes only
            // from subroutine pages, so the two values are independent.
            SubroutinePage page = new SubroutinePage(new BlocksGraphSource(this), subroutineNumber, ListManager.GetNextNumber(Pages.Select(p => p.ID)), subName)
            {
                ValidatePageName = ValidatePageName
            };
            page.BlockSelected += Page_BlockSelected;
            page.NumConnectionsChanged += Page_NumConnectionsChanged;
            page.OutputTypeChanged += SubroutinePageOnOutputTypeChanged;
            // The output block needs the port info, which is why the availability check above has
            // to run before any page is built.
            SubroutineTemplateBlock newOutputBlock = page.CreateOutputBlock(info, subroutineTab);

            Pages.Add(page);
            ChangePage(page.ID);
            // The output block instance is created at a fixed position (400, 100) on the new
            // page's graph.
            BlockModel model = page.GraphSource.CreateBlockFromTemplate(newOutputBlock, new Point(400, 100));
            // The legacy import and the upload call this from a worker thread; the diagram adds
            // its shapes on the UI thread.
            Application.Current.Dispatcher.Invoke(() => page.GraphSource.AddNode(model));
            SubroutineTemplateBlock newBlock = page.CreateTemplateBlock(info, subroutineTab);
            // DeletePage later removes this exact instance from TemplateBlocks and searches every
            // page for blocks whose TemplateBlock is this reference.
            TemplateBlocks.Add(newBlock);
            return info;
        }

        /// <summary>
        /// Only pages of the Page type are scanned, so links on subroutine pages stay. ToList
        /// copies the matching links first, so RemoveLink does not change InternalLinks while it is
        /// being enumerated.
        /// </summary>
        private void SubroutinePageOnOutputTypeChanged(object sender, IPort outputPort)
        {
            foreach (PageBase page in Pages)
            {
                if (page is Page)
                {
                    page.GraphSource.InternalLinks.Where(link => link.SourcePort == outputPort).ToList().ForEach(c => page.GraphSource.RemoveLink(c));
                }
            }
        }

        /// <summary>
        /// Takes an object so it can serve as a command handler. A non-int argument or an unknown
        /// ID leaves ActivePage unchanged.
        /// </summary>
        private void ChangePage(object obj)
        {
            PageBase source;

            if (obj is int)
            {
                int pageID = (int)obj;
                if ((source = Pages.FirstOrDefault(p => p.ID == pageID)) != null)
                    ActivePage = source;
            }
        }

        /// <summary>
        /// Ignored when there is no active diagram or it is disabled, unless forceDelete is set.
        /// For a subroutine page, its template block and every placed instance of it are removed
        /// before the page itself. If the active page is deleted, the first other page becomes
        /// active, or null when it was the last page.
        /// </summary>
        private void DeletePage(object obj, bool forceDelete = false)
        {
            if (obj is int)
            {
                if (((ActiveBlockDiagram == null || !ActiveBlockDiagram.IsEnabled) && !forceDelete)) return;

                int pageID = (int)obj;
                PageBase source = Pages.FirstOrDefault(p => p.ID == pageID);

                if (source != null)
                {
                    if(source is SubroutinePage)
                    {
                        SubroutineTemplateBlock templateBlock = ((SubroutinePage)source).SubroutineBlock;
                        TemplateBlocks.Remove(templateBlock);
                        // Runs while the page is still in Pages, so its own graph is scanned as
                        // well.
                        RemoveSubroutineBlockFromPages(templateBlock);
                    }

                    source.BlockSelected -= Page_BlockSelected;
                    source.NumConnectionsChanged -= Page_NumConnectionsChanged;
                    if (ActivePage == source)
                        ActivePage = Pages.Count > 1 ? Pages.First(p => p != source) : null;
                    Pages.Remove(source);
                    UpdateConnectionCount();
                }
            }
        }

        /// <summary>
        /// Clears the block's instances and their links from every page's graph, then purges
        /// matching commands from the active diagram's undo/redo stacks.
        /// </summary>
        private void RemoveSubroutineBlockFromPages(SubroutineTemplateBlock subroutineTemplateBlock)
        {
            foreach (PageBase basePage in Pages)
            {
                BlocksGraphSource blocksGraphSource = basePage.GraphSource;
                RemoveBlocksAndLinksFromPage(subroutineTemplateBlock, blocksGraphSource);
            }
            RemoveBlockFromUndoRedoStack(subroutineTemplateBlock);
        }

        private void RemoveBlockFromUndoRedoStack(SubroutineTemplateBlock correspondingTemplateBlock)
        {
            // Only the active diagram's undo/redo service is searched, so commands held elsewhere
            // are not touched. A forced delete without an active diagram has none to search.
            if (ActiveBlockDiagram == null)
                return;

            IUndoRedoService undoRedoService = ActiveBlockDiagram.UndoRedoService;

            // Use a new collection to avoid issues when iterating over the undo stack.
            List<ICommand> commandsToBeDeleted = new List<ICommand>();

            foreach (ICommand undoCommand in ActiveBlockDiagram.UndoRedoService.UndoStack)
            {
                if (ShouldRemoveCommandFromStack(undoCommand, correspondingTemplateBlock))
                {
                    commandsToBeDeleted.Add(undoCommand);
                }
            }

            foreach (ICommand undoCommand in ActiveBlockDiagram.UndoRedoService.RedoStack)
            {
                if (ShouldRemoveCommandFromStack(undoCommand, correspondingTemplateBlock))
                {
                    commandsToBeDeleted.Add(undoCommand);
                }
            }

            // Removal waits until both stacks are fully enumerated, so RemoveCommand never changes
            // a stack during the loops.
            commandsToBeDeleted.ForEach(c => undoRedoService.RemoveCommand(c));
        }

        /// <summary>
        /// Block commands match on TargetBlock. Connection commands match when either end of
        /// TargetLink uses the template block. Delete commands match when any one node or link
        /// refers to it, and the whole command is then removed. Any other command type returns
        /// false.
        /// </summary>
        private bool ShouldRemoveCommandFromStack(ICommand undoCommand, SubroutineTemplateBlock correspondingTemplateBlock)
        {
            if (undoCommand is StackBlockCommand)
            {
                StackBlockCommand blockCommand = (StackBlockCommand)undoCommand;
                if (blockCommand.TargetBlock == correspondingTemplateBlock)
                {
                    return true;
                }
            }
            else if (undoCommand is StackConnectionCommand)
            {
                StackConnectionCommand connectionCommand = (StackConnectionCommand)undoCommand;
                if (connectionCommand.TargetLink.Source.TemplateBlock == correspondingTemplateBlock ||
                    connectionCommand.TargetLink.Target.TemplateBlock == correspondingTemplateBlock)
                {
                    return true;
                }
            }
            else if (undoCommand is StackDeleteCommand)
            {
                StackDeleteCommand deleteCommand = (StackDeleteCommand)undoCommand;

                foreach (NodeViewModelBase node in deleteCommand.Nodes)
                {
                    if (node is BlockModel && ((BlockModel)node).TemplateBlock == correspondingTemplateBlock)
                    {
                        return true;
                    }
                }

                foreach (BlockLinkModel link in deleteCommand.Links)
                {
                    if (link.Target.TemplateBlock == correspondingTemplateBlock ||
                        link.Source.TemplateBlock == correspondingTemplateBlock)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Items are only collected during the loop, because removing them would change
        /// graphSource.Items mid-enumeration. Links are removed before blocks, so each block's
        /// collected links are already gone when the block itself is removed.
        /// </summary>
        private void RemoveBlocksAndLinksFromPage(SubroutineTemplateBlock correspondingTemplateBlock, BlocksGraphSource graphSource)
        {
            List<NodeViewModelBase> blocksToDelete = new List<NodeViewModelBase>();
            List<BlockLinkModel> linksToDelete = new List<BlockLinkModel>();

            foreach (object item in graphSource.Items)
            {
                BlockModel blockModel = item as BlockModel;
                // Blocks that are not BlockModel, or whose template is not a
                // SubroutineTemplateBlock, yield null here and are skipped.
                SubroutineTemplateBlock subroutineTemplateBlock = blockModel?.TemplateBlock as SubroutineTemplateBlock;
                if (subroutineTemplateBlock != null && subroutineTemplateBlock == correspondingTemplateBlock)
                {
                    linksToDelete.AddRange(GetSubroutineAssociatedLinks(blockModel, graphSource.Links));
                    blocksToDelete.Add(item as NodeViewModelBase);
                }
            }

            linksToDelete.ForEach(l => graphSource.RemoveLink(l));
            blocksToDelete.ForEach(i => graphSource.RemoveItem(i));
        }

        /// <summary>
        /// Links that are not BlockLinkModel are ignored. A link matches when its source or its
        /// target is the given block, compared by reference.
        /// </summary>
        private IEnumerable<BlockLinkModel> GetSubroutineAssociatedLinks(BlockModel blockModel, IEnumerable<ILink> links)
        {
            List<BlockLinkModel> linkModels = new List<BlockLinkModel>();

            foreach (ILink link in links)
            {
                if (link is BlockLinkModel linkModel)
                {
                    if (linkModel.Source == blockModel || linkModel.Target == blockModel)
                    {
                        linkModels.Add(linkModel);
                    }
                }
            }

            return linkModels;
        }

        /// <summary>
        /// The three toggle handlers ignore their command parameter and only flip the bound
        /// expansion flag.
        /// </summary>
        private void ToggleBlockProperties(object obj)
        {
            BlockPropertiesExpanded = !BlockPropertiesExpanded;
        }

        private void ToggleConsole(object obj)
        {
            ConsoleExpanded = !ConsoleExpanded;
        }

        private void ToggleHeader(object obj)
        {
            HeaderExpanded = !HeaderExpanded;
        }

        /// <summary>
        /// Results missing a block or a page are ignored. Only a BlockModel result preselects the
        /// block on its page before the page becomes active.
        /// </summary>
        private void NavigableResultClicked(object obj)
        {
            NavigableResult result = obj as NavigableResult;

            if (result != null && result.Block != null && result.Page != null)
            {
                if (result.Block is BlockModel)
                {
                    result.Page.SelectedBlock = (BlockModel)result.Block;
                }

                ActivePage = result.Page;

                // Deferred to Loaded priority, so the scroll and selection run after the switch to
                // the new page is processed. ActiveBlockDiagram is therefore read when the action
                // runs, not when it is queued. Exceptions are logged and then rethrown on the
                // dispatcher.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() =>
                {
                    try
                    { 
                        ActiveBlockDiagram.BringIntoView(result.Block, ActiveBlockDiagram.Zoom, true);
                        ActiveBlockDiagram.SelectedItem = result.Block;
                    }
                    catch (Exception ex)
                    {
                        EventLog.LogError("Error occured in NavigableResultClicked. Exception: {0}", ex.ToString());
                        throw;
                    }
                }));
            }
        }

        /// <summary>
        /// Each distinct base parameter's current value is read once from ParameterEngine. A bit
        /// parameter's selection is the option whose BitSelectionValue equals BitMaskValue ANDed
        /// with that base value. For example, mask 12 and base value 13 give 12 &amp; 13 = 12. A
        /// parameter whose Id already has a recorded selection reuses that selection Id instead of
        /// recomputing it.
        /// </summary>
        private void UpdateBitParameters()
        {
            List<BitParameter> bitParameters =  TemplateBlocks.SelectMany(tb => tb.Parameters).OfType<BitParameter>().ToList();
            Dictionary<string, int> baseParameterValueSet = new Dictionary<string, int>();
            Dictionary<int, int> bitParameterValueDictionary = new Dictionary<int, int>();

            foreach (string baseParameterName in bitParameters.Select(bp => bp.BaseParameterName).Distinct())
            {
                ParameterInfo parameterInfo = ParameterEngine.GetParameterInfo(baseParameterName);
                baseParameterValueSet.Add(baseParameterName, parameterInfo.CurrentValue);
            }

            foreach (BitParameter bitParameter in bitParameters)
            {
                if (bitParameterValueDictionary.ContainsKey(bitParameter.Id))
                {
                    bitParameter.SelectedValue = bitParameter.Selections.FirstOrDefault(s => s.Id == bitParameterValueDictionary[bitParameter.Id]);
                    SetParameterValue(bitParameter);
                }
                else
                {
                    int selectedValue = bitParameter.BitMaskValue & baseParameterValueSet[bitParameter.BaseParameterName];
                    IBitParameterSelection selection = bitParameter.Selections.FirstOrDefault(s => s.BitSelectionValue == selectedValue);
                    // When no selection matches, the parameter stays unchanged and its Id is not
                    // recorded, so a later parameter with the same Id computes its own value.
                    if (selection != null)
                    {
                        bitParameter.SelectedValue = selection;
                        bitParameterValueDictionary.Add(bitParameter.Id, selection.Id);
                        SetParameterValue(bitParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Invoke runs the refresh on the UI thread and blocks the caller until it finishes. Each
        /// RegularParameter is replaced by a new instance converted from the engine's current info
        /// for the same name. An index loop is used because list elements are reassigned;
        /// parameters of other types are left as they are.
        /// </summary>
        private void UpdateTemplateBlockParameters(TemplateBlock templateBlock)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                for (int i = 0; i < templateBlock.Parameters.Count; i++)
                {
                    if (templateBlock.Parameters[i] is RegularParameter)
                    {
                        bool isHidden = ((RegularParameter)templateBlock.Parameters[i]).IsHidden;
                        int hiddenSetValue = ((RegularParameter)templateBlock.Parameters[i]).HiddenSetValue;
                        bool hasBitParameters = ((RegularParameter)templateBlock.Parameters[i]).HasBitParameters;
                        bool isAnalogOutputParameter = ((RegularParameter)templateBlock.Parameters[i]).IsAnalogOutputParameter;
                        ValueDisplayType valueDisplayType = ((RegularParameter)templateBlock.Parameters[i]).ValueDisplayType;
                        string detailedDescription = ((RegularParameter)templateBlock.Parameters[i]).DetailedDescription;

                        // The six values read above are written onto the new instance below, so
                        // those settings survive the refresh.
                        templateBlock.Parameters[i] = RegularParameter.Convert(ParameterEngine.GetParameterInfo(((RegularParameter)templateBlock.Parameters[i]).Name));

                        ((RegularParameter)templateBlock.Parameters[i]).IsHidden = isHidden;
                        ((RegularParameter)templateBlock.Parameters[i]).HiddenSetValue = hiddenSetValue;
                        ((RegularParameter)templateBlock.Parameters[i]).HasBitParameters = hasBitParameters;
                        ((RegularParameter)templateBlock.Parameters[i]).IsAnalogOutputParameter = isAnalogOutputParameter;
                        ((RegularParameter)templateBlock.Parameters[i]).DetailedDescription = detailedDescription;
                        ((RegularParameter)templateBlock.Parameters[i]).ValueDisplayType = valueDisplayType;
                    }
                }
            }));
        }

        private void UpdateBlockSimulatedValue(BlockModel blockModel)
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                // Takes the first connection in the active diagram whose source shape holds this
                // block. A block without an outgoing link, or a link without live data, keeps its
                // previous simulated value.
                BlockLinkModel ownedLink = ActiveBlockDiagram.Connections.FirstOrDefault(c => c.Source?.Content as BlockModel == blockModel)?.Content as BlockLinkModel;
                // Live data containing "x" is skipped, leaving the simulated value unchanged.
                if (ownedLink?.LiveData != null && !ownedLink.LiveData.Contains("x"))
                {
                    // For example, "12.5" parses to 1250, which an analog block stores as 12.5. A
                    // logic block stores the parsed value unchanged, so the numeric text "1" gives
                    // 100.
                    double d = ParseLiveDataString(ownedLink?.LiveData);
                    // The block value needs to be displayed on a different scale if it's a logic block as opposed to an analog block
                    blockModel.TemplateBlock.SimulatedValue = blockModel.TemplateBlock.IsLogicBlock ? d : d / 100.0;
                }
            }));
        }

        private double ParseLiveDataString(string liveData)
        {
            // The localized boolean texts return 0 or 1 without the ×100 scaling applied to
            // numbers below, so a logic block showing True stores 1.
            if (liveData == CultureManager.GetLocalizedString("Boolean_False")) return 0.0;
            if (liveData == CultureManager.GetLocalizedString("Boolean_True")) return 1.0;
            // Strips every character except digits, '.' and '-', so unit text or labels are
            // removed, e.g. "-12.5 Hz" parses as -12.5. If parsing fails, d stays 0. The result is
            // scaled by 100, so 12.5 becomes 1250.
            double.TryParse(Regex.Replace(liveData ?? string.Empty, "[^0-9.-]", ""), out double d);
            return d * 100.0;
        }
    }
}
