// Stand-in for Telerik UI for WPF (diagram shapes and connectors), written from the calls FenriRix makes.
// A shape is a ContentControl placed on the diagram at Position; its connectors sit at Offset
// (fractions of its width and height).
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    public class RadDiagramShapeBase : ContentControl, IShape
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Point), typeof(RadDiagramShapeBase),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadDiagramShapeBase)d).OnPositionChanged((Point)e.OldValue, (Point)e.NewValue)));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof(bool), typeof(RadDiagramShapeBase),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
            "IsInEditMode", typeof(bool), typeof(RadDiagramShapeBase), new PropertyMetadata(false));

        public RadDiagramShapeBase()
        {
            this.Connectors = new ConnectorCollection();
            this.Connectors.CollectionChanged += this.OnConnectorsChanged;
            this.SizeChanged += (s, e) => this.Diagram?.OnShapeChanged(this);
        }

        public Point Position
        {
            get { return (Point)this.GetValue(PositionProperty); }
            set { this.SetValue(PositionProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)this.GetValue(IsInEditModeProperty); }
            set { this.SetValue(IsInEditModeProperty, value); }
        }

        public ConnectorCollection Connectors { get; private set; }

        public Rect Bounds
        {
            get
            {
                double width = this.ActualWidth > 0 ? this.ActualWidth : (double.IsNaN(this.Width) ? 0 : this.Width);
                double height = this.ActualHeight > 0 ? this.ActualHeight : (double.IsNaN(this.Height) ? 0 : this.Height);
                return new Rect(this.Position, new Size(width, height));
            }
        }

        internal RadDiagram Diagram { get; set; }

        protected virtual void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            Canvas.SetLeft(this, newPosition.X);
            Canvas.SetTop(this, newPosition.Y);
            this.Diagram?.OnShapeChanged(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.IsSelected)
            {
                Rect frame = new Rect(new Point(), this.RenderSize);
                frame.Inflate(3, 3);
                drawingContext.DrawRectangle(null, new Pen(SystemColors.HighlightBrush, 1) { DashStyle = DashStyles.Dash }, frame);
            }
        }

        private void OnConnectorsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (RadDiagramConnector connector in e.NewItems)
                {
                    connector.Shape = this;
                    connector.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext") { Source = this });
                }
            }

            this.Diagram?.OnConnectorsChanged(this);
        }
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Diagrams;

    /// <summary>A shape that is its own item on the diagram.</summary>
    public class RadDiagramContainerShape : RadDiagramShapeBase
    {
    }

    public class RadDiagramConnector : Control, IConnector
    {
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            "Offset", typeof(Point), typeof(RadDiagramConnector),
            new PropertyMetadata(new Point(0.5, 0.5), (d, e) => ((RadDiagramConnector)d).Shape?.Diagram?.OnConnectorsChanged(((RadDiagramConnector)d).Shape)));

        public RadDiagramConnector()
        {
            this.Width = 8;
            this.Height = 8;
        }

        /// <summary>Where the connector sits, as fractions of its shape's width and height.</summary>
        public Point Offset
        {
            get { return (Point)this.GetValue(OffsetProperty); }
            set { this.SetValue(OffsetProperty, value); }
        }

        public RadDiagramShapeBase Shape { get; internal set; }

        IShape IConnector.Shape
        {
            get { return this.Shape; }
        }

        public Point AbsolutePosition
        {
            get
            {
                if (this.Shape == null)
                {
                    return this.Offset;
                }

                Rect bounds = this.Shape.Bounds;
                return new Point(bounds.X + (this.Offset.X * bounds.Width), bounds.Y + (this.Offset.Y * bounds.Height));
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.Template == null)
            {
                drawingContext.DrawEllipse(this.Background ?? Brushes.White, new Pen(this.BorderBrush ?? Brushes.DimGray, 1),
                    new Point(this.ActualWidth / 2, this.ActualHeight / 2), this.ActualWidth / 2, this.ActualHeight / 2);
            }
        }
    }
}
