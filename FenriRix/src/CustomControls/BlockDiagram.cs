/*
 * Extends the Telerik RadDiagram into the block-programming editor whose DataContext is a
 * PageBase, and every edit goes through that page's GraphSource. Blocks are created when a
 * template is dragged in, connections are validated and built when the user drags between
 * connectors, and Ctrl-drag duplicates the selection. Each edit is wrapped in a stack command with
 * paired redo/undo delegates on the UndoRedoService. State passes between handlers:
 * DraggedBlockModel runs from DragEnter to DragOver to drop, startConnector from manipulation
 * start to left-button-up, and the edit-point list from manipulation start to completion.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using RenvarelLib.Events;
using FenriRix.Base;
using FenriRix.Composer;
using FenriRix.Enums;
using FenriRix.Models;
using FenriRix.Properties;
using FenriRix.Screens;
using FenriRix.UIHelperClasses;
using FenriRix.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.DragDrop;
using ManipulationStatus = Telerik.Windows.Diagrams.Core.ManipulationStatus;
using ExecutedRoutedEventArgs = System.Windows.Input.ExecutedRoutedEventArgs;
using ExecutedRoutedEventHandler = System.Windows.Input.ExecutedRoutedEventHandler;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using ICommand = Telerik.Windows.Diagrams.Core.ICommand;
using Orientation = System.Windows.Controls.Orientation;

#endregion

namespace FenriRix.CustomControls
{
    /// <summary>
    /// Besides the diagram behaviour, it raises PropertyChanged for the IsDistributeEnabled and
    /// IsDeleteEnabled menu flags, which only the selection handler recomputes.
    /// </summary>
    public class BlockDiagram : RadDiagram, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Defaults to true. When ExecuteUndo is invoked with a BlockDiagram as sender and this is
        /// false, the undo is skipped after the dragged block reference is cleared.
        /// </summary>
        public static readonly DependencyProperty AllowUndoProperty =
            DependencyPropertyExtensions.Register("AllowUndo", typeof(bool), typeof(RadDiagram),
                new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true. ExecuteRedo returns without touching the undo/redo stacks when the
        /// sender is a BlockDiagram whose value is false.
        /// </summary>
        public static readonly DependencyProperty AllowRedoProperty =
            DependencyPropertyExtensions.Register("AllowRedo", typeof(bool), typeof(RadDiagram),
                new PropertyMetadata(true));

        /// <summary>
        /// Fetched once from the diagram's service locator in the constructor. DragEnter
        /// initializes a snap session for a newly created block, DragOver asks it for snapped
        /// positions, and the drop handler clears it.
        /// </summary>
        public readonly ISnappingService SnapService;

        /// <summary>
        /// A public delegate field rather than an event, so any holder can invoke it. The
        /// constructor attaches DistributeHorizontally, so invoking it spreads the selected blocks
        /// along X.
        /// </summary>
        public EventHandler DistributeHorizontallyClicked;

        /// <summary>
        /// Same pattern as the horizontal field; the constructor attaches DistributeVertically to
        /// it.
        /// </summary>
        public EventHandler DistributeVerticallyClicked;

        /// <summary>
        /// Raised from ExecuteDelete with the block when deleting the selection would remove the
        /// last blocks sharing its template's display name across all pages, at most once per
        /// template BlockId per delete.
        /// </summary>
        public EventHandler<BlockModel> LastBlockOfTypeDeleted;

        /// <summary>
        /// Holds either nothing or exactly three edit points: the two neighbours of a dragged
        /// midpoint and the midpoint itself, always in that order. Filled in
        /// ConnectionManipulationStarted and read in ConnectionManipulationCompleted only when it
        /// has three entries.
        /// </summary>
        private readonly List<IConnectionEditPoint> points = new List<IConnectionEditPoint>();
        /// <summary>
        /// These three styles are resolved from application resources when the diagram is
        /// constructed. They are applied only in GetConnectionContainerForItemOverride, and the
        /// choice depends on the port types of the link.
        /// </summary>
        private readonly Style logicConnectionStyle = Application.Current.FindResource("LogicConnection") as Style;
        private readonly Style numericConnectionStyle = Application.Current.FindResource("NumericConnection") as Style;
        private readonly Style subroutineConnectionStyle = Application.Current.FindResource("SubroutineConnection") as Style;
        /// <summary>
        /// The diagram's own routing service, registered as IRoutingService in the constructor. Its
        /// IsManipulation flag is set while a connection is being manipulated so that a second
        /// manipulation without a manipulation point can be rejected.
        /// </summary>
        private readonly BlockRoutingService routingService;

        // Indicates where the translation initiated.
        private Point startPosition;
        // Indicates the orientation for the manipulated edit point.
        private Orientation orientation;
        /// <summary>
        /// Mouse position in diagram coordinates, refreshed on every mouse move and used to find
        /// the connector nearest the pointer.
        /// </summary>
        private Point mousePosition;
        /// <summary>
        /// The connector a connection drag started from, kept non-null from
        /// ConnectionManipulationStarted until the left button is released. While set, MouseMove
        /// highlights candidate target connectors.
        /// </summary>
        private IConnector startConnector;
        /// <summary>
        /// Last connector reported by ConnectorActivationChanged.
        /// GetConnectionContainerForItemOverride uses it to seed a link's InitialPortType when the
        /// link has no source port yet.
        /// </summary>
        private IConnector hoveredConnector;

        #endregion

        #region Constructor

        /// <summary>
        /// Wires every handler the editor depends on, replaces the default routing and tool setup,
        /// and reroutes the Delete, Undo and Redo commands to this class's handlers so those
        /// actions run through the stack-command logic below.
        /// </summary>
        public BlockDiagram()
        {
            this.Drag += this.BlockDiagram_Drag;
            this.PreviewDrag += this.BlockDiagram_PreviewDrag;
            this.ConnectionManipulationStarted += this.BlockDiagram_ConnectionManipulationStarted;
            this.ConnectorActivationChanged += this.BlockDiagram_ConnectorActivationChanged;
            this.ConnectionManipulationCompleted += this.BlockDiagram_ConnectionManipulationCompleted;
            this.DistributeHorizontallyClicked += this.DistributeHorizontally;
            this.DistributeVerticallyClicked += this.DistributeVertically;
            this.SelectionChanged += BlockDiagram_SelectionChangedEvent;
            this.PreviewZoom += BlockDiagram_PreviewZoom;
            this.MouseWheel += BlockDiagram_MouseWheel;
            this.MouseMove += BlockDiagram_MouseMove;
            this.ItemsChanged += BlockDiagram_ItemsChanged;


            // Must run before any drag arrives, since DragEnter, DragOver and the drop handler all
            // call SnapService without a null check.
            this.SnapService = this.ServiceLocator.GetService<ISnappingService>();

            DragDropManager.AddDropHandler(this, this.DragDropManager_OnDiagramDrop);
            DragDropManager.AddDragEnterHandler(this, this.DragDropManager_DragEnter);
            DragDropManager.AddDragOverHandler(this, this.DragDropManager_DragOver);

            // Registering the custom routing service in the service locator makes it the diagram's
            // IRoutingService, so the RoutingService property used on the next lines refers to it.
            this.routingService = new BlockRoutingService(this);
            this.ServiceLocator.Register<IRoutingService>(this.routingService);

            // A single AStarRouter instance with wall optimization serves both as the normal
            // router and as the free router.
            AStarRouter router = new AStarRouter(this) { WallOptimization = true };
            this.RoutingService.Router = router;
            this.RoutingService.FreeRouter = router;


            // When the tool service is the concrete ToolService, the built-in TextTool is removed
            // and a CommentTool is added. Remove with a null argument (no TextTool present) leaves
            // the list unchanged.
            ToolService toolService = this.ServiceLocator.GetService<IToolService>() as ToolService;

            if (toolService != null)
            {
                ObservableCollection<ITool> tools = toolService.ToolList;
                tools.Remove(tools.FirstOrDefault(t => t is TextTool));
                tools.Add(new CommentTool());
            }

            // These bindings make DiagramCommands.Delete, Undo and Redo run ExecuteDelete,
            // ExecuteUndo and ExecuteRedo. Those handlers push GraphSource-level stack commands
            // and adjust connection routing around each undo step.
            var deleteCommandBinding = new CommandBinding(DiagramCommands.Delete, this.ExecuteDelete);

            var undoCommandBinding = new CommandBinding(DiagramCommands.Undo, this.ExecuteUndo);

            var redoCommandBinding = new CommandBinding(DiagramCommands.Redo, this.ExecuteRedo);

            this.CommandBindings.Add(deleteCommandBinding);
            this.CommandBindings.Add(undoCommandBinding);
            this.CommandBindings.Add(redoCommandBinding);
        }

        /// <summary>
        /// Keeps exactly one content-change subscription per comment on the diagram. Removed
        /// comments are unsubscribed first, then added comments subscribed, so a comment that is
        /// both removed and added in one change stays subscribed.
        /// </summary>
        private void BlockDiagram_ItemsChanged(object sender, DiagramItemsChangedEventArgs e)
        {
            e.OldItems.Where(i => i is CommentModel)
                .Select(i => i as CommentModel)
                .ForEach(i =>
                {
                    i.PropertyChanged -= CommentModel_ContentChanged;
                });

            e.NewItems.Where(i => i is CommentModel)
                .Select(i => i as CommentModel)
                .ForEach(i =>
                {
                    i.PropertyChanged += CommentModel_ContentChanged;
                });

            // Writes the first added item, or an empty line when nothing was added, to the
            // console.
            Console.WriteLine(e.NewItems.FirstOrDefault()?.ToString());
        }

        /// <summary>
        /// Only a change to the Content property is forwarded, through CommentChanged with this
        /// diagram as sender. Other property changes on a comment are ignored.
        /// </summary>
        private void CommentModel_ContentChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Content")
            {
                CommentChanged?.Invoke(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Raised through NotifyPropertyChanged.FireNotifyPropertyChanged, and only for
        /// IsDistributeEnabled and IsDeleteEnabled after a selection change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets if the distribute menu option should be enabled
        /// </summary>
        public bool IsDistributeEnabled { get; set; }

        /// <summary>
        /// Gets if the delete menu option should be enabled
        /// </summary>
        public bool IsDeleteEnabled { get; set; }

        public bool AllowUndo
        {
            get
            {
                return (bool)this.GetValue(AllowUndoProperty);
            }
            set
            {
                this.SetValue(AllowUndoProperty, value);
            }
        }

        public bool AllowRedo
        {
            get
            {
                return (bool)this.GetValue(AllowRedoProperty);
            }
            set
            {
                this.SetValue(AllowRedoProperty, value);
            }
        }

        /// <summary>
        /// Set by the redo action of the add command built in DragEnter, moved by DragOver, and
        /// cleared on drop, undo and redo. DragEnter creates a block only while this is null, so a
        /// single drag creates at most one block.
        /// </summary>
        public BlockModel DraggedBlockModel { get; set; }

        /// <summary>
        /// DragEnter collapses this control when a data object arrives without a dragged block. It
        /// must therefore be assigned before an external drag enters the diagram, and the drop
        /// handler sets it back to null.
        /// </summary>
        public ContentControl DragVisual { get; set; }

        /// <summary>
        /// Offset between the pointer and the block's top-left corner. DragEnter and DragOver
        /// subtract it from the pointer position, so a pointer at (200,150) with offset (20,10)
        /// places the block at (180,140).
        /// </summary>
        public Point DragPosition { get; set; }

        #region Methods and Events

        /// <summary>
        /// Only items that are already RadDiagramContainerShape instances act as their own
        /// containers. Every other item gets a container from GetShapeContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnShapeContainerOverride(object item)
        {
            return item is RadDiagramContainerShape;
        }

        /// <summary>
        /// Comment items get a CommentShape. Every other item gets a BlockShape, which
        /// GetCompatibleConnectors, the distribute methods and duplication rely on.
        /// </summary>
        protected override IShape GetShapeContainerForItemOverride(object item)
        {
            if (item is CommentModel)
            {
                return new CommentShape();
            }
            else
            {
                return new BlockShape();
            }
        }

        /// <summary>
        /// Splits blocks into connected chains. The first remaining block starts a chain, the page
        /// supplies the blocks chained to it, and the whole chain is then removed from the
        /// remaining set. Example: with A–B linked and C alone, input [A,B,C] gives [A,B] followed
        /// by [C].
        /// </summary>
        public IEnumerable<IEnumerable<BlockModel>> GetAllBlockChains(IEnumerable<BlockModel> blocks)
        {
            List<List<BlockModel>> chains = new List<List<BlockModel>>();
            // The cast succeeds only for an actual List<BlockModel>. Any other enumerable becomes
            // null, the loop never runs, and the result is an empty collection.
            List<BlockModel> remainingBlocks = blocks as List<BlockModel>;

            while (remainingBlocks != null && remainingBlocks.Any())
            {
                BlockModel firstBlock = remainingBlocks.FirstOrDefault();
                List<BlockModel> chain = this.GetDiagramPage().GetBlocksInChain(firstBlock).ToList();
                // The start block is put at the front, so each chain begins with the block it was
                // discovered from.
                chain.Insert(0, firstBlock);
                chains.Add(chain.ToList());
                remainingBlocks = remainingBlocks.Except(chain).ToList();
            }

            return chains;
        }

        /// <summary>
        /// Builds the visual container for each link. It records the link's initial port type,
        /// styles the connection when the programming view model's mode flag is set, returns a
        /// BlockConnection for links that already have a source port, and otherwise returns a plain
        /// RadDiagramConnection.
        /// </summary>
        protected override IConnection GetConnectionContainerForItemOverride(object item)
        {
            BlockLinkModel link = item as BlockLinkModel;
            BlockConnector hoveredBlockConnector = this.hoveredConnector as BlockConnector;

            // A known source port decides InitialPortType. Without one, the connector last hovered
            // supplies it, which covers links being drawn from a connector.
            if (link?.SourcePort != null)
            {
                link.InitialPortType = link.SourcePort.Type;
            }
            else if (link != null && hoveredBlockConnector != null)
            {
                link.InitialPortType = hoveredBlockConnector.Type;
            }

            BlockConnection connection = new BlockConnection();
            ProgrammingViewModel programmingVM = this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel;

            // Active only while the ProgrammingViewModel flag checked here is set and both port
            // names are filled. Logic ports take precedence, then numeric ports, and any other
            // pairing gets the subroutine style.
            if (programmingVM != null && programmingVM.IsDecompiling)
            {
                if (!string.IsNullOrEmpty(link?.SourcePortName) && !string.IsNullOrEmpty(link.TargetPortName))
                {
                    if (link.SourcePort?.Type == PortType.LogicOutput || link.TargetPort.Type == PortType.LogicInput)
                    {
                        connection.Style = this.logicConnectionStyle;
                    }
                    else if (link.SourcePort?.Type == PortType.NumericOutput || link.TargetPort.Type == PortType.NumericInput)
                    {
                        connection.Style = this.numericConnectionStyle;
                    }
                    else
                    {
                        connection.Style = this.subroutineConnectionStyle;
                    }

                    return connection;
                }
            }

            // Outside that mode, or when a port name is empty, a link with a source port still
            // gets a BlockConnection, just without a style chosen here.
            if (link?.SourcePort != null)
            {
                return connection;
            }

            return new RadDiagramConnection();
        }


        public event EventHandler<PropertyChangedEventArgs> CommentChanged;


        /// <summary>
        /// Records the connector under the pointer whenever its activation changes, including null
        /// when activation ends.
        /// </summary>
        private void BlockDiagram_ConnectorActivationChanged(
            object sender,
            ConnectorActivationChangedEventArgs e)
        {
            this.hoveredConnector = e.Connector;
        }

        /// <summary>
        /// Turns an external drag of a TemplateBlock or SubroutineTemplateBlock into a real block
        /// at the pointer. The block is added through an undoable command, then selected, focused
        /// and registered for snapping. DragOver then moves the same block until the drop.
        /// </summary>
        private void DragDropManager_DragEnter(object sender, DragEventArgs e)
        {
            PageBase page = this.GetDiagramPage();

            if (this.DraggedBlockModel == null)
            {
                DataObject dataObject = e.Data as DataObject;
                if (dataObject != null)
                {
                    this.DragVisual.Visibility = Visibility.Collapsed;

                    TemplateBlock templateBlock =
                        dataObject.GetData(typeof(TemplateBlock)) as TemplateBlock ??
                        dataObject.GetData(typeof(SubroutineTemplateBlock)) as TemplateBlock;

                    if (templateBlock != null)
                    {
                        // The pointer is converted to diagram coordinates and shifted by
                        // DragPosition so the block lands where its visual was grabbed.
                        Point position = e.GetPosition(this).GetTransformedPoint(this);
                        position = new Point(position.X - this.DragPosition.X, position.Y - this.DragPosition.Y);

                        // On a subroutine page a template with a negative BlockId is refused with
                        // a notification, and no block is created.
                        if (page is SubroutinePage && templateBlock.BlockId < 0)
                        {
                            MainWindowViewModel mwvm = this.GetMainWindowViewModel();
                            mwvm?.ShowNotificationPopup(NotificationPopupType.SubPageOperationNotAllowed);
                            return;
                        }

                        if (page?.GraphSource != null)
                        {
                            BlockModel newBlock = page.GraphSource.CreateBlockFromTemplate(templateBlock, position);
                            // The redo action both adds the node and sets DraggedBlockModel, so
                            // executing the command below is what makes the block draggable. An
                            // undo removes the node and leaves DraggedBlockModel to ExecuteUndo,
                            // which clears it.
                            Action<object> redoExecute = (x) =>
                            {
                                page.GraphSource.AddNode(newBlock);
                                this.DraggedBlockModel = newBlock;
                            };
                            Action<object> undoExecute = (x) =>
                            {
                                page.GraphSource.RemoveItem(newBlock);
                            };

                            StackBlockCommand command = new StackBlockCommand("addCommand", redoExecute,
                                undoExecute, null, templateBlock);

                            this.UndoRedoService.ExecuteCommand(command);

                            page.SelectedBlock = newBlock;
                            // The sender is checked separately because it need not be this
                            // diagram. When it is a BlockDiagram, its SelectedItem is set to the
                            // new block as well.
                            BlockDiagram diagram = sender as BlockDiagram;
                            if (diagram != null)
                            {
                                diagram.SelectedItem = newBlock;
                            }

                            this.Focus();

                            // The new block's shape is the snapping subject, and every other shape
                            // on the diagram is a snap target.
                            if (this.IsSnapToItemsEnabled)
                            {
                                IShape shapeItem = this.Shapes.FirstOrDefault(s => s.Content == this.DraggedBlockModel);
                                IEnumerable<IShape> otherShapes = this.Shapes.Where(s => s != shapeItem);
                                this.SnapService.InitializeSnap(otherShapes, shapeItem, true, false, position);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While a block created by DragEnter is being dragged, its shape is moved to the snapped,
        /// offset-corrected pointer position on every drag-over event.
        /// </summary>
        private void DragDropManager_DragOver(object sender, DragEventArgs e)
        {
            if (this.DraggedBlockModel != null)
            {
                IShape dropPositionShape = this.Shapes.FirstOrDefault(s => s.Content == this.DraggedBlockModel);
                Point position = e.GetPosition(this).GetTransformedPoint(this);
                position = new Point(position.X - DragPosition.X, position.Y - DragPosition.Y);
                Point snapPos = this.SnapService.SnapItems(new[] { dropPositionShape }, position);

                if (dropPositionShape != null)
                {
                    dropPositionShape.Position = snapPos;
                }
            }
        }

        /// <summary>
        /// Runs as a drag proceeds. After a Ctrl duplication it first drops the entry at the top of
        /// the undo stack, then turns off automatic routing and recomputes midpoints, with
        /// collision detection, for every connection touching the dragged blocks.
        /// </summary>
        private void BlockDiagram_Drag(object sender, DragRoutedEventArgs e)
        {
            // The flag is cleared before the stack entry is removed, so this happens once per
            // duplication even though Drag fires repeatedly.
            if (this.selectedItemsDuplicated)
            {
                this.selectedItemsDuplicated = false;
                ICommand undoCommand = this.UndoRedoService.UndoStack.FirstOrDefault();
                this.UndoRedoService.RemoveCommand(undoCommand);
            }

            List<BlockModel> selectedBlockModels =
                this.SelectedItems.OfType<BlockModel>().ToList();

            // The blocks selected before duplication are merged in once, because the selection has
            // moved to the pasted copies. Without this merge, connections of the originals would
            // keep their old midpoints.
            if (this.originallySelectedItems != null)
            {
                selectedBlockModels = selectedBlockModels.Union(this.originallySelectedItems).ToList();
                this.originallySelectedItems = null;
            }

            // A connection qualifies when its source or its target content is one of those blocks.
            // Only BlockConnection instances are adjusted.
            foreach (BlockConnection conn in this.Connections.Where(c => (c.Source.Content is BlockModel && selectedBlockModels.Contains((BlockModel)c.Source.Content)) || (c.Target.Content is BlockModel && selectedBlockModels.Contains((BlockModel)c.Target.Content))).OfType<BlockConnection>())
            {
                conn.Route = false;
                conn.ModifyMidpoints(true);
            }
        }

        /// <summary>
        /// For connections touching a selected block, routing is switched on only while midpoints
        /// are recomputed without collision detection, and it is left off afterwards.
        /// </summary>
        public void RedrawSelectedConnections()
        {
            List<BlockModel> selectedBlockModels =
                this.SelectedItems.OfType<BlockModel>().ToList();

            foreach (BlockConnection conn in this.Connections.Where(c => (c.Source.Content is BlockModel && selectedBlockModels.Contains((BlockModel)c.Source.Content)) || (c.Target.Content is BlockModel && selectedBlockModels.Contains((BlockModel)c.Target.Content))).OfType<BlockConnection>())
            {
                conn.Route = true;
                conn.ModifyMidpoints(detectCollisions: false);
                conn.Route = false;
            }
        }

        /// <summary>
        /// Ctrl zooms (handled in PreviewZoom). Shift scrolls horizontally and no modifier scrolls
        /// vertically, both by the raw wheel delta.
        /// </summary>
        private void BlockDiagram_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            MouseWheelAction action = this.GetMouseWheelAction();
            if (action == MouseWheelAction.VerticalScroll || action == MouseWheelAction.HoritzontalScroll)
            {
                RadDiagram diagram = sender as RadDiagram;

                switch (action)
                {
                    case MouseWheelAction.VerticalScroll:
                        diagram?.Scroll(0, e.Delta);
                        break;
                    case MouseWheelAction.HoritzontalScroll:
                        diagram?.Scroll(e.Delta, 0);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// While a connection drag is in progress, highlights at most one candidate connector. It
        /// finds the compatible connector nearest the pointer, clears highlighting on every other
        /// connector except the start, and highlights the nearest one only if it is within the
        /// activation radius and passes CanHighlightConnector.
        /// </summary>
        private void BlockDiagram_MouseMove(object sender, MouseEventArgs e)
        {
            this.mousePosition = e.GetPosition(this).GetTransformedPoint(this);
            if (this.startConnector != null)
            {
                BlockConnector startBlockConnector = this.startConnector as BlockConnector;

                if (startBlockConnector != null)
                {
                    ConnectorCollection connectors = this.GetCompatibleConnectors(startBlockConnector);

                    var closestConnector = this.GetClosestConnector(connectors, this.mousePosition);
                    BlockConnector closestOtherConnector = closestConnector as BlockConnector;

                    double closestConnectorDistance = this.GetDistanceToConnector(closestConnector, this.mousePosition);

                    // The nearest connector is skipped here so its highlight does not flicker off
                    // and back on while the pointer stays near it.
                    this.Shapes.ForEach((IShape s) =>
                    {
                        s.Connectors.Where(c => c != closestConnector && c != this.startConnector).ForEach(c =>
                        {
                            BlockConnector connector = c as BlockConnector;
                            if (connector != null)
                            {
                                connector.Highlighted = false;
                            }
                        });
                    });

                    // A nearest connector outside the radius is not un-highlighted here. An
                    // exception from the rule checks is logged and leaves the highlight unchanged.
                    if (closestOtherConnector != null && closestConnectorDistance < DiagramConstants.ConnectorActivationRadius)
                    {
                        try
                        {
                            closestOtherConnector.Highlighted = this.CanHighlightConnector(startBlockConnector,
                                closestOtherConnector);
                        }
                        catch (Exception ex)
                        {
                            RenvarelLib.Logging.EventLog.LogError("Failed to alter connector highlighting. Exception: {0}", ex);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// A target is rejected when any of the following holds: the operation-block rules fail in
        /// either direction, the target or the source is an already connected input port, or the
        /// two blocks are in the same chain. Only a connector passing every check is highlighted.
        /// </summary>
        private bool CanHighlightConnector(BlockConnector sourceConnector, BlockConnector targetConnector)
        {
            if (this.IsConnectedToOperationBlock(sourceConnector))
            {
                if (this.IsOperationBlock(targetConnector.DataContext as BlockModel) || this.IsConnected(targetConnector))
                {
                    return false;
                }
            }

            if (this.IsOperationBlock(sourceConnector.DataContext as BlockModel) && this.IsConnectedToOperationBlock(targetConnector))
            {
                return false;
            }

            if (targetConnector.Type.IsInputPort() && this.IsConnected(targetConnector))
            {
                return false;
            }

            if (sourceConnector.Type.IsInputPort() && this.IsConnected(sourceConnector))
            {
                return false;
            }

            if (this.InSameChain(sourceConnector, targetConnector))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing connector counts as infinitely far, so callers that compare against the
        /// activation radius treat it as out of range.
        /// </summary>
        private double GetDistanceToConnector(IConnector closestConnector, Point currentPosition)
        {
            if (closestConnector == null)
            {
                return double.MaxValue;
            }

            return Point.Subtract(closestConnector.AbsolutePosition, currentPosition).Length;
        }

        /// <summary>
        /// Gathers connectors on every BlockShape except the source's own shape whose port type is
        /// compatible with the source's type in either direction. Input-to-output and
        /// output-to-input drags therefore both find targets.
        /// </summary>
        private ConnectorCollection GetCompatibleConnectors(BlockConnector sourceConnector)
        {
            PortType portType = sourceConnector.Type;
            ConnectorCollection compatibleConnectors = new ConnectorCollection();

            foreach (BlockShape shape in this.Shapes.OfType<BlockShape>().Where(s => s != sourceConnector.Shape))
            {
                compatibleConnectors.AddRange(
                    shape.Connectors.Where(c =>
                    {
                        BlockConnector connector = c as BlockConnector;
                        if (connector != null)
                        {
                            return
                                (connector.Type.IsCompatibleTarget(portType)
                                || portType.IsCompatibleTarget(connector.Type))
                                && !compatibleConnectors.Contains(connector);
                        }
                        return false;
                    }));
            }

            return compatibleConnectors;
        }

        /// <summary>
        /// The wheel zooms only when GetMouseWheelAction reports Ctrl; otherwise the zoom is
        /// cancelled and BlockDiagram_MouseWheel scrolls instead.
        /// </summary>
        private void BlockDiagram_PreviewZoom(object sender, DiagramZoomEventArgs e)
        {
            MouseWheelAction action = this.GetMouseWheelAction();
            if (action != MouseWheelAction.Zoom)
            {
                // Scaling is disabled.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the drag begun in DragEnter and marks the drop handled. Clearing DraggedBlockModel
        /// stops DragOver from moving the block, and DragVisual must be set again before the next
        /// external drag.
        /// </summary>
        private void DragDropManager_OnDiagramDrop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            this.DraggedBlockModel = null;

            // Clean the snapping information.
            this.SnapService.ClearSnap();
            this.DragVisual = null;
        }

        /// <summary>
        /// Moves all selected BlockModels apart from the selected visual block that is being dragged
        /// </summary>
        private void BlockDiagram_PreviewDrag(object sender, DragRoutedEventArgs e)
        {
            // Store the current positions of the Selected items
            var shapePositions = new List<Point>(
               this.Shapes.Where(s => s.IsSelected)
                          .OrderBy(s => s.Position.X)
                          .ThenBy(o => o.Position.Y)
                          .Select(s => s.Position)
            );
            // Captured before any duplication so that DuplicateSelectedItems receives the
            // selection as it was before the paste.
            var diagramItems = this.DiagramItems().Where(d => d.IsSelected).ToList();

            if (e.Items != null)
            {
                // Duplicate the items here, then move them to the original position with modified midpoints 
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {

                    // Only the left Ctrl key triggers duplication. The selection is first widened
                    // to the blocks' connections so those are copied too, and the original blocks
                    // are remembered for BlockDiagram_Drag.
                    this.SelectBlocksAndAssociatedConnections(this.SelectedItems.ToList());
                    this.selectedItemsDuplicated = true;
                    this.originallySelectedItems = this.SelectedItems.OfType<BlockModel>().ToList();

                    DuplicateSelectedItems(sender, shapePositions, diagramItems.ToList());
                }

                // Connections of every dragged block get routing on and midpoint adjustment
                // enabled, whether or not a duplicate was made.
                IEnumerable<BlockModel> blocks = e.Items.Select(i => i.Content).OfType<BlockModel>();
                ModifyBlockMidpoints(blocks);
            }
        }

        /// <summary>
        /// Returns false when the widened selection contains a connection whose source or target
        /// was not among the block shapes selected before the call. As a side effect, the current
        /// selection is replaced by the blocks together with their connections.
        /// </summary>
        private bool SelectedBlockChainIsCompleted()
        {
            List<IShape> blockShapes = this.Shapes.Where(s => s.Content is IBlock).ToList();
            List<IConnection> connections = this.Connections.ToList();
            List<IShape> selectedShapes = blockShapes.Where(s => s.IsSelected).ToList();
            List<IDiagramItem> selectedConnections = new List<IDiagramItem>();

            foreach (IConnection connection in connections)
            {
                if (blockShapes.Contains(connection.Source) || blockShapes.Contains(connection.Target))
                {
                    selectedConnections.Add(connection);
                }
            }

            this.SelectBlocksAndAssociatedConnections(this.SelectedItems.ToList());

            var selectedConnectionsNew = this.Connections.Where(c => c.IsSelected).ToList();

            foreach (IConnection connection in selectedConnectionsNew)
            {
                if (selectedShapes.Any())
                {
                    if (!(selectedShapes.Contains(connection.Source)) || !(selectedShapes.Contains(connection.Target)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Implements Ctrl-drag duplication through copy and paste. The pasted blocks are moved
        /// onto the pre-drag positions of the originals, midpoints are recalculated on all
        /// connections, and the selection switches to the copies. This makes the copies appear to
        /// stay behind while the originals are dragged.
        /// </summary>
        private void DuplicateSelectedItems(object sender, List<Point> shapePositions,
            List<IDiagramItem> diagramItems)
        {
            // Dispatcher.Invoke runs the delegate on the dispatcher's thread and blocks until it
            // finishes. The diagram is therefore fully updated when PreviewDrag continues.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var blocksBeforePaste = this.Shapes.ToList();
                var connectionsBeforePaste = this.Connections.ToList();

                Action copyToClipboard = () =>
                {
                    DiagramCommands.Copy.Execute(null, sender as UIElement);
                };

                Action pasteFromClipboard = () =>
                {
                    DiagramCommands.Paste.Execute(null, this);
                };

                // Perform copy and paste operations on the UI thread
                copyToClipboard();
                pasteFromClipboard();

                // The pasted shapes are found by difference with the shapes taken before the
                // paste, and they are sorted by X then Y, the same order used for shapePositions.
                // Pairs therefore match by rank: the leftmost copy takes the leftmost original's
                // position.
                var newBlocks = this.Shapes.Except(blocksBeforePaste)
                                           .OrderBy(s => s.Position.X)
                                           .ThenBy(o => o.Position.Y)
                                           .ToList();

                // Capture all new connections created by the paste as well as any internal 
                // block connections and new external blockconnections made by the copied selection.
                var newConnections = this.Connections.Except(connectionsBeforePaste);

                // Example: originals at (10,40) and (90,20) give shapePositions [(10,40),(90,20)],
                // so the leftmost pasted copy moves to (10,40) and the next to (90,20).
                int blockIndex = 0;
                // Each copy is placed on the position an original held before the drag started.
                // The copies stay behind while the dragged originals move. A copy past the end of
                // the list keeps its pasted position.
                newBlocks.ForEach(n =>
                {
                    Point position;
                    if (shapePositions.Count > blockIndex)
                    {
                        position = shapePositions.ElementAtOrDefault(blockIndex);
                        n.Position = new System.Windows.Point(position.X, position.Y);
                    }
                    blockIndex++;
                });

                // Touch the new and existing connections and re-distribute the midpoints for cleaner routing

                newConnections.ForEach(c =>
                {
                    BlockConnection conn = c as BlockConnection;
                    if (conn != null)
                    {
                        conn.Route = false;
                        conn.ModifyMidpoints(detectCollisions: false);
                    }
                });

                // Connections that existed before the paste are recomputed too, since the
                // originals' links change shape as they are dragged away from their copies.
                connectionsBeforePaste.ForEach(c =>
                {
                    BlockConnection conn = c as BlockConnection;
                    if (conn != null)
                    {
                        conn.Route = false;
                        conn.ModifyMidpoints(detectCollisions: false);
                    }
                });

                // Select the new blocks only
                List<IDiagramItem> newDiagramItems = this.DiagramItems().Where(d => newBlocks.Contains<IDiagramItem>(d)).ToList();
                List<BlockShape> shapes = newDiagramItems.OfType<BlockShape>().ToList();

                // Selection is replaced rather than extended (the false argument), so only the
                // pasted shapes stay selected. This is a no-op when the service is not the
                // concrete SelectionService.
                var selectionService = this.ServiceLocator.GetService<ISelectionService<IDiagramItem>>() as SelectionService;
                selectionService?.SelectItems(newDiagramItems, false);

                // Make sure their models are aware of being selected.
                ModifyBlockMidpoints(shapes.Select(s => s.Content).OfType<BlockModel>());
            });
        }

        /// <summary>
        /// For each block, switches routing on for every connection whose link has the block as
        /// source or target, and re-enables automatic midpoint adjustment on those that are
        /// BlockConnections.
        /// </summary>
        private void ModifyBlockMidpoints(IEnumerable<BlockModel> blocks)
        {
            foreach (BlockModel block in blocks)
            {
                IEnumerable<IConnection> connections =
                    this.Connections.Where(
                        c =>
                            (c.Content as BlockLinkModel)?.Source == block ||
                            (c.Content as BlockLinkModel)?.Target == block);

                connections.ForEach(c => { c.Route = true; });

                connections.ForEach(c =>
                 {
                     BlockConnection newLink = c as BlockConnection;
                     if (newLink != null)
                     {
                         newLink.ModifyMidPointEnabled = true;
                     }
                 });
            }
        }

        /// <summary>
        /// Sets up a connection manipulation. It rejects the manipulation while one without a
        /// manipulation point is already running or while monitoring is active, then picks and
        /// highlights the start connector and records a dragged midpoint with its neighbours for
        /// alignment on completion.
        /// </summary>
        private void BlockDiagram_ConnectionManipulationStarted(
            object sender,
            ManipulationRoutedEventArgs e)
        {
            ProgrammingViewModel programmingPage = this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel;

            // Marking the event handled cancels the manipulation. In these cases IsManipulation,
            // points and startConnector are left unchanged.
            if ((this.routingService.IsManipulation && e.ManipulationPoint == null) || (programmingPage != null && programmingPage.MonitorActive))
            {
                e.Handled = true;
                return;
            }

            this.routingService.IsManipulation = true;
            // Stale edit points from an earlier manipulation are discarded, so completion sees
            // three points only when this manipulation recorded them.
            this.points.Clear();

            // When the manipulation starts on an input port, the connection's source connector is
            // used as the start, and for an output port its target connector. Any later
            // manipulation stage uses the event's connector directly.
            if (this.startConnector == null && e.Connector != null)
            {
                if (e.ManipulationStatus == ManipulationStatus.ManipulationStarted)
                {
                    BlockConnector startConnector = e.Connector as BlockConnector;
                    if (startConnector.Type.IsInputPort())
                    {
                        this.startConnector = e.Connection.SourceConnectorResult;
                    }
                    else if (startConnector.Type.IsOutputPort())
                    {
                        this.startConnector = e.Connection.TargetConnectorResult;
                    }
                }
                else
                {
                    this.startConnector = e.Connector;
                }
            }

            if (this.startConnector != null)
            {
                BlockConnector connector = this.startConnector as BlockConnector;
                if (connector != null)
                {
                    connector.Highlighted = true;
                }
            }

            // Make sure the current operation is a drag of a translation.
            if (e.ManipulationStatus == ManipulationStatus.ManipulationUpdated &&
                e.ManipulationPoint.Type == ManipulationPointType.Translate)
            {
                BlockConnection connection = e.Connection as BlockConnection;
                if (connection != null)
                {
                    // Disable the mid point adjustment once you start dragging them around.
                    connection.ModifyMidPointEnabled = false;
                }

                // Only an inner point with a neighbour on each side qualifies. Endpoints (index 0
                // or last) leave points empty, so completion does not align them.
                var index = e.Connection.ManipulationPoints.IndexOf(e.ManipulationPoint);
                if (index > 0 && index < e.Connection.ManipulationPoints.Count - 1)
                {
                    var first = e.Connection.ManipulationPoints[index - 1];
                    var second = e.Connection.ManipulationPoints[index + 1];

                    this.startPosition = e.CurrentPosition;

                    // The comparison with double.Epsilon is true only when the two coordinates are
                    // exactly equal. The dragged point therefore counts as on a horizontal segment
                    // only if it and both neighbours share one Y value.
                    if (Math.Abs(first.Position.Y - second.Position.Y) < double.Epsilon)
                    {
                        if (Math.Abs(first.Position.Y - e.ManipulationPoint.Position.Y) < double.Epsilon)
                        {
                            this.orientation = Orientation.Horizontal;
                            this.points.Add(first);
                            this.points.Add(second);
                            this.points.Add(e.ManipulationPoint);
                            return;
                        }
                    }

                    // Reached when the horizontal test fails. A vertical segment needs first,
                    // second and the dragged point to share exactly the same X.
                    if (Math.Abs(first.Position.X - second.Position.X) < double.Epsilon)
                    {
                        if (Math.Abs(first.Position.X - e.ManipulationPoint.Position.X) < double.Epsilon)
                        {
                            this.orientation = Orientation.Vertical;
                            this.points.Add(first);
                            this.points.Add(second);
                            this.points.Add(e.ManipulationPoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When a recorded midpoint drag completes, all three edit points move together along the
        /// drag's perpendicular axis. Otherwise it tries to turn the drag into a new link: it finds
        /// a connector, validates the pair, swaps out a replaced link, and adds the link through an
        /// undoable command.
        /// </summary>
        private async void BlockDiagram_ConnectionManipulationCompleted(object sender, ManipulationRoutedEventArgs e)
        {
            this.routingService.IsManipulation = false;

            // Check whether the midpoints have changed.
            if (e.ManipulationStatus == ManipulationStatus.ManipulationCompleted &&
                e.ManipulationPoint.Type == ManipulationPointType.Translate && this.points.Count == 3)
            {
                if (this.orientation == Orientation.Horizontal)
                {
                    // Example: neighbours at (0,50) and (100,50) with the midpoint dragged from
                    // Y=50 to Y=80 gives distance 30 and targetY 80. All three points move to
                    // Y=80, the neighbours keep their X, and the midpoint takes Middle(0,100) as
                    // X.
                    double distance = e.CurrentPosition.Y - this.startPosition.Y;
                    double targetY = this.points[0].Position.Y + distance;
                    for (int i = 0; i < this.points.Count; i++)
                    {
                        IConnectionEditPoint point = this.points[i];
                        // The last entry is the dragged point. Middle reads the X of points 0 and
                        // 1 after they have been updated, which is safe because only their Y
                        // changes.
                        point.Position = i == this.points.Count - 1
                            ? new Point(BlockRoutingService.Middle(this.points[0].Position.X, this.points[1].Position.X), targetY)
                            : new Point(point.Position.X, targetY);
                    }
                }
                else
                {
                    double distance = e.CurrentPosition.X - this.startPosition.X;
                    double targetX = this.points[0].Position.X + distance;
                    for (int i = 0; i < this.points.Count; i++)
                    {
                        IConnectionEditPoint point = this.points[i];
                        point.Position = i == this.points.Count - 1
                            ? new Point(targetX, BlockRoutingService.Middle(this.points[0].Position.Y, this.points[1].Position.Y))
                            : new Point(targetX, point.Position.Y);
                    }
                }
            }
            else
            {
                // Cancel any unprocessed manipulation.
                e.Handled = true;

                // The target is the nearest compatible connector to the release point, but only
                // within the activation radius. Failing that, the connector reported by the event
                // is used.
                BlockConnector sourceConnector = e.Connection?.SourceConnectorResult as BlockConnector;
                IConnector connector = null;

                if (e.Shape?.Connectors != null && sourceConnector != null)
                {
                    // Get the BlockConnector selected from the drag in the correct direction
                    ConnectorCollection compatibleConnectors = this.GetCompatibleConnectors(sourceConnector);

                    connector = this.GetClosestConnector(compatibleConnectors, e.CurrentPosition);
                }

                if (GetDistanceToConnector(connector, e.CurrentPosition)
                            > DiagramConstants.ConnectorActivationRadius)
                {
                    connector = null;
                }

                PageBase page = this.GetDiagramPage();

                // Model / item target is found by dragging a link around but
                // has not been successful.
                BlockConnector targetConnector = connector as BlockConnector ?? e.Connector as BlockConnector;

                BlockLinkModel selectedLink = this.SelectedItem as BlockLinkModel;

                // When a selected link is being re-dragged and the connection has no source
                // connector result, its own target connector serves as the source.
                if (selectedLink != null && sourceConnector == null)
                {
                    IConnection connection = this.Connections.FirstOrDefault(c => c.Content is BlockLinkModel && c.Content == selectedLink);

                    if (connection!=null)
                    {
                        sourceConnector = connection.TargetConnectorResult as BlockConnector;
                    }
                }

                // Each early return from here on leaves the diagram without a new link.
                if (sourceConnector == null || targetConnector == null)
                {
                    return;
                }

                // Make sure the connection does not originate from the source block.
                if (sourceConnector.Shape == targetConnector.Shape)
                {
                    return;
                }

                // Make sure the connection is not within the same chain.
                if (this.InSameChain(sourceConnector, targetConnector))
                {
                    return;
                }

                // The limit is reported with a notification popup only after the endpoints have
                // passed the same-shape and same-chain checks.
                if (this.IsConnectionLimitReached())
                {
                    MainWindowViewModel mwvm = this.GetMainWindowViewModel();
                    mwvm?.ShowNotificationPopup(NotificationPopupType.PortConnectionLimitReached);
                    return;
                }

                BlockConnector inputConnector;
                BlockConnector outputConnector;
                // The connector whose type accepts the other as target is treated as the output.
                // Either drag direction therefore produces a link from output to input, and a pair
                // compatible in neither direction is dropped.
                if (sourceConnector.Type.IsCompatibleTarget(targetConnector.Type))
                {
                    inputConnector = targetConnector;
                    outputConnector = sourceConnector;
                }
                else if (targetConnector.Type.IsCompatibleTarget(sourceConnector.Type))
                {
                    inputConnector = sourceConnector;
                    outputConnector = targetConnector;
                }
                else
                {
                    return;
                }

                // A selected link that shares this output port or this input port is removed
                // before the IsConnected check. Otherwise re-dragging that link onto the same
                // input would be rejected as already occupied. It is put back when no link is
                // made, and the link command below replaces it, so undo restores it.
                List<BlockLinkModel> replacedLinks = new List<BlockLinkModel>();
                if (this.SelectedItem is BlockLinkModel)
                {
                    BlockLinkModel existingLink = (BlockLinkModel)this.SelectedItem;
                    if ((existingLink.SourcePort.Id == outputConnector.PortId && existingLink.Source == outputConnector.DataContext) ||
                        (existingLink.TargetPort.Id == inputConnector.PortId && existingLink.Target == inputConnector.DataContext))
                    {
                        replacedLinks.Add(existingLink);
                        page.GraphSource.RemoveLink(existingLink);
                    }
                }

                // Make sure the target has no existing connection.
                if (this.IsConnected(inputConnector))
                {
                    // The replaced link was removed before this check, so it is added back on
                    // every rejection path that follows.
                    replacedLinks.ForEach(l => page.GraphSource.AddLink(l));
                    return;
                }

                // Make sure the target is not a read operation block and the source is not connected to a read operation block.
                if (this.IsConnectedToOperationBlock(outputConnector))
                {
                    if (this.IsOperationBlock(inputConnector.DataContext as BlockModel))
                    {
                        replacedLinks.ForEach(l => page.GraphSource.AddLink(l));
                        return;
                    }
                }

                // Linking into a subroutine port on a subroutine page can change the page's output
                // type. An unset type (None) is adopted without asking; any other type is replaced
                // only if the user confirms.
                if (inputConnector.Type == PortType.Subroutine)
                {
                    SubroutinePage subPage = page as SubroutinePage;
                    if (subPage != null && subPage.OutputType != outputConnector.Type)
                    {
                        bool perform = subPage.OutputType == PortType.None;
                        if (!perform)
                        {
                            MessageBoxResult result =
                                await this.GetMainWindowViewModel().WaitForNotificationPopup(NotificationPopupType.AreYouSureToReplaceSubroutineOutputType);
                            perform = MessageBoxResult.Yes == result;
                        }

                        if (perform)
                        {
                            subPage.OutputType = outputConnector.Type;
                        }
                        else
                        {
                            replacedLinks.ForEach(l => page.GraphSource.AddLink(l));
                            return;
                        }
                    }
                }

                // Links the output block and port to the input block and port. Executing the
                // command runs redo, which removes any replaced link a second time before adding
                // the new one.
                BlockLinkModel blockLink = new BlockLinkModel((outputConnector.DataContext as BlockModel), (inputConnector.DataContext as BlockModel), outputConnector.PortId, inputConnector.PortId);
                Action<object> redoExecute = (x) =>
                {
                    replacedLinks.ForEach(l => page.GraphSource.RemoveLink(l));
                    page.GraphSource.AddLink(blockLink);
                };

                Action<object> undoExecute = (x) =>
                {
                    page.GraphSource.RemoveLink(blockLink);
                    replacedLinks.ForEach(l => page.GraphSource.AddLink(l));
                };

                StackConnectionCommand command = new StackConnectionCommand("addConnectionCommand", redoExecute,
                    undoExecute, null, blockLink);
                this.UndoRedoService.ExecuteCommand(command);
                // Midpoint adjustment is turned back on for the dragged connection, since it may
                // have been turned off while its midpoints were moved.
                BlockConnection manipulatedConnection = e.Connection as BlockConnection;
                if (manipulatedConnection != null)
                {
                    manipulatedConnection.ModifyMidPointEnabled = true;
                }
            }
        }

        /// <summary>
        /// Linear scan that keeps the first connector at the smallest distance. Ties keep the
        /// earlier one, and an empty collection returns null.
        /// </summary>
        private IConnector GetClosestConnector(
            ConnectorCollection connectors,
            Point currentPosition)
        {
            IConnector closestConnector = null;
            double closestDistance = double.MaxValue;

            foreach (var connector in connectors)
            {
                var distanceToConnector = Point.Subtract(connector.AbsolutePosition, currentPosition).Length;
                if (distanceToConnector < closestDistance)
                {
                    closestConnector = connector;
                    closestDistance = distanceToConnector;
                }
            }

            return closestConnector;
        }

        /// <summary>
        /// Asks the page for every block chained to the source block and tests whether the target
        /// block is among them.
        /// </summary>
        private bool InSameChain(BlockConnector sourceConnector, BlockConnector targetConnector)
        {
            BlockModel source = sourceConnector.DataContext as BlockModel;
            BlockModel target = targetConnector.DataContext as BlockModel;
            return this.GetDiagramPage().GetBlocksInChain(source).Contains(target);
        }

        /// <summary>
        /// Delegates to the page, which decides by block and port id whether that port already has
        /// a link.
        /// </summary>
        private bool IsConnected(BlockConnector connector)
        {
            BlockModel block = connector.DataContext as BlockModel;
            return this.GetDiagramPage().IsConnected(block, connector.PortId);
        }

        private bool IsConnectedToOperationBlock(BlockConnector connector)
        {
            BlockModel block = connector.DataContext as BlockModel;
            return this.GetDiagramPage().IsConnectedToOperationBlock(block, connector.PortId);
        }

        private bool IsOperationBlock(BlockModel block)
        {
            return this.GetDiagramPage().IsOperationBlock(block);
        }

        /// <summary>
        /// The comparison is lifted over nullable ints: without a ProgrammingViewModel, or with
        /// either value null, it yields false. So the limit is reached only when both values exist
        /// and NumConnections &gt;= MaxAllowedConnections.
        /// </summary>
        private bool IsConnectionLimitReached()
        {
            ProgrammingViewModel programmingVM = this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel;
            int? numConnections = programmingVM?.NumConnections;
            int? maxAllowed = programmingVM?.MaxAllowedConnections;
            return numConnections >= maxAllowed && numConnections.HasValue && maxAllowed.HasValue;
        }

        /// <summary>
        /// Set when PreviewDrag duplicates the selection and consumed by BlockDiagram_Drag, which
        /// clears it and pops one undo entry.
        /// </summary>
        private bool selectedItemsDuplicated;
        /// <summary>
        /// The block models selected at duplication time, merged into the connection fix-up once by
        /// BlockDiagram_Drag and then cleared.
        /// </summary>
        private List<BlockModel> originallySelectedItems;

        /// <summary>
        /// Delete selected items in a block diagram using the following code:
        /// Diagram.Delete();
        /// </summary>
        public override void Delete()
        {
            // Passing this diagram as sender makes ExecuteDelete honour AllowDelete, just as the
            // routed Delete command does.
            this.ExecuteDelete(this, null);
        }

        #region Redo and Undo

        /// <summary>
        /// Deletes the selected blocks, comments and links through a single undoable command.
        /// Blocks whose template BlockTabId is negative are skipped, and every link attached to a
        /// deleted block is removed with it.
        /// </summary>
        private void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            PageBase page = this.GetDiagramPage();
            BlockDiagram blockDiagram = sender as BlockDiagram;
            if (blockDiagram != null && !blockDiagram.AllowDelete)
            {
                return;
            }

            if (page?.GraphSource != null)
            {
                var nodes = new List<NodeViewModelBase>();
                var links = new List<BlockLinkModel>();

                List<int> lastBlockEventFired = new List<int>();

                this.SelectedItems.Where(b => b is BlockModel).ForEach(b =>
                    {
                        BlockModel block = b as BlockModel;
                        IEnumerable<BlockModel> selectedBlocks = this.SelectedItems.OfType<BlockModel>().Where(sb => sb.TemplateBlock.BlockId == block.TemplateBlock.BlockId);

                        // The blocks are collected together with the page links that start or end
                        // on them, so their removal and restoration happen in the same command.
                        if (block.TemplateBlock.BlockTabId >= 0)
                        {
                            nodes.Add(block);

                            links.AddRange(page.GraphSource.InternalLinks.Where(l => l.Source == b || l.Target == b));

                            // Fires when the number of blocks across all pages sharing this
                            // template's display name does not exceed the number of selected
                            // blocks with this BlockId. Example: two such blocks on different
                            // pages, both selected: 2 <= 2 fires. Without a view model the lifted
                            // comparison is false and nothing fires.
                            if ((this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel)?.Pages.Sum(p => p.GraphSource.Items.OfType<BlockModel>().Where(bm => bm.TemplateBlock.DisplayName == block.TemplateBlock.DisplayName).ToList().Count) <= selectedBlocks.Count() && !lastBlockEventFired.Contains(block.TemplateBlock.BlockId))
                            {
                                lastBlockEventFired.Add(block.TemplateBlock.BlockId);
                                EventHelper.FireEvent(this, this.LastBlockOfTypeDeleted, block);
                            }

                        }

                    }
                );

                // Selected comments are deleted as nodes and selected links as links, in addition
                // to the blocks' own links.
                this.SelectedItems.Where(c => c is CommentModel).ForEach(c =>
                    nodes.Add(c as NodeViewModelBase));

                this.SelectedItems.Where(c => c is BlockLinkModel).ForEach(c =>
                    links.Add(c as BlockLinkModel));

                // Links are removed before nodes on redo, and nodes are restored before links on
                // undo, so each link is added back only after its endpoint blocks exist.
                Action<object> redoExecute = (x) =>
                {
                    links.ForEach((l) => { page.GraphSource.RemoveLink(l); });
                    nodes.ForEach((b) => { page.GraphSource.RemoveItem(b); });
                };

                Action<object> undoExecute = (x) =>
                {
                    nodes.ForEach((b) => { page.GraphSource.AddNode(b); });
                    links.ForEach(l => { page.GraphSource.AddLink(l); });
                };

                StackDeleteCommand command = new StackDeleteCommand("removeCommand", redoExecute,
                    undoExecute, null, links, nodes);

                this.UndoRedoService.ExecuteCommand(command);
                this.Focus();
            }
        }


        /// <summary>
        /// Executes the command for undoing (delegated from ICommand.Execute)
        /// </summary>
        /// <param name="sender">the sender (RadDiagram)</param>
        /// <param name="e">the event arguments</param>
        private void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            // DraggedBlockModel is cleared before the AllowUndo check, so even a blocked undo ends
            // a block drag.
            BlockDiagram blockDiagram = sender as BlockDiagram;

            if (blockDiagram != null)
            {
                blockDiagram.DraggedBlockModel = null;

                if (!blockDiagram.AllowUndo)
                {
                    return;
                }
            }

            // Connections with midpoint adjustment enabled route automatically while the undo is
            // applied and are frozen again right after.
            this.Connections.OfType<BlockConnection>().ForEach(c =>
            {
                if (c.ModifyMidPointEnabled)
                {
                    c.Route = true;
                }
            });

            ProgrammingViewModel programmingVM = this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel;

            // The top command is read before Undo pops it, so the deleted nodes can be inspected
            // afterwards.
            ICommand command = this.UndoRedoService.UndoStack.FirstOrDefault();

            this.UndoRedoService.Undo();
            this.DraggedBlockModel = null;

            this.Connections.OfType<BlockConnection>().ForEach(c =>
            {
                if (c.ModifyMidPointEnabled)
                {
                    c.Route = false;
                }
            });

            // After undoing a delete, each restored block with an entry in SendToUndoStack gets
            // its AnalogOutputSelectedValue back, and the entry is removed.
            if (command is StackDeleteCommand && programmingVM != null)
            {
                foreach (NodeViewModelBase node in (command as StackDeleteCommand).Nodes)
                {
                    if (node is BlockModel)
                    {
                        BlockModel block = node as BlockModel;

                        KeyValuePair<int, AnalogOutputSelectValue> pair =
                            programmingVM.SendToUndoStack.FirstOrDefault(b => b.Key == block.TemplateBlock.BlockId);

                        // FirstOrDefault returns a pair with key 0 when no entry matches, so only
                        // entries with positive block ids are restored.
                        if (pair.Key > 0)
                        {
                            ((ICollection<KeyValuePair<int, AnalogOutputSelectValue>>)programmingVM.SendToUndoStack).Remove(pair);
                            block.TemplateBlock.AnalogOutputSelectedValue = pair.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executes the command for redoing (delegated from ICommand.Execute)
        /// </summary>
        /// <param name="sender">the sender (RadDiagram)</param>
        /// <param name="e">the event arguments</param>
        private void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirrors ExecuteUndo's routing toggle around Redo. A redone connection also gets a
            // drag cycle on its target shape.
            BlockDiagram blockDiagram = sender as BlockDiagram;
            if (blockDiagram != null && !blockDiagram.AllowRedo)
            {
                return;
            }

            ICommand command = this.UndoRedoService.RedoStack.FirstOrDefault();

            this.Connections.OfType<BlockConnection>().ForEach(c =>
            {
                if (c.ModifyMidPointEnabled)
                {
                    c.Route = true;
                }
            });

            this.UndoRedoService.Redo();
            this.DraggedBlockModel = null;

            this.Connections.OfType<BlockConnection>().ForEach(c =>
            {
                if (c.ModifyMidPointEnabled)
                {
                    c.Route = false;
                }
            });

            if (command is StackConnectionCommand)
            {
                StackConnectionCommand redoConnectionCommand = command as StackConnectionCommand;

                // Looks for the connection that shows the redone command's link. The drag cycle
                // runs only if it exists and has midpoint adjustment enabled.
                BlockConnection connection = this.Connections.OfType<BlockConnection>().FirstOrDefault(bc => bc.Content == redoConnectionCommand.TargetLink);

                if (connection != null && connection.ModifyMidPointEnabled)
                {
                    this.SelectedItem = connection.Target.Content as BlockModel;
                    // The target block is selected only for this drag cycle. It starts and
                    // completes at the target's current position with no move in between, and the
                    // selection is cleared afterwards.
                    IDraggingService service = this.ServiceLocator.GetService<IDraggingService>();
                    service.InitializeDrag(connection.Position);
                    service.StartDrag(new[] { connection.Target }, connection.Target.Position);
                    service.CompleteDrag();
                    this.SelectedItem = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Spaces the selected blocks evenly along X between the leftmost and rightmost, as one
        /// undoable command. The outer two stay fixed and the inner ones move, keeping their Y.
        /// </summary>
        private void DistributeHorizontally(object sender, EventArgs e)
        {
            List<BlockShape> allShapes = this.Shapes.OfType<BlockShape>().ToList();
            List<BlockModel> models = this.SelectedItems.OfType<BlockModel>().ToList();
            List<BlockShape> shapes = new List<BlockShape>();
            foreach (BlockShape shape in allShapes)
            {
                bool exists = false;
                // Membership is tested on the dispatcher thread, synchronously, through a captured
                // flag.
                this.Dispatcher.Invoke(() =>
                {
                    exists = models.Contains(shape.DataContext as BlockModel);
                });

                if (exists)
                {
                    shapes.Add(shape);
                }
            }

            // Can't distribute with only one or two shapes
            if (shapes.Count >= 3)
            {
                List<BlockShape> sortedList = shapes.OrderBy(a => a.Position.X).ToList();

                Dictionary<BlockShape, Point> existingPositions = new Dictionary<BlockShape, Point>();

                foreach (BlockShape sortedShape in sortedList)
                {
                    existingPositions.Add(sortedShape, sortedShape.Position);
                }

                double min = shapes.Min(a => a.Position.X);
                double max = shapes.Max(a => a.Position.X);

                // Example: four shapes at X = 0, 50, 70, 300 give a step of (300-0)/3 = 100, so
                // the two inner shapes move to X = 100 and 200.
                int itemsToDistribute = sortedList.Count - 2;

                // Undoable command 
                Action<object> redoExecute = (x) =>
                {
                    // Distribute the items (will be off by one at this point so adjust accordingly)
                    int index = 0;
                    foreach (BlockShape block in sortedList.Skip(1).Take(itemsToDistribute))
                    {
                        index++;
                        // Invoke is synchronous, so the lambda sees the index value from this
                        // iteration.
                        this.Dispatcher.Invoke(() => { block.Position = new Point(min + (index) * ((max - min) / (sortedList.Count - 1)), block.Position.Y); });
                    }
                };
                // Undo restores every shape, including the two ends, from positions saved before
                // the first execution.
                Action<object> undoExecute = (x) =>
                {
                    // Redistribute the items
                    foreach (KeyValuePair<BlockShape, Point> pair in existingPositions)
                    {
                        this.Dispatcher.Invoke(() => { pair.Key.Position = pair.Value; });
                    }
                };

                UndoableDelegateCommand distributeHorizontalCommand = new UndoableDelegateCommand("distributeHorizontalCommand", redoExecute, undoExecute, null);
                // ExecuteCommand runs the redo action and records the command, so one call both
                // distributes and makes it undoable.
                this.Dispatcher.Invoke(() => { this.UndoRedoService.ExecuteCommand(distributeHorizontalCommand); });
            }
        }

        /// <summary>
        /// Same algorithm as DistributeHorizontally on the Y axis, with X kept. Example: Y = 0, 10,
        /// 80, 90 become 0, 30, 60, 90.
        /// </summary>
        private void DistributeVertically(object sender, EventArgs e)
        {
            List<BlockShape> allShapes = this.Shapes.OfType<BlockShape>().ToList();
            List<BlockModel> models = this.SelectedItems.OfType<BlockModel>().ToList();
            List<BlockShape> shapes = new List<BlockShape>();
            foreach (BlockShape shape in allShapes)
            {
                bool exists = false;
                this.Dispatcher.Invoke(() =>
                {
                    exists = models.Contains(shape.DataContext as BlockModel);
                });

                if (exists)
                {
                    shapes.Add(shape);
                }
            }

            // Can't distribute with only one or two shapes
            if (shapes.Count >= 3)
            {
                List<BlockShape> sortedList = shapes.OrderBy(a => a.Position.Y).ToList();

                Dictionary<BlockShape, Point> existingPositions = new Dictionary<BlockShape, Point>();

                foreach (var sortedShape in sortedList)
                {
                    existingPositions.Add(sortedShape, sortedShape.Position);
                }

                double min = shapes.Min(a => a.Position.Y);
                double max = shapes.Max(a => a.Position.Y);

                // Undoable command 
                Action<object> redoExecute = (x) =>
                {
                    // Adjustment for proper distribution
                    int itemsToDistribute = sortedList.Count - 2;

                    // Distribute the items (will be off by one at this point so adjust accordingly)
                    int index = 0;
                    foreach (BlockShape block in sortedList.Skip(1).Take(itemsToDistribute))
                    {
                        index++;
                        this.Dispatcher.Invoke(() => { block.Position = new Point(block.Position.X, min + (index) * ((max - min) / (sortedList.Count - 1))); });
                    }
                };
                Action<object> undoExecute = (x) =>
                {
                    // Redistribute the items
                    foreach (KeyValuePair<BlockShape, Point> pair in existingPositions)
                    {
                        this.Dispatcher.Invoke(() => { pair.Key.Position = pair.Value; });
                    }
                };

                UndoableDelegateCommand distributeVerticalCommand = new UndoableDelegateCommand("distributeVerticalCommand", redoExecute, undoExecute, null);
                this.Dispatcher.Invoke(() => { this.UndoRedoService.ExecuteCommand(distributeVerticalCommand); });
            }
        }

        /// <summary>
        /// Null when the diagram has no ancestor Window or its DataContext is not a
        /// MainWindowViewModel. Callers use null-conditional calls, except the subroutine
        /// output-type prompt.
        /// </summary>
        private MainWindowViewModel GetMainWindowViewModel()
        {
            return this.ParentOfType<Window>()?.DataContext as MainWindowViewModel;
        }

        /// <summary>
        /// The page is the diagram's DataContext. Chain, connection and operation-block queries
        /// dereference it without a check.
        /// </summary>
        private PageBase GetDiagramPage()
        {
            return this.DataContext as PageBase;
        }

        /// <summary>
        /// Freezes routing on unselected connections of selected blocks, then recomputes the two
        /// menu flags and notifies both. Distribute needs at least three selected blocks, matching
        /// the minimum the distribute methods act on.
        /// </summary>
        private void BlockDiagram_SelectionChangedEvent(object sender, SelectionChangedEventArgs e)
        {
            System.Collections.Generic.List<BlockModel> blocks = this.SelectedItems.OfType<BlockModel>().ToList();
            foreach (BlockModel block in blocks)
            {
                this.Connections.Where(
                        c =>
                            !c.IsSelected &&
                            ((c.Content as BlockLinkModel)?.Source == block ||
                            (c.Content as BlockLinkModel)?.Target == block))
                        .ForEach(c => { c.Route = false; });
            }

            if (this.SelectedItems.OfType<BlockModel>().ToList().Count >= 3)
            {
                this.IsDistributeEnabled = true;
            }
            else
            {
                this.IsDistributeEnabled = false;
            }

            NotifyPropertyChanged.FireNotifyPropertyChanged(this, this.PropertyChanged, "IsDistributeEnabled");

            if (this.SelectedItems.Any())
            {
                this.IsDeleteEnabled = true;
            }
            else
            {
                this.IsDeleteEnabled = false;
            }

            NotifyPropertyChanged.FireNotifyPropertyChanged(this, this.PropertyChanged, "IsDeleteEnabled");
        }

        /// <summary>
        /// Ctrl takes priority over Shift, so Ctrl+Shift zooms. Either Ctrl key counts, unlike the
        /// duplication check in PreviewDrag.
        /// </summary>
        private MouseWheelAction GetMouseWheelAction()
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return MouseWheelAction.Zoom;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                return MouseWheelAction.HoritzontalScroll;
            }

            return MouseWheelAction.VerticalScroll;
        }
        
        /// <summary>
        /// Builds a set of diagram items for the given models, each block together with every
        /// connection touching it, and makes that set the whole selection. The HashSet keeps a
        /// connection shared by two selected blocks from being added twice.
        /// </summary>
        public void SelectBlocksAndAssociatedConnections(List<object> selectedItems)
        {
            SelectionService selectionService = this.ServiceLocator.GetService<ISelectionService<IDiagramItem>>() as SelectionService;

            HashSet<IDiagramItem> itemsToSelect = new HashSet<IDiagramItem>();

            foreach (object item in selectedItems)
            {
                BlockModel selectedBlockModel = item as BlockModel;
                BlockLinkModel selectedBlockLink = item as BlockLinkModel;
                CommentModel selectedCommentModel = item as CommentModel;
                if (selectedBlockModel != null)
                {
                    itemsToSelect.AddRange(
                        this.DiagramItems().Where(d =>
                        d.Content == selectedBlockModel ||
                        (d.Content is BlockLinkModel &&
                        ((d.Content as BlockLinkModel).Source == selectedBlockModel ||
                        (d.Content as BlockLinkModel).Target == selectedBlockModel))));
                }
                else if (selectedBlockLink != null)
                {
                    IDiagramItem foundItemToSelect =
                        this.DiagramItems().FirstOrDefault(d => d.Content as BlockLinkModel == selectedBlockLink);

                    if (foundItemToSelect != null)
                    {
                        itemsToSelect.Add(foundItemToSelect);
                    }
                }
                else if (selectedCommentModel != null)
                {
                    IDiagramItem foundItemToSelect =
                        this.DiagramItems().FirstOrDefault(d => d.Content as CommentModel == selectedCommentModel);

                    itemsToSelect.Add(foundItemToSelect);
                }  
            }

            selectionService?.SelectItems(itemsToSelect, false);
        }

        /// <summary>
        /// After the base handling, ends any connection drag by clearing startConnector and
        /// removing every connector highlight left from MouseMove or manipulation start.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (this.startConnector != null)
            {
                this.startConnector = null;

                this.Shapes.ForEach((IShape s) =>
                {
                    s.Connectors.Where((IConnector c) =>
                    {
                        BlockConnector connector = c as BlockConnector;
                        return connector != null && connector.Highlighted;
                    }).ForEach((IConnector c) =>
                    {
                        BlockConnector connector = c as BlockConnector;

                        if (connector != null)
                        {
                            connector.Highlighted = false;
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Copies through the diagram and has the session capture the clipboard text. The session
        /// then keeps the copied data that CustomPaste reads.
        /// </summary>
        public void CustomCopy()
        {
            this.Copy();

            ProgrammingViewModel programmingVM = this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel;
            programmingVM?.Session?.UpdateClipboardText();

            // Clear the clipboard so that the user doesn't paste it elsewhere.
            Clipboard.Clear();
        }

        /// <summary>
        /// Same as CustomCopy but cuts, so the selection is removed through the diagram's Cut.
        /// </summary>
        public void CustomCut()
        {
            this.Cut();

            ProgrammingViewModel programmingVM = this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel;
            programmingVM?.Session?.UpdateClipboardText();

            // Clear the clipboard so that the user doesn't paste it elsewhere.
            Clipboard.Clear();
        }

        /// <summary>
        /// Puts the session's stored XML on the system clipboard just before the diagram's Paste
        /// and clears it right after. Nothing happens when the session has no data or only
        /// whitespace.
        /// </summary>
        public void CustomPaste()
        {
            ProgrammingViewModel programmingVM = this.ParentOfType<UserControl>()?.DataContext as ProgrammingViewModel;
            string xml = programmingVM?.Session?.ClipboardData;

            if (!string.IsNullOrWhiteSpace(xml))
            {
                Clipboard.SetDataObject(xml);

                Paste();

                // Clear the clipboard so that the user doesn't paste it elsewhere.
                Clipboard.Clear();
            }
        }

        #endregion
    }
}
