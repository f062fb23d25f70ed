// Stand-in for Telerik UI for WPF (the diagram control), written from the calls FenriRix makes.
// RadDiagram shows the nodes and links of its GraphSource as shapes and connections on a canvas
// it pans and zooms, and lets the user select, move and connect them, draw with its tools, copy,
// paste, delete, undo and redo. Save/Load and Copy/Paste write the items as XML through the graph
// source's SerializationInfo. It draws its own surface: a control template set on it is not used.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using Telerik.Windows.Automation.Peers;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>The diagram's tools, as RadDiagram.ActiveTool selects them.</summary>
    public enum MouseTool
    {
        PointerTool,
        PanTool,
        TextTool
    }

    public class RadDiagram : Control, IGraphInternal
    {
        public static readonly DependencyProperty GraphSourceProperty = DependencyProperty.Register(
            "GraphSource", typeof(object), typeof(RadDiagram),
            new PropertyMetadata(null, (d, e) => ((RadDiagram)d).OnGraphSourceChanged(e.OldValue as IDiagramGraphSource, e.NewValue as IDiagramGraphSource)));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadDiagram),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDiagram)d).OnSelectedItemChanged(e.NewValue)));

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(double), typeof(RadDiagram),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDiagram)d).UpdateViewTransform()));

        public static readonly DependencyProperty IsSnapToItemsEnabledProperty = DependencyProperty.Register(
            "IsSnapToItemsEnabled", typeof(bool), typeof(RadDiagram), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowDeleteProperty = DependencyProperty.Register(
            "AllowDelete", typeof(bool), typeof(RadDiagram), new PropertyMetadata(true));

        public static readonly DependencyProperty ActiveToolProperty = DependencyProperty.Register(
            "ActiveTool", typeof(MouseTool), typeof(RadDiagram),
            new FrameworkPropertyMetadata(MouseTool.PointerTool, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDiagram)d).OnActiveToolChanged((MouseTool)e.NewValue)));

        private const double DragThreshold = 3;
        private const double EditPointRadius = 6;
        private const double ConnectionHitDistance = 4;

        private readonly Border surface = new Border { Background = Brushes.Transparent, ClipToBounds = true };
        private readonly Canvas host = new Canvas();
        private readonly ScaleTransform scale = new ScaleTransform();
        private readonly TranslateTransform pan = new TranslateTransform();
        private readonly Rectangle rubberBand = new Rectangle { Stroke = SystemColors.HighlightBrush, Fill = new SolidColorBrush(Color.FromArgb(30, 0, 120, 215)), Visibility = Visibility.Collapsed };
        private readonly List<RadDiagramShapeBase> shapes = new List<RadDiagramShapeBase>();
        private readonly List<RadDiagramConnection> connections = new List<RadDiagramConnection>();
        private readonly Dictionary<object, RadDiagramShapeBase> shapeByItem = new Dictionary<object, RadDiagramShapeBase>();
        private readonly Dictionary<object, RadDiagramConnection> connectionByItem = new Dictionary<object, RadDiagramConnection>();
        private readonly Dictionary<object, IShape> pendingContainers = new Dictionary<object, IShape>();
        private readonly Dictionary<RadDiagramShapeBase, string> shapeIds = new Dictionary<RadDiagramShapeBase, string>();
        private List<object> lastSelection = new List<object>();
        private bool syncingSelection;
        private IDiagramGraphSource graphSource;

        private enum Gesture { None, Tool, Pressed, DragShapes, Connect, EditPoint, RubberBand }

        private Gesture gesture;
        private Point pressPoint;
        private List<IShape> draggedShapes;
        private Dictionary<IShape, Point> positionsBeforeDrag;
        private RadDiagramConnection drawnConnection;
        private RadDiagramConnection editedConnection;
        private IConnectionEditPoint editedPoint;
        private IConnector activeConnector;

        static RadDiagram()
        {
            RegisterClassCommand(DiagramCommands.Copy, d => d.Copy());
            RegisterClassCommand(DiagramCommands.Paste, d => d.Paste());
            RegisterClassCommand(DiagramCommands.Delete, d => d.Delete());
            RegisterClassCommand(DiagramCommands.Undo, d => d.UndoRedoService.Undo());
            RegisterClassCommand(DiagramCommands.Redo, d => d.UndoRedoService.Redo());
            FocusableProperty.OverrideMetadata(typeof(RadDiagram), new FrameworkPropertyMetadata(true));
        }

        public RadDiagram()
        {
            this.host.RenderTransform = new TransformGroup { Children = { this.scale, this.pan } };
            this.host.Children.Add(this.rubberBand);
            Panel.SetZIndex(this.rubberBand, 3);
            this.surface.Child = this.host;
            this.surface.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { Source = this, TargetNullValue = Brushes.Transparent });
            this.AddVisualChild(this.surface);

            this.ServiceLocator = new ServiceLocator();
            this.ServiceLocator.Register<IUndoRedoService>(new UndoRedoService());
            this.ServiceLocator.Register<IRoutingService>(new RoutingService(this) { Router = new AStarRouter(this), FreeRouter = new AStarRouter(this) });
            ToolService toolService = new ToolService(this);
            toolService.ActiveToolChanged += (s, e) => this.ActiveTool = ToMouseTool(toolService.ActiveTool);
            this.ServiceLocator.Register<IToolService>(toolService);
            this.ServiceLocator.Register<ISelectionService<IDiagramItem>>(new SelectionService(this));
            this.ServiceLocator.Register<ISnappingService>(new SnappingService());
            this.ServiceLocator.Register<IDraggingService>(new DraggingService(this));
        }

        public event EventHandler<DragRoutedEventArgs> PreviewDrag;

        public event EventHandler<DragRoutedEventArgs> Drag;

        public event EventHandler<ManipulationRoutedEventArgs> ConnectionManipulationStarted;

        public event EventHandler<ManipulationRoutedEventArgs> ConnectionManipulationCompleted;

        public event EventHandler<ConnectorActivationChangedEventArgs> ConnectorActivationChanged;

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler<DiagramZoomEventArgs> PreviewZoom;

        public event EventHandler<DiagramItemsChangedEventArgs> ItemsChanged;

        /// <summary>The nodes and links shown (an ObservableGraphSourceBase).</summary>
        public object GraphSource
        {
            get { return this.GetValue(GraphSourceProperty); }
            set { this.SetValue(GraphSourceProperty, value); }
        }

        /// <summary>The first selected item (a node or link), or null.</summary>
        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        public double Zoom
        {
            get { return (double)this.GetValue(ZoomProperty); }
            set { this.SetValue(ZoomProperty, value); }
        }

        public bool IsSnapToItemsEnabled
        {
            get { return (bool)this.GetValue(IsSnapToItemsEnabledProperty); }
            set { this.SetValue(IsSnapToItemsEnabledProperty, value); }
        }

        public bool AllowDelete
        {
            get { return (bool)this.GetValue(AllowDeleteProperty); }
            set { this.SetValue(AllowDeleteProperty, value); }
        }

        public MouseTool ActiveTool
        {
            get { return (MouseTool)this.GetValue(ActiveToolProperty); }
            set { this.SetValue(ActiveToolProperty, value); }
        }

        public ServiceLocator ServiceLocator { get; private set; }

        public IUndoRedoService UndoRedoService
        {
            get { return this.ServiceLocator.GetService<IUndoRedoService>(); }
        }

        public IRoutingService RoutingService
        {
            get { return this.ServiceLocator.GetService<IRoutingService>(); }
        }

        public IEnumerable<IShape> Shapes
        {
            get { return this.shapes.Cast<IShape>().ToList(); }
        }

        public IEnumerable<IConnection> Connections
        {
            get { return this.connections.Cast<IConnection>().ToList(); }
        }

        /// <summary>The items (nodes and links) of the selected shapes and connections.</summary>
        public IEnumerable<object> SelectedItems
        {
            get { return this.DiagramItemsInternal.Where(i => i.IsSelected).Select(i => i.Content).Where(c => c != null).ToList(); }
        }

        internal IEnumerable<IDiagramItem> DiagramItemsInternal
        {
            get { return this.shapes.Cast<IDiagramItem>().Concat(this.connections).ToList(); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.surface;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this.surface.Measure(constraint);
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.surface.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return AutomationManager.AutomationMode == AutomationMode.Disabled ? null : base.OnCreateAutomationPeer();
        }

        #region Containers

        protected virtual bool IsItemItsOwnShapeContainerOverride(object item)
        {
            return item is IShape;
        }

        protected virtual IShape GetShapeContainerForItemOverride(object item)
        {
            return new RadDiagramShapeBase();
        }

        protected virtual IConnection GetConnectionContainerForItemOverride(object item)
        {
            return new RadDiagramConnection();
        }

        private void OnGraphSourceChanged(IDiagramGraphSource oldSource, IDiagramGraphSource newSource)
        {
            if (oldSource != null)
            {
                oldSource.ItemsChanged.CollectionChanged -= this.OnSourceItemsChanged;
                oldSource.LinksChanged.CollectionChanged -= this.OnSourceLinksChanged;
            }

            this.graphSource = newSource;
            this.RebuildContainers();
            if (newSource != null)
            {
                newSource.ItemsChanged.CollectionChanged += this.OnSourceItemsChanged;
                newSource.LinksChanged.CollectionChanged += this.OnSourceLinksChanged;
            }
        }

        private void RebuildContainers()
        {
            List<object> old = this.shapeByItem.Keys.Concat(this.connectionByItem.Keys).ToList();
            foreach (object link in this.connectionByItem.Keys.ToList())
            {
                this.RemoveLinkContainer(link);
            }

            foreach (object item in this.shapeByItem.Keys.ToList())
            {
                this.RemoveItemContainer(item);
            }

            List<object> added = new List<object>();
            if (this.graphSource != null)
            {
                foreach (object item in this.graphSource.Items)
                {
                    this.AddItemContainer(item);
                    added.Add(item);
                }

                foreach (object link in this.graphSource.Links)
                {
                    this.AddLinkContainer(link);
                    added.Add(link);
                }
            }

            this.SyncSelection();
            this.ItemsChanged?.Invoke(this, new DiagramItemsChangedEventArgs(added, old));
        }

        private void OnSourceItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.RebuildContainers();
                return;
            }

            List<object> oldItems = (e.OldItems ?? new object[0]).Cast<object>().ToList();
            List<object> newItems = (e.NewItems ?? new object[0]).Cast<object>().ToList();
            oldItems.ForEach(this.RemoveItemContainer);
            newItems.ForEach(this.AddItemContainer);
            this.SyncSelection();
            this.ItemsChanged?.Invoke(this, new DiagramItemsChangedEventArgs(newItems, oldItems));
        }

        private void OnSourceLinksChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.RebuildContainers();
                return;
            }

            List<object> oldLinks = (e.OldItems ?? new object[0]).Cast<object>().ToList();
            List<object> newLinks = (e.NewItems ?? new object[0]).Cast<object>().ToList();
            oldLinks.ForEach(this.RemoveLinkContainer);
            newLinks.ForEach(this.AddLinkContainer);
            this.SyncSelection();
            this.ItemsChanged?.Invoke(this, new DiagramItemsChangedEventArgs(newLinks, oldLinks));
        }

        private void AddItemContainer(object item)
        {
            if (item == null || this.shapeByItem.ContainsKey(item))
            {
                return;
            }

            IShape container;
            if (this.pendingContainers.TryGetValue(item, out container))
            {
                this.pendingContainers.Remove(item);
            }
            else
            {
                container = this.IsItemItsOwnShapeContainerOverride(item) ? item as IShape : this.GetShapeContainerForItemOverride(item);
            }

            RadDiagramShapeBase shape = container as RadDiagramShapeBase;
            if (shape == null)
            {
                return;
            }

            if (!ReferenceEquals(shape, item))
            {
                shape.DataContext = item;
                shape.Content = item;
            }

            ItemViewModelBase viewModel = item as ItemViewModelBase;
            if (viewModel != null)
            {
                shape.Position = viewModel.Position;
                viewModel.PropertyChanged += this.OnItemPropertyChanged;
            }

            this.shapeByItem[item] = shape;
            this.AddShapeVisual(shape);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RadDiagramShapeBase shape;
            if (e.PropertyName == "Position" && this.shapeByItem.TryGetValue(sender, out shape))
            {
                shape.Position = ((ItemViewModelBase)sender).Position;
            }
        }

        private void AddShapeVisual(RadDiagramShapeBase shape)
        {
            shape.Diagram = this;
            this.shapes.Add(shape);
            this.shapeIds[shape] = Guid.NewGuid().ToString();
            Canvas.SetLeft(shape, shape.Position.X);
            Canvas.SetTop(shape, shape.Position.Y);
            Panel.SetZIndex(shape, 1);
            this.host.Children.Add(shape);
            this.OnConnectorsChanged(shape);
        }

        private void RemoveItemContainer(object item)
        {
            RadDiagramShapeBase shape;
            if (item == null || !this.shapeByItem.TryGetValue(item, out shape))
            {
                return;
            }

            this.shapeByItem.Remove(item);
            ItemViewModelBase viewModel = item as ItemViewModelBase;
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= this.OnItemPropertyChanged;
            }

            this.RemoveShapeVisual(shape);
        }

        private void RemoveShapeVisual(RadDiagramShapeBase shape)
        {
            foreach (RadDiagramConnection connection in this.connections.Where(c => c.Source == shape || c.Target == shape).ToList())
            {
                this.RemoveConnectionVisual(connection);
            }

            foreach (UIElement connector in shape.Connectors.OfType<UIElement>())
            {
                this.host.Children.Remove(connector);
            }

            this.shapes.Remove(shape);
            this.shapeIds.Remove(shape);
            this.host.Children.Remove(shape);
            shape.Diagram = null;
        }

        private void AddLinkContainer(object link)
        {
            ILink ends = link as ILink;
            if (ends == null || this.connectionByItem.ContainsKey(link))
            {
                return;
            }

            RadDiagramConnection connection = this.GetConnectionContainerForItemOverride(link) as RadDiagramConnection;
            if (connection == null)
            {
                return;
            }

            connection.DataContext = link;
            connection.Content = link;
            connection.Source = ends.Source == null ? null : this.ShapeFor(ends.Source);
            connection.Target = ends.Target == null ? null : this.ShapeFor(ends.Target);
            this.connectionByItem[link] = connection;
            this.AddConnectionVisual(connection);
        }

        private void AddConnectionVisual(RadDiagramConnection connection)
        {
            connection.Diagram = this;
            this.connections.Add(connection);
            Panel.SetZIndex(connection, 0);
            this.host.Children.Add(connection);
            connection.UpdateGeometry();
        }

        private void RemoveLinkContainer(object link)
        {
            RadDiagramConnection connection;
            if (link != null && this.connectionByItem.TryGetValue(link, out connection))
            {
                this.connectionByItem.Remove(link);
                this.RemoveConnectionVisual(connection);
            }
        }

        private void RemoveConnectionVisual(RadDiagramConnection connection)
        {
            this.connections.Remove(connection);
            this.host.Children.Remove(connection);
            connection.Diagram = null;
        }

        private IShape ShapeFor(object item)
        {
            RadDiagramShapeBase shape;
            return this.shapeByItem.TryGetValue(item, out shape) ? shape : item as IShape;
        }

        internal void OnShapeChanged(RadDiagramShapeBase shape)
        {
            this.OnConnectorsChanged(shape);
            this.UpdateConnectionsOf(new[] { shape });
        }

        internal void OnConnectorsChanged(RadDiagramShapeBase shape)
        {
            if (!this.shapes.Contains(shape))
            {
                return;
            }

            foreach (RadDiagramConnector connector in shape.Connectors.OfType<RadDiagramConnector>())
            {
                if (connector.Parent == null && VisualTreeHelper.GetParent(connector) == null)
                {
                    Panel.SetZIndex(connector, 2);
                    this.host.Children.Add(connector);
                }

                Point at = connector.AbsolutePosition;
                Canvas.SetLeft(connector, at.X - (connector.Width / 2));
                Canvas.SetTop(connector, at.Y - (connector.Height / 2));
            }

            foreach (RadDiagramConnector stale in this.host.Children.OfType<RadDiagramConnector>().Where(c => c.Shape == shape && !shape.Connectors.Contains(c)).ToList())
            {
                this.host.Children.Remove(stale);
            }
        }

        internal void UpdateConnectionsOf(IEnumerable<IShape> movedShapes)
        {
            HashSet<IShape> moved = new HashSet<IShape>(movedShapes);
            foreach (RadDiagramConnection connection in this.connections.Where(c => moved.Contains(c.Source) || moved.Contains(c.Target)).ToList())
            {
                connection.UpdateGeometry();
            }
        }

        #endregion

        #region Selection

        private void OnSelectedItemChanged(object item)
        {
            if (this.syncingSelection)
            {
                return;
            }

            IDiagramItem container = item == null ? null : (IDiagramItem)this.ShapeFor(item) ?? this.ConnectionFor(item);
            this.SelectContainers(container == null ? new IDiagramItem[0] : new[] { container }, false, true);
        }

        private IDiagramItem ConnectionFor(object item)
        {
            RadDiagramConnection connection;
            return this.connectionByItem.TryGetValue(item, out connection) ? connection : item as IConnection;
        }

        internal void SelectContainers(IEnumerable<IDiagramItem> items, bool addToExistingSelection, bool raiseEvent)
        {
            List<IDiagramItem> chosen = (items ?? Enumerable.Empty<IDiagramItem>()).Where(i => i != null).ToList();
            if (!addToExistingSelection)
            {
                foreach (IDiagramItem item in this.DiagramItemsInternal.Where(i => i.IsSelected && !chosen.Contains(i)))
                {
                    item.IsSelected = false;
                }
            }

            foreach (IDiagramItem item in chosen)
            {
                item.IsSelected = true;
            }

            this.SyncSelection(raiseEvent);
        }

        private void SyncSelection(bool raiseEvent = true)
        {
            List<object> selection = this.SelectedItems.ToList();
            List<object> added = selection.Except(this.lastSelection).ToList();
            List<object> removed = this.lastSelection.Except(selection).ToList();
            this.lastSelection = selection;

            this.syncingSelection = true;
            try
            {
                this.SelectedItem = selection.FirstOrDefault();
            }
            finally
            {
                this.syncingSelection = false;
            }

            if (raiseEvent && (added.Count > 0 || removed.Count > 0))
            {
                this.SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
            }
        }

        public void DeselectAll()
        {
            this.SelectContainers(new IDiagramItem[0], false, true);
        }

        #endregion

        #region Editing

        /// <summary>Adds a shape (or an item, which gets its own shape); with a graph source the shape's node goes into the source.</summary>
        public IShape AddShape(object shape, Point? position = null, bool? useUndo = null)
        {
            IShape newShape = shape as IShape;
            if (newShape != null && position.HasValue)
            {
                newShape.Position = position.Value;
            }

            if (this.graphSource == null)
            {
                RadDiagramShapeBase visual = newShape as RadDiagramShapeBase;
                if (visual != null && !this.shapes.Contains(visual))
                {
                    this.AddShapeVisual(visual);
                }

                return newShape;
            }

            object node = newShape == null ? shape : this.graphSource.CreateNodeFor(newShape);
            if (node == null)
            {
                return null;
            }

            if (newShape != null)
            {
                this.pendingContainers[node] = newShape;
            }

            this.RunEdit("Add shape", x => this.graphSource.AddNodeObject(node, false), x => this.RemoveNodeWithLinks(node), useUndo != false);
            this.pendingContainers.Remove(node);
            return this.ShapeFor(node);
        }

        /// <summary>Removes a shape with its connections; with a graph source, its node and links leave the source.</summary>
        public void RemoveShape(IShape shape, bool? useUndo = null)
        {
            object node = this.shapeByItem.FirstOrDefault(p => p.Value == shape).Key;
            if (this.graphSource == null || node == null)
            {
                RadDiagramShapeBase visual = shape as RadDiagramShapeBase;
                if (visual != null && this.shapes.Contains(visual))
                {
                    this.RemoveShapeVisual(visual);
                }

                return;
            }

            List<object> links = this.graphSource.Links.Where(l => l.Source == node || l.Target == node).Cast<object>().ToList();
            this.RunEdit(
                "Remove shape",
                x => this.RemoveNodeWithLinks(node),
                x =>
                {
                    this.graphSource.AddNodeObject(node, false);
                    links.ForEach(l => this.graphSource.AddLinkObject(l, false));
                },
                useUndo != false);
        }

        /// <summary>Removes the selected items (and the links of removed nodes) from the graph source, undoably.</summary>
        public virtual void Delete()
        {
            if (!this.AllowDelete || this.graphSource == null)
            {
                return;
            }

            List<object> nodes = this.shapes.Where(s => s.IsSelected).Select(s => this.shapeByItem.FirstOrDefault(p => p.Value == s).Key).Where(n => n != null).ToList();
            List<object> links = this.graphSource.Links.Where(l => nodes.Contains(l.Source) || nodes.Contains(l.Target)).Cast<object>()
                .Union(this.connections.Where(c => c.IsSelected).Select(c => c.Content).Where(c => c != null)).ToList();
            if (nodes.Count == 0 && links.Count == 0)
            {
                return;
            }

            this.RunEdit(
                "Delete",
                x =>
                {
                    links.ForEach(this.graphSource.RemoveLinkObject);
                    nodes.ForEach(this.graphSource.RemoveNodeObject);
                },
                x =>
                {
                    nodes.ForEach(n => this.graphSource.AddNodeObject(n, false));
                    links.ForEach(l => this.graphSource.AddLinkObject(l, false));
                },
                true);
        }

        /// <summary>Puts the selected shapes and the connections between them on the clipboard, as diagram XML.</summary>
        public void Copy()
        {
            List<RadDiagramShapeBase> selectedShapes = this.shapes.Where(s => s.IsSelected).ToList();
            if (selectedShapes.Count == 0)
            {
                return;
            }

            List<RadDiagramConnection> inner = this.connections.Where(c => selectedShapes.Contains(c.Source) && selectedShapes.Contains(c.Target)).ToList();
            Clipboard.SetText(this.Serialize(selectedShapes, inner).ToString());
        }

        public void Cut()
        {
            this.Copy();
            this.Delete();
        }

        /// <summary>Adds the items of the diagram XML on the clipboard, offset a little, undoably, and selects them.</summary>
        public void Paste()
        {
            XElement root = ParseDiagram(Clipboard.ContainsText() ? Clipboard.GetText() : null);
            if (root == null || this.graphSource == null || !this.graphSource.CanSerialize)
            {
                return;
            }

            List<object> nodes = null;
            List<object> links = null;
            this.RunEdit(
                "Paste",
                x =>
                {
                    if (nodes == null)
                    {
                        this.Deserialize(root, false, new Vector(20, 20), out nodes, out links);
                    }
                    else
                    {
                        nodes.ForEach(n => this.graphSource.AddNodeObject(n, false));
                        links.ForEach(l => this.graphSource.AddLinkObject(l, false));
                    }
                },
                x =>
                {
                    links.ForEach(this.graphSource.RemoveLinkObject);
                    nodes.ForEach(this.graphSource.RemoveNodeObject);
                },
                true);
            this.SelectContainers(nodes.Select(n => (IDiagramItem)this.ShapeFor(n)).Concat(links.Select(this.ConnectionFor)), false, true);
        }

        /// <summary>The diagram as XML: each shape and connection with what the graph source writes for its node or link.</summary>
        public string Save()
        {
            return this.Serialize(this.shapes, this.connections).ToString();
        }

        /// <summary>Replaces the graph source's nodes and links with those of the XML Save wrote; nodes keep their saved values.</summary>
        public void Load(string serializedDiagram)
        {
            XElement root = ParseDiagram(serializedDiagram);
            if (root == null || this.graphSource == null || !this.graphSource.CanSerialize)
            {
                return;
            }

            foreach (object link in this.graphSource.Links.Cast<object>().ToList())
            {
                this.graphSource.RemoveLinkObject(link);
            }

            foreach (object node in this.graphSource.Items.Cast<object>().ToList())
            {
                this.graphSource.RemoveNodeObject(node);
            }

            List<object> nodes;
            List<object> links;
            this.Deserialize(root, true, new Vector(), out nodes, out links);
        }

        private void RunEdit(string name, Action<object> execute, Action<object> undo, bool useUndo)
        {
            if (useUndo)
            {
                this.UndoRedoService.ExecuteCommand(new UndoableDelegateCommand(name, execute, undo));
            }
            else
            {
                execute(null);
            }
        }

        private void RemoveNodeWithLinks(object node)
        {
            foreach (object link in this.graphSource.Links.Where(l => l.Source == node || l.Target == node).Cast<object>().ToList())
            {
                this.graphSource.RemoveLinkObject(link);
            }

            this.graphSource.RemoveNodeObject(node);
        }

        #endregion

        #region Serialization

        private XElement Serialize(IEnumerable<RadDiagramShapeBase> shapesToWrite, IEnumerable<RadDiagramConnection> connectionsToWrite)
        {
            XElement shapesElement = new XElement("Shapes");
            foreach (RadDiagramShapeBase shape in shapesToWrite)
            {
                SerializationInfo info = new SerializationInfo();
                info["Id"] = this.shapeIds[shape];
                info["Type"] = shape.GetType().AssemblyQualifiedName;
                info["Position"] = FormatPoint(shape.Position);
                object node = this.shapeByItem.FirstOrDefault(p => p.Value == shape).Key;
                if (node != null && this.graphSource != null)
                {
                    this.graphSource.SerializeNodeObject(node, info);
                }

                shapesElement.Add(ToElement(shape.GetType().Name, info));
            }

            XElement connectionsElement = new XElement("Connections");
            foreach (RadDiagramConnection connection in connectionsToWrite)
            {
                RadDiagramShapeBase source = connection.Source as RadDiagramShapeBase;
                RadDiagramShapeBase target = connection.Target as RadDiagramShapeBase;
                if (source == null || target == null || !this.shapeIds.ContainsKey(source) || !this.shapeIds.ContainsKey(target))
                {
                    continue;
                }

                SerializationInfo info = new SerializationInfo();
                info["Id"] = Guid.NewGuid().ToString();
                info["Type"] = connection.GetType().AssemblyQualifiedName;
                info["Source"] = this.shapeIds[source];
                info["Target"] = this.shapeIds[target];
                info["SourceConnectorName"] = connection.SourceConnectorResult?.Name;
                info["TargetConnectorName"] = connection.TargetConnectorResult?.Name;
                info["Route"] = connection.Route;
                info["ConnectionPoints"] = string.Join(" ", connection.ConnectionPoints.Select(FormatPoint));
                if (connection.Content != null && this.graphSource != null)
                {
                    this.graphSource.SerializeLinkObject(connection.Content, info);
                }

                connectionsElement.Add(ToElement(connection.GetType().Name, info));
            }

            return new XElement("RadDiagram", shapesElement, connectionsElement);
        }

        private void Deserialize(XElement root, bool restore, Vector offset, out List<object> nodes, out List<object> links)
        {
            nodes = new List<object>();
            links = new List<object>();
            this.graphSource.BeginDeserialize();
            Dictionary<string, IShape> shapesById = new Dictionary<string, IShape>();
            foreach (XElement element in root.Elements("Shapes").Elements())
            {
                SerializationInfo info = ToInfo(element);
                IShape shape = Create<IShape>((string)info["Type"]) ?? new RadDiagramShapeBase();
                shape.Position = ParsePoint((string)info["Position"]) + offset;
                object node = this.graphSource.DeserializeNodeObject(shape, info);
                if (node == null)
                {
                    continue;
                }

                ItemViewModelBase viewModel = node as ItemViewModelBase;
                if (viewModel != null)
                {
                    viewModel.Position = shape.Position;
                }

                this.pendingContainers[node] = shape;
                this.graphSource.AddNodeObject(node, restore);
                this.pendingContainers.Remove(node);
                shapesById[(string)info["Id"] ?? string.Empty] = this.ShapeFor(node);
                nodes.Add(node);
            }

            foreach (XElement element in root.Elements("Connections").Elements())
            {
                SerializationInfo info = ToInfo(element);
                IShape source;
                IShape target;
                if (!shapesById.TryGetValue((string)info["Source"] ?? string.Empty, out source) || !shapesById.TryGetValue((string)info["Target"] ?? string.Empty, out target))
                {
                    continue;
                }

                RadDiagramConnection probe = Create<RadDiagramConnection>((string)info["Type"]) ?? new RadDiagramConnection();
                probe.Source = source;
                probe.Target = target;
                probe.SourceConnectorPosition = (string)info["SourceConnectorName"];
                probe.TargetConnectorPosition = (string)info["TargetConnectorName"];
                object link = this.graphSource.DeserializeLinkObject(probe, info);
                if (link == null)
                {
                    continue;
                }

                this.graphSource.AddLinkObject(link, restore);
                links.Add(link);
                RadDiagramConnection connection;
                if (this.connectionByItem.TryGetValue(link, out connection))
                {
                    string points = (string)info["ConnectionPoints"];
                    if (string.Equals((string)info["Route"], "False", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(points))
                    {
                        connection.Route = false;
                        connection.ConnectionPoints.Clear();
                        foreach (string point in points.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            connection.ConnectionPoints.Add(ParsePoint(point) + offset);
                        }

                        connection.UpdateGeometry();
                    }
                }
            }
        }

        private static XElement ParseDiagram(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }

            try
            {
                XElement root = XElement.Parse(xml);
                return root.Name == "RadDiagram" ? root : root.Descendants("RadDiagram").FirstOrDefault();
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private static XElement ToElement(string name, SerializationInfo info)
        {
            XElement element = new XElement(name);
            foreach (string key in info.Keys)
            {
                IFormattable formattable = info[key] as IFormattable;
                element.SetAttributeValue(key, formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : info[key].ToString());
            }

            return element;
        }

        private static SerializationInfo ToInfo(XElement element)
        {
            SerializationInfo info = new SerializationInfo();
            foreach (XAttribute attribute in element.Attributes())
            {
                info[attribute.Name.LocalName] = attribute.Value;
            }

            return info;
        }

        private static T Create<T>(string typeName) where T : class
        {
            Type type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName, false);
            if (type == null && !string.IsNullOrEmpty(typeName))
            {
                string shortName = typeName.Split(',')[0].Trim();
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(shortName, false)).FirstOrDefault(t => t != null);
            }

            return type != null && typeof(T).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null ? (T)Activator.CreateInstance(type) : null;
        }

        private static string FormatPoint(Point point)
        {
            return point.X.ToString("R", CultureInfo.InvariantCulture) + ";" + point.Y.ToString("R", CultureInfo.InvariantCulture);
        }

        private static Point ParsePoint(string text)
        {
            string[] parts = (text ?? string.Empty).Split(';');
            double x;
            double y;
            return parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                ? new Point(x, y)
                : new Point();
        }

        #endregion

        #region View

        /// <summary>Moves the view by the given amounts (screen units).</summary>
        public void Scroll(double horizontalOffset, double verticalOffset)
        {
            this.pan.X += horizontalOffset;
            this.pan.Y += verticalOffset;
        }

        /// <summary>Zooms to the given level and centres the item's shape or connection in the view.</summary>
        public void BringIntoView(object item, double zoom, bool animate)
        {
            IDiagramItem container = item == null ? null : (IDiagramItem)this.ShapeFor(item) ?? this.ConnectionFor(item);
            if (container == null)
            {
                return;
            }

            this.Zoom = zoom;
            Rect bounds = container is IShape ? ((IShape)container).Bounds : new Rect(container.Position, new Size());
            this.pan.X = (this.ActualWidth / 2) - ((bounds.X + (bounds.Width / 2)) * zoom);
            this.pan.Y = (this.ActualHeight / 2) - ((bounds.Y + (bounds.Height / 2)) * zoom);
        }

        /// <summary>The bounds of every shape and connection, in diagram coordinates (an empty diagram gives a zero rectangle).</summary>
        public Rect CalculateEnclosingBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (RadDiagramShapeBase shape in this.shapes)
            {
                bounds.Union(shape.Bounds);
            }

            foreach (Point point in this.connections.SelectMany(c => c.AllPoints()))
            {
                bounds.Union(point);
            }

            return bounds.IsEmpty ? new Rect() : bounds;
        }

        /// <summary>Renders the given part of the diagram (all of it by default) with a margin and background and writes it with the encoder.</summary>
        public void ExportToImage(Stream stream, BitmapEncoder encoder, Rect? enclosingBounds = null, Size? returnImageSize = null, Brush backgroundBrush = null, Thickness margin = default(Thickness), double dpi = 96)
        {
            Rect bounds = enclosingBounds ?? this.CalculateEnclosingBounds();
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            Size size = new Size(bounds.Width + margin.Left + margin.Right, bounds.Height + margin.Top + margin.Bottom);
            double scaleX = 1;
            double scaleY = 1;
            if (returnImageSize.HasValue && returnImageSize.Value.Width > 0 && returnImageSize.Value.Height > 0)
            {
                scaleX = returnImageSize.Value.Width / size.Width;
                scaleY = returnImageSize.Value.Height / size.Height;
            }

            Transform viewTransform = this.host.RenderTransform;
            this.host.RenderTransform = Transform.Identity;
            this.rubberBand.Visibility = Visibility.Collapsed;
            try
            {
                this.UpdateLayout();
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.PushTransform(new ScaleTransform(scaleX * dpi / 96, scaleY * dpi / 96));
                    context.DrawRectangle(backgroundBrush, null, new Rect(size));
                    VisualBrush brush = new VisualBrush(this.host) { Viewbox = bounds, ViewboxUnits = BrushMappingMode.Absolute, Stretch = Stretch.Fill };
                    context.DrawRectangle(brush, null, new Rect(margin.Left, margin.Top, bounds.Width, bounds.Height));
                    context.Pop();
                }

                RenderTargetBitmap bitmap = new RenderTargetBitmap(
                    Math.Max(1, (int)Math.Ceiling(size.Width * scaleX * dpi / 96)), Math.Max(1, (int)Math.Ceiling(size.Height * scaleY * dpi / 96)), dpi, dpi, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(stream);
            }
            finally
            {
                this.host.RenderTransform = viewTransform;
            }
        }

        /// <summary>Shows the rubber band over the rectangle (diagram coordinates); Rect.Empty hides it.</summary>
        public void UpdateRectSelection(Rect rect)
        {
            if (rect.IsEmpty)
            {
                this.rubberBand.Visibility = Visibility.Collapsed;
                return;
            }

            Canvas.SetLeft(this.rubberBand, rect.X);
            Canvas.SetTop(this.rubberBand, rect.Y);
            this.rubberBand.Width = rect.Width;
            this.rubberBand.Height = rect.Height;
            this.rubberBand.Visibility = Visibility.Visible;
        }

        internal Point ToDiagramPoint(Point point)
        {
            double zoom = this.Zoom > 0 ? this.Zoom : 1;
            return new Point((point.X - this.pan.X) / zoom, (point.Y - this.pan.Y) / zoom);
        }

        private void UpdateViewTransform()
        {
            this.scale.ScaleX = this.Zoom;
            this.scale.ScaleY = this.Zoom;
        }

        #endregion

        #region Pointer

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (e.ClickCount > 1)
            {
                return;
            }

            Point point = this.ToDiagramPoint(e.GetPosition(this));
            this.pressPoint = point;
            ITool tool = this.ServiceLocator.GetService<IToolService>()?.ActiveTool;
            if (tool != null && tool.Name != PointerTool.ToolName)
            {
                tool.MouseDown(this.PointerArgs(e));
                this.Begin(Gesture.Tool);
                e.Handled = true;
                return;
            }

            IConnector connector = this.ConnectorAt(point, null);
            if (connector != null)
            {
                this.drawnConnection = new RadDiagramConnection { Route = false, IsHitTestVisible = false };
                this.drawnConnection.StartAt(connector);
                this.drawnConnection.EndPoint = point;
                this.drawnConnection.Diagram = this;
                Panel.SetZIndex(this.drawnConnection, 2);
                this.host.Children.Add(this.drawnConnection);
                this.drawnConnection.UpdateGeometry();
                ManipulationRoutedEventArgs args = this.Manipulation(ManipulationStatus.ManipulationUpdated, this.drawnConnection, connector, connector.Shape, this.drawnConnection.ManipulationPoints.Last(), point);
                this.ConnectionManipulationStarted?.Invoke(this, args);
                if (args.Handled)
                {
                    this.EndDrawnConnection();
                }
                else
                {
                    this.Begin(Gesture.Connect);
                }

                e.Handled = true;
                return;
            }

            foreach (RadDiagramConnection connection in Enumerable.Reverse(this.connections))
            {
                IList<IConnectionEditPoint> points = connection.ManipulationPoints;
                IConnectionEditPoint inner = points.Skip(1).Take(points.Count - 2).FirstOrDefault(p => (p.Position - point).Length <= EditPointRadius);
                if (inner != null)
                {
                    ManipulationRoutedEventArgs args = this.Manipulation(ManipulationStatus.ManipulationUpdated, connection, null, null, inner, point);
                    this.ConnectionManipulationStarted?.Invoke(this, args);
                    if (!args.Handled)
                    {
                        this.editedConnection = connection;
                        this.editedPoint = inner;
                        this.Begin(Gesture.EditPoint);
                    }

                    e.Handled = true;
                    return;
                }
            }

            bool add = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            IDiagramItem hit = (IDiagramItem)this.ShapeAt(point) ?? this.connections.LastOrDefault(c => c.DistanceTo(point) <= ConnectionHitDistance);
            if (hit != null)
            {
                if (add)
                {
                    hit.IsSelected = !hit.IsSelected;
                    this.SyncSelection();
                }
                else if (!hit.IsSelected)
                {
                    this.SelectContainers(new[] { hit }, false, true);
                }

                this.gesture = hit is IShape ? Gesture.Pressed : Gesture.None;
                this.Focus();
                return;
            }

            if (!add)
            {
                this.DeselectAll();
            }

            this.Focus();
            this.Begin(Gesture.RubberBand);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = this.ToDiagramPoint(e.GetPosition(this));
            IConnector near = this.ConnectorAt(point, null, DiagramConstants.ConnectorActivationRadius);
            if (near != this.activeConnector)
            {
                this.activeConnector = near;
                this.ConnectorActivationChanged?.Invoke(this, new ConnectorActivationChangedEventArgs(near));
            }

            bool pressed = e.LeftButton == MouseButtonState.Pressed;
            switch (this.gesture)
            {
                case Gesture.None:
                case Gesture.Tool:
                    this.ServiceLocator.GetService<IToolService>()?.ActiveTool?.MouseMove(this.PointerArgs(e));
                    break;
                case Gesture.Pressed:
                    if (pressed && (point - this.pressPoint).Length > DragThreshold)
                    {
                        this.StartShapeDrag();
                    }

                    break;
                case Gesture.DragShapes:
                    Point target = point;
                    if (this.IsSnapToItemsEnabled && this.draggedShapes.Count > 0)
                    {
                        IShape lead = this.draggedShapes[0];
                        Point leadStart = this.positionsBeforeDrag[lead];
                        Point snapped = this.ServiceLocator.GetService<ISnappingService>().SnapItems(new[] { lead }, leadStart + (point - this.pressPoint));
                        target = this.pressPoint + (snapped - leadStart);
                    }

                    this.ServiceLocator.GetService<IDraggingService>().Drag(target);
                    this.Drag?.Invoke(this, new DragRoutedEventArgs(this.draggedShapes.Cast<IDiagramItem>().ToList()));
                    break;
                case Gesture.Connect:
                    this.drawnConnection.EndPoint = point;
                    this.drawnConnection.UpdateGeometry();
                    break;
                case Gesture.EditPoint:
                    this.editedPoint.Position = point;
                    this.editedConnection.IsModified = true;
                    break;
                case Gesture.RubberBand:
                    this.UpdateRectSelection(new Rect(this.pressPoint, point));
                    break;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Point point = this.ToDiagramPoint(e.GetPosition(this));
            Gesture finished = this.gesture;
            this.gesture = Gesture.None;
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }

            switch (finished)
            {
                case Gesture.Tool:
                    this.ServiceLocator.GetService<IToolService>()?.ActiveTool?.MouseUp(this.PointerArgs(e));
                    break;
                case Gesture.DragShapes:
                    this.CompleteShapeDrag();
                    break;
                case Gesture.Connect:
                    IConnector startConnector = this.drawnConnection.SourceConnectorResult;
                    ManipulationRoutedEventArgs connectArgs = this.Manipulation(
                        ManipulationStatus.ManipulationCompleted, this.drawnConnection, this.ConnectorAt(point, startConnector, DiagramConstants.ConnectorActivationRadius),
                        this.ShapeAt(point), this.drawnConnection.ManipulationPoints.Last(), point);
                    this.ConnectionManipulationCompleted?.Invoke(this, connectArgs);
                    this.EndDrawnConnection();
                    break;
                case Gesture.EditPoint:
                    this.ConnectionManipulationCompleted?.Invoke(this, this.Manipulation(ManipulationStatus.ManipulationCompleted, this.editedConnection, null, null, this.editedPoint, point));
                    this.editedConnection.UpdateGeometry();
                    this.editedConnection = null;
                    this.editedPoint = null;
                    break;
                case Gesture.RubberBand:
                    Rect band = new Rect(this.pressPoint, point);
                    if (band.Width > 0 || band.Height > 0)
                    {
                        this.SelectContainers(this.shapes.Where(s => band.IntersectsWith(s.Bounds)).Cast<IDiagramItem>(), true, true);
                    }

                    this.UpdateRectSelection(Rect.Empty);
                    break;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Point point = this.ToDiagramPoint(e.GetPosition(this));
            if (e.Handled || this.ShapeAt(point) != null)
            {
                return;
            }

            ToolService tools = this.ServiceLocator.GetService<IToolService>() as ToolService;
            foreach (ITool tool in tools?.ToolList.ToList() ?? new List<ITool>())
            {
                if (tool.MouseDoubleClick(this.PointerArgs(e)))
                {
                    break;
                }
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            double target = Math.Max(0.1, Math.Min(5, this.Zoom * (e.Delta > 0 ? 1.1 : 1 / 1.1)));
            DiagramZoomEventArgs args = new DiagramZoomEventArgs();
            this.PreviewZoom?.Invoke(this, args);
            if (!args.Handled)
            {
                // Zoom about the pointer: the diagram point under it stays put.
                Point screen = e.GetPosition(this);
                Point under = this.ToDiagramPoint(screen);
                this.Zoom = target;
                this.pan.X = screen.X - (under.X * target);
                this.pan.Y = screen.Y - (under.Y * target);
                e.Handled = true;
            }
        }

        private void Begin(Gesture newGesture)
        {
            this.gesture = newGesture;
            this.CaptureMouse();
        }

        private void StartShapeDrag()
        {
            this.draggedShapes = this.shapes.Where(s => s.IsSelected).Cast<IShape>().ToList();
            this.positionsBeforeDrag = this.draggedShapes.ToDictionary(s => s, s => s.Position);
            DragRoutedEventArgs args = new DragRoutedEventArgs(this.draggedShapes.Cast<IDiagramItem>().ToList());
            this.PreviewDrag?.Invoke(this, args);
            if (args.Handled || this.draggedShapes.Count == 0)
            {
                this.gesture = Gesture.None;
                return;
            }

            IDraggingService dragging = this.ServiceLocator.GetService<IDraggingService>();
            dragging.InitializeDrag(this.pressPoint);
            dragging.StartDrag(this.draggedShapes, this.pressPoint);
            ISnappingService snapping = this.ServiceLocator.GetService<ISnappingService>();
            snapping.InitializeSnap(this.shapes.Where(s => !this.draggedShapes.Contains(s)), this.draggedShapes[0], true, true, this.pressPoint);
            this.Begin(Gesture.DragShapes);
        }

        private void CompleteShapeDrag()
        {
            this.ServiceLocator.GetService<IDraggingService>().CompleteDrag();
            this.ServiceLocator.GetService<ISnappingService>().ClearSnap();
            Dictionary<IShape, Point> before = this.positionsBeforeDrag;
            Dictionary<IShape, Point> after = this.draggedShapes.ToDictionary(s => s, s => s.Position);
            if (before.Any(p => p.Value != after[p.Key]))
            {
                this.UndoRedoService.ExecuteCommand(new UndoableDelegateCommand(
                    "Move",
                    x => this.MoveShapes(after),
                    x => this.MoveShapes(before)));
            }
        }

        private void MoveShapes(Dictionary<IShape, Point> positions)
        {
            foreach (KeyValuePair<IShape, Point> position in positions)
            {
                position.Key.Position = position.Value;
            }

            this.UpdateConnectionsOf(positions.Keys);
        }

        private void EndDrawnConnection()
        {
            this.host.Children.Remove(this.drawnConnection);
            this.drawnConnection = null;
        }

        private ManipulationRoutedEventArgs Manipulation(ManipulationStatus status, IConnection connection, IConnector connector, IShape shape, IConnectionEditPoint point, Point position)
        {
            return new ManipulationRoutedEventArgs
            {
                ManipulationStatus = status,
                Connection = connection,
                Connector = connector,
                Shape = shape,
                ManipulationPoint = point,
                CurrentPosition = position
            };
        }

        private PointerArgs PointerArgs(MouseEventArgs e)
        {
            Point point = e.GetPosition(this);
            return new PointerArgs(point, this.ToDiagramPoint(point));
        }

        private RadDiagramShapeBase ShapeAt(Point point)
        {
            return this.shapes.LastOrDefault(s => s.Bounds.Contains(point));
        }

        private IConnector ConnectorAt(Point point, IConnector except, double radius = 0)
        {
            IConnector best = null;
            double bestDistance = double.MaxValue;
            foreach (RadDiagramConnector connector in this.shapes.SelectMany(s => s.Connectors).OfType<RadDiagramConnector>())
            {
                double reach = radius > 0 ? radius : Math.Max(6, connector.ActualWidth / 2 + 2);
                double distance = (connector.AbsolutePosition - point).Length;
                if (connector != except && distance <= reach && distance < bestDistance)
                {
                    best = connector;
                    bestDistance = distance;
                }
            }

            return best;
        }

        private static MouseTool ToMouseTool(ITool tool)
        {
            if (tool is PanTool)
            {
                return MouseTool.PanTool;
            }

            return tool is TextTool ? MouseTool.TextTool : MouseTool.PointerTool;
        }

        private void OnActiveToolChanged(MouseTool tool)
        {
            IToolService tools = this.ServiceLocator?.GetService<IToolService>();
            if (tools == null)
            {
                return;
            }

            switch (tool)
            {
                case MouseTool.PanTool:
                    tools.ActivateTool(PanTool.ToolName);
                    break;
                case MouseTool.TextTool:
                    tools.ActivateTool(TextTool.ToolName);
                    break;
                default:
                    this.Cursor = null;
                    tools.ActivatePrimaryTool();
                    break;
            }
        }

        private static void RegisterClassCommand(RoutedUICommand command, Action<RadDiagram> action)
        {
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), new CommandBinding(command, (s, e) =>
            {
                RadDiagram diagram = s as RadDiagram;
                if (diagram != null)
                {
                    action(diagram);
                    e.Handled = true;
                }
            }));
        }

        #endregion
    }
}
