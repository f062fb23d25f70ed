// Stand-in for Telerik UI for WPF (diagram connection), written from the calls FenriRix makes.
// A connection runs from its source connector through ConnectionPoints to its target connector and
// draws that line itself; a template (if any) is laid over it, in coordinates relative to Position.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    public class RadDiagramConnection : Control, IConnection
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(RadDiagramConnection),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content", typeof(object), typeof(RadDiagramConnection), new PropertyMetadata(null));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(RadDiagramConnection),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness", typeof(double), typeof(RadDiagramConnection),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Name of the source shape's connector this connection starts at.</summary>
        public static readonly DependencyProperty SourceConnectorPositionProperty = DependencyProperty.Register(
            "SourceConnectorPosition", typeof(string), typeof(RadDiagramConnection),
            new PropertyMetadata(null, (d, e) => ((RadDiagramConnection)d).UpdateGeometry()));

        /// <summary>Name of the target shape's connector this connection ends at.</summary>
        public static readonly DependencyProperty TargetConnectorPositionProperty = DependencyProperty.Register(
            "TargetConnectorPosition", typeof(string), typeof(RadDiagramConnection),
            new PropertyMetadata(null, (d, e) => ((RadDiagramConnection)d).UpdateGeometry()));

        private readonly List<Point> connectionPoints = new List<Point>();
        private List<IConnectionEditPoint> editPoints = new List<IConnectionEditPoint>();
        private bool route = true;
        private IConnector fixedSourceConnector;

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)this.GetValue(StrokeProperty); }
            set { this.SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)this.GetValue(StrokeThicknessProperty); }
            set { this.SetValue(StrokeThicknessProperty, value); }
        }

        public string SourceConnectorPosition
        {
            get { return (string)this.GetValue(SourceConnectorPositionProperty); }
            set { this.SetValue(SourceConnectorPositionProperty, value); }
        }

        public string TargetConnectorPosition
        {
            get { return (string)this.GetValue(TargetConnectorPositionProperty); }
            set { this.SetValue(TargetConnectorPositionProperty, value); }
        }

        public IShape Source { get; set; }

        public IShape Target { get; set; }

        public IConnector SourceConnectorResult
        {
            get { return this.fixedSourceConnector ?? FindConnector(this.Source, this.SourceConnectorPosition); }
        }

        public IConnector TargetConnectorResult
        {
            get { return FindConnector(this.Target, this.TargetConnectorPosition); }
        }

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        /// <summary>The intermediate points, in diagram coordinates.</summary>
        public IList<Point> ConnectionPoints
        {
            get { return this.connectionPoints; }
        }

        /// <summary>Top-left corner of the connection's points; where it sits on the diagram.</summary>
        public Point Position { get; set; }

        /// <summary>Setting true lays the route at once; while false the points stay as they are.</summary>
        public bool Route
        {
            get { return this.route; }
            set
            {
                bool changed = this.route != value;
                this.route = value;
                if (changed && value)
                {
                    this.UpdateGeometry();
                }
            }
        }

        public bool IsModified { get; set; }

        public IList<IConnectionEditPoint> ManipulationPoints
        {
            get
            {
                if (this.editPoints.Count != this.connectionPoints.Count + 2)
                {
                    this.editPoints = Enumerable.Range(0, this.connectionPoints.Count + 2)
                        .Select(i => (IConnectionEditPoint)new EditPoint(this, i)).ToList();
                }

                return this.editPoints;
            }
        }

        internal RadDiagram Diagram { get; set; }

        /// <summary>Starts the connection at this connector whatever SourceConnectorPosition says (a connection being drawn).</summary>
        internal void StartAt(IConnector connector)
        {
            this.fixedSourceConnector = connector;
            this.Source = connector?.Shape;
        }

        internal void UpdateGeometry()
        {
            this.UpdateGeometryOverride();
            this.Place();
            this.InvalidateVisual();
        }

        /// <summary>Takes the end points from the connectors, routes when Route is on, and places the connection.</summary>
        protected virtual void UpdateGeometryOverride()
        {
            IConnector source = this.SourceConnectorResult;
            IConnector target = this.TargetConnectorResult;
            if (source != null)
            {
                this.StartPoint = source.AbsolutePosition;
            }
            else if (this.Source != null)
            {
                Rect bounds = this.Source.Bounds;
                this.StartPoint = new Point(bounds.Right, bounds.Top + (bounds.Height / 2));
            }

            if (target != null)
            {
                this.EndPoint = target.AbsolutePosition;
            }
            else if (this.Target != null)
            {
                Rect bounds = this.Target.Bounds;
                this.EndPoint = new Point(bounds.Left, bounds.Top + (bounds.Height / 2));
            }

            if (this.route && this.Diagram != null && this.Source != null && this.Target != null)
            {
                ConnectionRoute found = this.Diagram.RoutingService?.FindExtendedRoute(this);
                if (found != null)
                {
                    this.connectionPoints.Clear();
                    this.connectionPoints.AddRange(found.Points);
                }
            }

            this.Place();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            List<Point> points = this.AllPoints().Select(p => new Point(p.X - this.Position.X, p.Y - this.Position.Y)).ToList();
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], false, false);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }

            if (this.IsSelected)
            {
                drawingContext.DrawGeometry(null, new Pen(SystemColors.HighlightBrush, this.StrokeThickness + 4) { LineJoin = PenLineJoin.Round }, geometry);
            }

            drawingContext.DrawGeometry(null, new Pen(this.Stroke ?? Brushes.Black, this.StrokeThickness), geometry);
        }

        internal IEnumerable<Point> AllPoints()
        {
            return new[] { this.StartPoint }.Concat(this.connectionPoints).Concat(new[] { this.EndPoint });
        }

        internal double DistanceTo(Point point)
        {
            List<Point> points = this.AllPoints().ToList();
            double best = double.MaxValue;
            for (int i = 0; i < points.Count - 1; i++)
            {
                Vector segment = points[i + 1] - points[i];
                double t = segment.LengthSquared > 0 ? Math.Max(0, Math.Min(1, ((point - points[i]) * segment) / segment.LengthSquared)) : 0;
                best = Math.Min(best, (point - (points[i] + (t * segment))).Length);
            }

            return best;
        }

        private void Place()
        {
            List<Point> points = this.AllPoints().ToList();
            double left = points.Min(p => p.X);
            double top = points.Min(p => p.Y);
            this.Position = new Point(left, top);
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            this.Width = Math.Max(1, points.Max(p => p.X) - left);
            this.Height = Math.Max(1, points.Max(p => p.Y) - top);
        }

        private static IConnector FindConnector(IShape shape, string name)
        {
            if (shape == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            return shape.Connectors.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>Point i of StartPoint, ConnectionPoints..., EndPoint.</summary>
        private class EditPoint : IConnectionEditPoint
        {
            private readonly RadDiagramConnection connection;
            private readonly int index;

            public EditPoint(RadDiagramConnection connection, int index)
            {
                this.connection = connection;
                this.index = index;
            }

            public ManipulationPointType Type
            {
                get { return this.IsEnd ? ManipulationPointType.Move : ManipulationPointType.Translate; }
            }

            public Point Position
            {
                get
                {
                    if (this.index == 0)
                    {
                        return this.connection.StartPoint;
                    }

                    return this.IsEnd ? this.connection.EndPoint : this.connection.connectionPoints[this.index - 1];
                }
                set
                {
                    if (this.index == 0)
                    {
                        this.connection.StartPoint = value;
                    }
                    else if (this.IsEnd)
                    {
                        this.connection.EndPoint = value;
                    }
                    else
                    {
                        this.connection.connectionPoints[this.index - 1] = value;
                    }

                    this.connection.Place();
                    this.connection.InvalidateVisual();
                }
            }

            private bool IsEnd
            {
                get { return this.index == 0 || this.index == this.connection.connectionPoints.Count + 1; }
            }
        }
    }
}
