/*
 * Keeps block diagrams in step with their data and controls how connection lines are drawn. A
 * Connectors attached property rebuilds a block shape's connectors from proxy objects, and an
 * IsTextSelected flag focuses a TextBox and selects all its text. BlockRoutingService takes each
 * route from the base router and adds or recentres points along straight runs. For a new
 * BlockConnection with three points, it uses the points that BlockConnection.ModifyMidpoints
 * computes instead. BlockConnection re-places its start tag and recomputes those midpoints on
 * every geometry update. It keeps the new midpoints only when no leg crosses a shape in the parent
 * BlockDiagram.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Models;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.CustomControls
{
    public static class AttachedProperties
    {
        /// <summary>
        /// Changes run OnConnectorsChanged; the null default means nothing is built until a
        /// collection is set.
        /// </summary>
        public static readonly DependencyProperty ConnectorsProperty =
            DependencyProperty.RegisterAttached("Connectors", typeof(IEnumerable<ConnectorProxy>),
                typeof(AttachedProperties),
                new PropertyMetadata(null, OnConnectorsChanged));

        public static IEnumerable<ConnectorProxy> GetConnectors(DependencyObject obj)
        {
            return (IEnumerable<ConnectorProxy>)obj.GetValue(AttachedProperties.ConnectorsProperty);
        }

        public static void SetConnectors(DependencyObject obj, IEnumerable<ConnectorProxy> value)
        {
            obj.SetValue(AttachedProperties.ConnectorsProperty, value);
        }

        /// <summary>
        /// Acts only when the target is a BaseBlockShape and the new value is a non-null
        /// collection, so setting null leaves the existing connectors in place.
        /// </summary>
        private static void OnConnectorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseBlockShape shape = d as BaseBlockShape;
            IEnumerable<ConnectorProxy> connectors = e.NewValue as IEnumerable<ConnectorProxy>;

            if (shape != null && connectors != null)
            {
                shape.Connectors.Clear();
                // The larger of the top/bottom count and the left/right count is given to every
                // connector. For example, 3 top/bottom and 2 left/right connectors give 3. A
                // connector of any other type counts toward neither.
                int maxConnectorCount = Math.Max(connectors.Count(c => c.Type == PortType.Bottom || c.Type == PortType.Top),
                    connectors.Count(c => c.Type == PortType.Right || c.Type == PortType.Left));

                foreach (var conn in connectors)
                {
                    // Each proxy becomes a new BlockConnector, with its Position used as the
                    // connector Offset.
                    shape.Connectors.Add(new BlockConnector
                    {
                        Name = conn.Name,
                        Offset = conn.Position,
                        Type = conn.Type,
                        Description = conn.Description,
                        PortId = conn.PortId,
                        BlockConnectorCount = maxConnectorCount
                    });
                }
            }
        }

        public static readonly DependencyProperty IsTextSelectedProperty =
            DependencyProperty.RegisterAttached("IsTextSelected", typeof(bool),
                typeof(AttachedProperties),
                new PropertyMetadata(false, OnIsTextSelectedPropertyChanged));

        public static bool GetIsTextSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(AttachedProperties.IsTextSelectedProperty);
        }

        public static void SetIsTextSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(AttachedProperties.IsTextSelectedProperty, value);
        }

        /// <summary>
        /// Only a change to true on a TextBox does anything. WPF runs this callback only when the
        /// value changes, so the flag must go back to false before a later true selects the text
        /// again.
        /// </summary>
        private static void OnIsTextSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox txt = d as TextBox;
            if ((bool)e.NewValue == true && txt != null)
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(delegate ()
                {
                    try
                    {
                        txt.Focus();
                        txt.SelectAll();
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and then rethrown, so it still escapes the
                        // dispatcher operation.
                        EventLog.LogError("Failed to select text property. Exception: {0}", ex.ToString());
                        throw;
                    }

                }), DispatcherPriority.Loaded);
        }
    }


    public class BlockRoutingService : RoutingService
    {
        /// <summary>
        /// When true, the straight-run smoothing below is skipped; the BlockConnection replacement
        /// still applies.
        /// </summary>
        public bool IsManipulation;
        public BlockRoutingService(IGraphInternal graph) : base(graph) { }

        public override ConnectionRoute FindExtendedRoute(IConnection connection)
        {
            // && binds tighter than ||, so the flag is cleared when either existing end is
            // selected.
            if (connection.Source != null && connection.Source.IsSelected || connection.Target != null && connection.Target.IsSelected)
                connection.IsModified = false;

            var route = base.FindExtendedRoute(connection);

            if (!IsManipulation)
            {
                // Points are inserted while looping and Count is re-read on each pass, so inserted
                // points become part of the walk.
                for (int i = 0; i < route.Points.Count - 1; i++)
                {
                    Point point = route.Points[i];
                    Point nextPoint = route.Points[i + 1];
                    bool movedToMiddle = false;

                    if (i > 0)
                    {
                        Point prevPoint = route.Points[i - 1];
                        // A point in the middle of a straight vertical or horizontal run is
                        // recentred between its neighbours. For example, (10,0), (10,10), (10,40)
                        // becomes (10,0), (10,20), (10,40).
                        if (Math.Abs(prevPoint.X - point.X) < double.Epsilon && Math.Abs(point.X - nextPoint.X) < double.Epsilon)
                        {
                            movedToMiddle = true;
                            route.Points[i] = new Point(point.X, Middle(prevPoint.Y, nextPoint.Y));
                        }
                        else if (Math.Abs(prevPoint.Y - point.Y) < double.Epsilon && Math.Abs(point.Y - nextPoint.Y) < double.Epsilon)
                        {
                            movedToMiddle = true;
                            route.Points[i] = new Point(Middle(prevPoint.X, nextPoint.X), point.Y);
                        }
                    }

                    // When the point was not recentred and the segment to the next point is
                    // vertical, a midpoint is inserted. This happens only when the next point is
                    // the last one or the run does not continue vertically after it. For example,
                    // (5,0)→(5,30) gets (5,15). Then i++ with continue skips the inserted point
                    // and the horizontal check.
                    if (!movedToMiddle)
                    {
                        if (Math.Abs(point.X - nextPoint.X) < double.Epsilon)
                        {
                            if (i + 2 > route.Points.Count - 1 || Math.Abs(route.Points[i + 2].X - nextPoint.X) > double.Epsilon)
                            {
                                route.Points.Insert(i + 1, new Point(point.X, Middle(point.Y, nextPoint.Y)));
                                i++;
                                continue;
                            }
                        }

                        // The same insertion for a horizontal segment: (0,8)→(60,8) gets (30,8).
                        if (Math.Abs(point.Y - nextPoint.Y) < double.Epsilon)
                        {
                            if (i + 2 > route.Points.Count - 1 || Math.Abs(route.Points[i + 2].Y - nextPoint.Y) > double.Epsilon)
                            {
                                route.Points.Insert(i + 1, new Point(Middle(point.X, nextPoint.X), point.Y));
                                i++;
                            }
                        }
                    }
                }
            }

            var blockConnection = connection as BlockConnection;

            // Only a connection that is still new, has midpoint modification enabled and has
            // exactly three points gets this. Its whole route is replaced by the points
            // ModifyMidpoints computes, without collision checks being skipped. NewConnection
            // turns false in OnApplyTemplate, so this applies only before the template is applied.
            if (blockConnection != null && blockConnection.ModifyMidPointEnabled && blockConnection.NewConnection && blockConnection.ConnectionPoints.Count == 3)
            {
                route.Points.Clear();
                blockConnection.ModifyMidpoints();
                route.Points.AddRange(blockConnection.ConnectionPoints);
            }

            return route;
        }

        /// <summary>
        /// Halfway value, independent of argument order: Middle(40, 10) = 10 + 30/2 = 25.
        /// </summary>
        public static double Middle(double first, double second)
        {
            return Math.Min(first, second) + Math.Abs(first - second) / 2;
        }
    }

    public class BlockConnection : RadDiagramConnection
    {
        public bool ModifyMidPointEnabled { get; set; } = true;

        public bool NewConnection { get; set; } = true;

        /// <summary>
        /// Holds the template's "StartTag" child; it stays null if the template has none or it is
        /// not a Border.
        /// </summary>
        private System.Windows.Controls.Border tagBlock;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Geometry is updated straight away so the tag is placed before NewConnection turns
            // false.
            this.tagBlock = this.GetTemplateChild("StartTag") as Border;
            this.UpdateGeometryOverride();
            this.NewConnection = false;
        }

        protected override void UpdateGeometryOverride()
        {
            base.UpdateGeometryOverride();

            if (this.tagBlock != null)
            {
                // The tag's canvas position is relative to the connection's Position. For example,
                // StartPoint (120,80) and Position (100,50) put the tag at Left 20, Top 30.
                Canvas.SetTop(this.tagBlock, this.StartPoint.Y - this.Position.Y);
                Canvas.SetLeft(this.tagBlock, this.StartPoint.X - this.Position.X);
            }

            if (this.ModifyMidPointEnabled)
            {
                this.ModifyMidpoints();
            }
        }

        /// <summary>
        /// Does anything only with exactly three connection points. All three are placed on one
        /// vertical line: mod1 level with the source, mod2 halfway and mod3 level with the target.
        /// The route then runs horizontally, vertically, then horizontally.
        /// </summary>
        public void ModifyMidpoints(bool detectCollisions = true)
        {
            var points = this.ConnectionPoints;

            var source = this.StartPoint;

            var target = this.EndPoint;

            if (points.Count == 3)
            {
                var x1 = source.X;
                var y1 = source.Y;
                var x2 = target.X;
                var y2 = target.Y;

                var height = Math.Abs(y1 - y2);
                var width = Math.Abs(x1 - x2);

                if (height >= 0)
                {
                    // The shift right of the source grows with height as 1 − 1/(0.01·height + 1).
                    // For example, height 100 gives 0.5, so a width of 200 puts the line at x1 +
                    // 100. Height 0 gives x1 itself.
                    var finalWidth = width * (1 - 1 / (0.01 * height + 1));
                    if (height <= 0)
                        finalWidth = 0;

                    var modifiedMidPointXValue = x1 + finalWidth;
                    var modifiedMidPointY1Value = source.Y;
                    var modifiedMidPointY2Value = target.Y;

                    // True when the source is lower on screen; y4 is the vertical midpoint of
                    // source and target.
                    bool sourceBelowTarget = modifiedMidPointY1Value > modifiedMidPointY2Value;
                    var y3 = modifiedMidPointY1Value;
                    // Example: source Y 300 and target Y 100 give y4 = 100 + 200/2 = 200.
                    var y4 = Math.Abs(modifiedMidPointY1Value - modifiedMidPointY2Value) / 2 + (sourceBelowTarget ? modifiedMidPointY2Value : modifiedMidPointY1Value);
                    var y5 = modifiedMidPointY2Value;

                    var mod1 = new Point(modifiedMidPointXValue, y3);
                    var mod2 = new Point(modifiedMidPointXValue, y4);
                    var mod3 = new Point(modifiedMidPointXValue, y5);



                    // The vertical leg is checked as one segment from mod1 to mod3. If any leg
                    // collides and detectCollisions is true, the current points stay unchanged.
                    if ((!CollisionDetected(source, mod1) && !CollisionDetected(mod1, mod3) && !CollisionDetected(mod3, target)) ||
                        !detectCollisions)
                    {
                        this.ConnectionPoints[0] = mod1;
                        this.ConnectionPoints[1] = mod2;
                        this.ConnectionPoints[2] = mod3;
                    }
                }
            }
        }

        /// <summary>
        /// Segments here are axis-aligned. Swapping when either coordinate of start is larger
        /// orders the endpoints so first is not past second along the axis the segment runs on.
        /// </summary>
        private bool CollisionDetected(Point start, Point end)
        {
            var startAfterEnd = start.X > end.X || start.Y > end.Y;

            var first = startAfterEnd
                ? new Point(end.X, end.Y)
                : new Point(start.X, start.Y);

            var second = startAfterEnd
                ? new Point(start.X, start.Y)
                : new Point(end.X, end.Y);

            BlockDiagram parentContainer = this.ParentOfType<BlockDiagram>();

            if (parentContainer != null)
            {
                foreach (var shape in parentContainer.Shapes)
                {
                    var shapeLocation = shape.Bounds;

                    var bottomGreaterThanTop = shapeLocation.Bottom > shapeLocation.Top;
                    var leftGreaterThanRight = shapeLocation.Left > shapeLocation.Right;

                    // verticalSpan holds the shape's top and bottom as (larger, smaller) and
                    // horizontalSpan its left and right as (smaller, larger).
                    var verticalSpan = bottomGreaterThanTop
                        ? new Point(shapeLocation.Bottom, shapeLocation.Top)
                        : new Point(shapeLocation.Top, shapeLocation.Bottom);

                    var horizontalSpan = leftGreaterThanRight
                        ? new Point(shapeLocation.Right, shapeLocation.Left)
                        : new Point(shapeLocation.Left, shapeLocation.Right);

                    // A segment with an endpoint strictly inside the shape's vertical span
                    // collides when its X range crosses the shape's left or right edge. An
                    // endpoint lying exactly on an edge does not count.
                    if ((first.Y < verticalSpan.X && first.Y > verticalSpan.Y) || (second.Y < verticalSpan.X && second.Y > verticalSpan.Y))
                    {
                        if (first.X < horizontalSpan.X && second.X > horizontalSpan.X || first.X < horizontalSpan.Y && second.X > horizontalSpan.Y)
                        {
                            return true;
                        }
                    }

                    // The matching test for the other axis: an endpoint strictly inside the
                    // horizontal span and a Y range that crosses the top or bottom edge.
                    if ((first.X > horizontalSpan.X && first.X < horizontalSpan.Y) || (second.X > horizontalSpan.X && second.X < horizontalSpan.Y))
                    {
                        if (first.Y < verticalSpan.Y && second.Y > verticalSpan.Y || first.Y < verticalSpan.X && second.Y > verticalSpan.X)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // With no BlockDiagram ancestor every segment counts as colliding, so
                // collision-checked midpoints are never applied.
                return true;
            }

            return false;
        }
    }
}
