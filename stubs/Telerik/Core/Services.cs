// Stand-in for Telerik UI for WPF (diagram services), written from the calls FenriRix makes:
// a service locator, undo/redo stacks running undoable commands, routing, tools, selection,
// snapping and dragging for RadDiagram.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Diagrams.Core
{
    public class ServiceLocator
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void Register<T>(T service)
        {
            this.services[typeof(T)] = service;
        }

        public T GetService<T>()
        {
            object service;
            return this.services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
        }
    }

    /// <summary>A command whose execute and undo are delegates; redo executes again.</summary>
    public class UndoableDelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Action<object> undo;
        private readonly Predicate<object> canExecute;
        private object lastState;

        public UndoableDelegateCommand(string name, Action<object> execute, Action<object> undo, Predicate<object> canExecute = null)
        {
            this.Name = name;
            this.execute = execute;
            this.undo = undo;
            this.canExecute = canExecute;
        }

        public string Name { get; private set; }

        public bool CanExecute(object state)
        {
            return this.canExecute == null || this.canExecute(state);
        }

        public void Execute(object state)
        {
            this.lastState = state;
            this.execute?.Invoke(state);
        }

        public void Undo(object state)
        {
            this.undo?.Invoke(state ?? this.lastState);
        }

        public void Redo(object state)
        {
            this.Execute(state ?? this.lastState);
        }
    }

    public class UndoRedoService : IUndoRedoService
    {
        private Stack<ICommand> undoStack = new Stack<ICommand>();
        private Stack<ICommand> redoStack = new Stack<ICommand>();

        public IEnumerable<ICommand> UndoStack
        {
            get { return this.undoStack; }
        }

        public IEnumerable<ICommand> RedoStack
        {
            get { return this.redoStack; }
        }

        /// <summary>Runs the command and puts it on the undo stack; a new command clears the redo stack.</summary>
        public void ExecuteCommand(ICommand command, object state = null)
        {
            if (command == null || !command.CanExecute(state))
            {
                return;
            }

            command.Execute(state);
            this.undoStack.Push(command);
            this.redoStack.Clear();
        }

        public void Undo()
        {
            if (this.undoStack.Count > 0)
            {
                ICommand command = this.undoStack.Pop();
                command.Undo(null);
                this.redoStack.Push(command);
            }
        }

        public void Redo()
        {
            if (this.redoStack.Count > 0)
            {
                ICommand command = this.redoStack.Pop();
                command.Redo(null);
                this.undoStack.Push(command);
            }
        }

        public void RemoveCommand(ICommand command)
        {
            // Stack enumerates newest first, so the rebuilt stack is filled oldest first.
            this.undoStack = new Stack<ICommand>(this.undoStack.Where(c => c != command).Reverse());
            this.redoStack = new Stack<ICommand>(this.redoStack.Where(c => c != command).Reverse());
        }
    }

    /// <summary>Lays a connection's route with its router; connections that are not routed keep their points.</summary>
    public class RoutingService : IRoutingService
    {
        public RoutingService(IGraphInternal graph)
        {
            this.Graph = graph;
        }

        protected IGraphInternal Graph { get; private set; }

        public IRouter Router { get; set; }

        public IRouter FreeRouter { get; set; }

        public virtual ConnectionRoute FindExtendedRoute(IConnection connection)
        {
            IRouter router = connection.Source == null || connection.Target == null ? this.FreeRouter : this.Router;
            return new ConnectionRoute(router?.GetRoutePoints(connection));
        }
    }

    /// <summary>
    /// Orthogonal router: leaves the start point horizontally, turns once at a vertical line half way
    /// (or, with WallOptimization, at the nearest line between start and end that crosses no shape),
    /// and enters the end point horizontally. Gives three intermediate points on that vertical line.
    /// </summary>
    public class AStarRouter : IRouter
    {
        private readonly IGraphInternal graph;

        public AStarRouter(IGraphInternal graph)
        {
            this.graph = graph;
        }

        public bool WallOptimization { get; set; }

        public IList<Point> GetRoutePoints(IConnection connection)
        {
            Point start = connection.StartPoint;
            Point end = connection.EndPoint;
            double x = (start.X + end.X) / 2;

            if (this.WallOptimization && this.graph != null)
            {
                double top = Math.Min(start.Y, end.Y);
                double bottom = Math.Max(start.Y, end.Y);
                List<Rect> walls = this.graph.Shapes
                    .Where(s => s != connection.Source && s != connection.Target)
                    .Select(s => s.Bounds)
                    .Where(b => !b.IsEmpty && b.Bottom > top && b.Top < bottom)
                    .ToList();

                // Candidate lines: the middle, then either side of each wall, nearest the middle first.
                double middle = x;
                IEnumerable<double> candidates = new[] { middle }
                    .Concat(walls.SelectMany(w => new[] { w.Left - 10, w.Right + 10 }))
                    .Where(c => c >= Math.Min(start.X, end.X) && c <= Math.Max(start.X, end.X))
                    .OrderBy(c => Math.Abs(c - middle));
                foreach (double candidate in candidates)
                {
                    if (!walls.Any(w => w.Left < candidate && w.Right > candidate))
                    {
                        x = candidate;
                        break;
                    }
                }
            }

            return new List<Point> { new Point(x, start.Y), new Point(x, (start.Y + end.Y) / 2), new Point(x, end.Y) };
        }
    }

    public abstract class ToolBase : ITool
    {
        protected ToolBase(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public bool IsActive { get; set; }

        public IGraphInternal Graph { get; set; }

        public IToolService ToolService { get; set; }

        /// <summary>The cursor the diagram shows while this tool is active.</summary>
        public Cursor Cursor
        {
            get { return (this.Graph as RadDiagram)?.Cursor; }
            set
            {
                RadDiagram diagram = this.Graph as RadDiagram;
                if (diagram != null)
                {
                    diagram.Cursor = value;
                }
            }
        }

        public virtual bool MouseDown(PointerArgs e)
        {
            return false;
        }

        public virtual bool MouseMove(PointerArgs e)
        {
            return false;
        }

        public virtual bool MouseUp(PointerArgs e)
        {
            return false;
        }

        public virtual bool MouseDoubleClick(PointerArgs e)
        {
            return false;
        }
    }

    /// <summary>The primary tool; the diagram itself selects, moves and connects while it is active.</summary>
    public class PointerTool : ToolBase
    {
        public const string ToolName = "Pointer Tool";

        public PointerTool() : base(ToolName)
        {
        }
    }

    /// <summary>Drags the view.</summary>
    public class PanTool : ToolBase
    {
        public const string ToolName = "Pan Tool";
        private Point? last;

        public PanTool() : base(ToolName)
        {
        }

        public override bool MouseDown(PointerArgs e)
        {
            this.last = e.Point;
            return true;
        }

        public override bool MouseMove(PointerArgs e)
        {
            this.Cursor = Cursors.Hand;
            if (this.last.HasValue && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                (this.Graph as RadDiagram)?.Scroll(e.Point.X - this.last.Value.X, e.Point.Y - this.last.Value.Y);
                this.last = e.Point;
                return true;
            }

            return false;
        }

        public override bool MouseUp(PointerArgs e)
        {
            this.last = null;
            return true;
        }
    }

    /// <summary>Puts a text shape where the user clicks.</summary>
    public class TextTool : ToolBase
    {
        public const string ToolName = "Text Tool";

        public TextTool() : base(ToolName)
        {
        }

        public override bool MouseUp(PointerArgs e)
        {
            if (this.IsActive)
            {
                this.Graph.AddShape(new Telerik.Windows.Controls.Diagrams.RadDiagramShapeBase { Position = e.TransformedPoint, IsInEditMode = true });
                this.ToolService.ActivatePrimaryTool();
            }

            return this.IsActive;
        }
    }

    public class ToolService : IToolService
    {
        private readonly IGraphInternal graph;

        public ToolService(IGraphInternal graph)
        {
            this.graph = graph;
            this.ToolList = new ObservableCollection<ITool>();
            this.ToolList.CollectionChanged += (s, e) =>
            {
                foreach (ITool tool in this.ToolList)
                {
                    tool.Graph = this.graph;
                    tool.ToolService = this;
                }
            };
            this.ToolList.Add(new PointerTool());
            this.ToolList.Add(new PanTool());
            this.ToolList.Add(new TextTool());
            this.ActivatePrimaryTool();
        }

        public event EventHandler ActiveToolChanged;

        public ObservableCollection<ITool> ToolList { get; private set; }

        public ITool ActiveTool { get; private set; }

        public void ActivateTool(string name)
        {
            ITool tool = this.ToolList.FirstOrDefault(t => t.Name == name) ?? this.ToolList.FirstOrDefault(t => t.Name == PointerTool.ToolName);
            if (tool == this.ActiveTool)
            {
                return;
            }

            foreach (ITool t in this.ToolList)
            {
                t.IsActive = t == tool;
            }

            this.ActiveTool = tool;
            this.ActiveToolChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ActivatePrimaryTool()
        {
            this.ActivateTool(PointerTool.ToolName);
        }
    }

    public class SelectionService : ISelectionService<IDiagramItem>
    {
        private readonly RadDiagram diagram;

        public SelectionService(RadDiagram diagram)
        {
            this.diagram = diagram;
        }

        public IEnumerable<IDiagramItem> SelectedItems
        {
            get { return this.diagram.DiagramItemsInternal.Where(i => i.IsSelected).ToList(); }
        }

        /// <summary>Selects the items; without addToExistingSelection the rest is deselected.</summary>
        public void SelectItems(IEnumerable<IDiagramItem> items, bool addToExistingSelection, bool suppressSelectionChanged = false)
        {
            this.diagram.SelectContainers(items, addToExistingSelection, !suppressSelectionChanged);
        }
    }

    /// <summary>Aligns a dragged shape's left, centre or right (and top, middle, bottom) with another shape's when within SnapDistance.</summary>
    public class SnappingService : ISnappingService
    {
        public const double SnapDistance = 8;
        private List<Rect> targets = new List<Rect>();
        private bool snapX;
        private bool snapY;

        public void InitializeSnap(IEnumerable<IShape> shapesToSnapTo, IShape draggedShape, bool snapX, bool snapY, Point startPoint)
        {
            this.targets = (shapesToSnapTo ?? Enumerable.Empty<IShape>()).Where(s => s != null).Select(s => s.Bounds).ToList();
            this.snapX = snapX;
            this.snapY = snapY;
        }

        public Point SnapItems(IEnumerable<IDiagramItem> items, Point point)
        {
            IShape shape = items?.OfType<IShape>().FirstOrDefault();
            if (shape == null || this.targets.Count == 0)
            {
                return point;
            }

            Size size = shape.Bounds.IsEmpty ? new Size() : shape.Bounds.Size;
            double x = this.snapX ? Snap(point.X, size.Width, this.targets.SelectMany(t => new[] { t.Left, t.Left + t.Width / 2, t.Right })) : point.X;
            double y = this.snapY ? Snap(point.Y, size.Height, this.targets.SelectMany(t => new[] { t.Top, t.Top + t.Height / 2, t.Bottom })) : point.Y;
            return new Point(x, y);
        }

        public void ClearSnap()
        {
            this.targets.Clear();
        }

        private static double Snap(double value, double length, IEnumerable<double> lines)
        {
            double best = value;
            double bestDistance = SnapDistance;
            foreach (double line in lines)
            {
                foreach (double offset in new[] { 0, length / 2, length })
                {
                    double distance = Math.Abs(value + offset - line);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = line - offset;
                    }
                }
            }

            return best;
        }
    }

    /// <summary>Moves the dragged items by the pointer's travel; completing re-lays their connections.</summary>
    public class DraggingService : IDraggingService
    {
        private readonly RadDiagram diagram;
        private Point startPoint;
        private List<KeyValuePair<IDiagramItem, Point>> dragged = new List<KeyValuePair<IDiagramItem, Point>>();

        public DraggingService(RadDiagram diagram)
        {
            this.diagram = diagram;
        }

        public void InitializeDrag(Point point)
        {
            this.startPoint = point;
            this.dragged.Clear();
        }

        public void StartDrag(IEnumerable<IDiagramItem> items, Point point)
        {
            this.startPoint = point;
            this.dragged = (items ?? Enumerable.Empty<IDiagramItem>()).OfType<IShape>().Select(i => new KeyValuePair<IDiagramItem, Point>(i, i.Position)).ToList<KeyValuePair<IDiagramItem, Point>>();
        }

        public void Drag(Point point)
        {
            Vector delta = point - this.startPoint;
            foreach (KeyValuePair<IDiagramItem, Point> item in this.dragged)
            {
                item.Key.Position = item.Value + delta;
            }
        }

        public void CompleteDrag()
        {
            this.diagram.UpdateConnectionsOf(this.dragged.Select(d => d.Key).OfType<IShape>());
            this.dragged.Clear();
        }
    }
}
