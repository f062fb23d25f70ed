// Stand-in for Telerik UI for WPF (diagram core contracts), written from the calls FenriRix makes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>A shape or a connection on a diagram; Content is the view model it shows.</summary>
    public interface IDiagramItem
    {
        object Content { get; set; }
        Point Position { get; set; }
        bool IsSelected { get; set; }
    }

    public interface IShape : IDiagramItem
    {
        ConnectorCollection Connectors { get; }
        Rect Bounds { get; }
    }

    public interface IConnector
    {
        string Name { get; }
        IShape Shape { get; }
        /// <summary>Position in diagram coordinates.</summary>
        Point AbsolutePosition { get; }
    }

    public interface IConnection : IDiagramItem
    {
        IShape Source { get; }
        IShape Target { get; }
        IConnector SourceConnectorResult { get; }
        IConnector TargetConnectorResult { get; }
        Point StartPoint { get; }
        Point EndPoint { get; }
        /// <summary>When true the routing service lays the connection's points.</summary>
        bool Route { get; set; }
        /// <summary>True once the user moved a point by hand.</summary>
        bool IsModified { get; set; }
        /// <summary>The start point, the intermediate points and the end point.</summary>
        IList<IConnectionEditPoint> ManipulationPoints { get; }
    }

    public interface IConnectionEditPoint
    {
        Point Position { get; set; }
        ManipulationPointType Type { get; }
    }

    public enum ManipulationPointType
    {
        /// <summary>An end of the connection, moved to attach it elsewhere.</summary>
        Move,
        /// <summary>An intermediate point, translated by hand.</summary>
        Translate
    }

    public enum ManipulationStatus
    {
        ManipulationStarted,
        ManipulationUpdated,
        ManipulationCompleted
    }

    /// <summary>A link of a graph source: its two node view models.</summary>
    public interface ILink
    {
        object Source { get; set; }
        object Target { get; set; }
    }

    /// <summary>An undoable command of the undo/redo service.</summary>
    public interface ICommand
    {
        string Name { get; }
        bool CanExecute(object state);
        void Execute(object state);
        void Undo(object state);
        void Redo(object state);
    }

    /// <summary>The diagram as its services and tools see it.</summary>
    public interface IGraphInternal
    {
        IEnumerable<IShape> Shapes { get; }
        IEnumerable<IConnection> Connections { get; }
        IShape AddShape(object shape, Point? position = null, bool? useUndo = null);
        void UpdateRectSelection(Rect rect);
    }

    public interface IRouter
    {
        /// <summary>The intermediate points between the connection's start and end points.</summary>
        IList<Point> GetRoutePoints(IConnection connection);
    }

    public interface IRoutingService
    {
        IRouter Router { get; set; }
        IRouter FreeRouter { get; set; }
        ConnectionRoute FindExtendedRoute(IConnection connection);
    }

    public class ConnectionRoute
    {
        public ConnectionRoute(IEnumerable<Point> points)
        {
            this.Points = new List<Point>(points ?? new Point[0]);
        }

        /// <summary>The intermediate points of the route.</summary>
        public List<Point> Points { get; private set; }
    }

    public interface ISnappingService
    {
        void InitializeSnap(IEnumerable<IShape> shapesToSnapTo, IShape draggedShape, bool snapX, bool snapY, Point startPoint);
        Point SnapItems(IEnumerable<IDiagramItem> items, Point point);
        void ClearSnap();
    }

    public interface ITool
    {
        string Name { get; }
        bool IsActive { get; set; }
        IGraphInternal Graph { get; set; }
        IToolService ToolService { get; set; }
        bool MouseDown(PointerArgs e);
        bool MouseMove(PointerArgs e);
        bool MouseUp(PointerArgs e);
        bool MouseDoubleClick(PointerArgs e);
    }

    public interface IToolService
    {
        ITool ActiveTool { get; }
        void ActivateTool(string name);
        void ActivatePrimaryTool();
    }

    public interface IDraggingService
    {
        void InitializeDrag(Point point);
        void StartDrag(IEnumerable<IDiagramItem> items, Point point);
        void Drag(Point point);
        void CompleteDrag();
    }

    public interface ISelectionService<T>
    {
        IEnumerable<T> SelectedItems { get; }
    }

    public interface IUndoRedoService
    {
        /// <summary>The undo stack, newest first.</summary>
        IEnumerable<ICommand> UndoStack { get; }
        /// <summary>The redo stack, newest first.</summary>
        IEnumerable<ICommand> RedoStack { get; }
        void ExecuteCommand(ICommand command, object state = null);
        void Undo();
        void Redo();
        void RemoveCommand(ICommand command);
    }

    public class ConnectorCollection : ObservableCollection<IConnector>
    {
    }

    /// <summary>Pointer data handed to the tools; TransformedPoint is in diagram coordinates.</summary>
    public class PointerArgs
    {
        public PointerArgs(Point point, Point transformedPoint)
        {
            this.Point = point;
            this.TransformedPoint = transformedPoint;
        }

        public Point Point { get; private set; }

        public Point TransformedPoint { get; private set; }
    }

    /// <summary>Named values of one serialized node or link. A missing key reads as null.</summary>
    public class SerializationInfo
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                object value;
                return this.values.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                if (value == null)
                {
                    this.values.Remove(key);
                }
                else
                {
                    this.values[key] = value;
                }
            }
        }

        public IEnumerable<string> Keys
        {
            get { return this.values.Keys; }
        }
    }

    public class DragRoutedEventArgs : RoutedEventArgs
    {
        public DragRoutedEventArgs(IEnumerable<IDiagramItem> items)
        {
            this.Items = items;
        }

        public IEnumerable<IDiagramItem> Items { get; private set; }
    }
}
