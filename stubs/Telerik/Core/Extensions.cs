// Stand-in for Telerik UI for WPF (diagram core helpers), written from the calls FenriRix makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Telerik.Windows.Diagrams.Core
{
    public static class CommonExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
            {
                collection.Add(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items.ToList())
            {
                action(item);
            }
        }
    }

    public static class GraphExtensions
    {
        /// <summary>The diagram's shapes followed by its connections.</summary>
        public static IEnumerable<IDiagramItem> DiagramItems(this IGraphInternal graph)
        {
            return graph.Shapes.Cast<IDiagramItem>().Concat(graph.Connections).ToList();
        }
    }

    public static class PointExtensions
    {
        /// <summary>Turns a point relative to the diagram control into diagram coordinates (undoes pan and zoom).</summary>
        public static Point GetTransformedPoint(this Point point, IGraphInternal graph)
        {
            RadDiagram diagram = graph as RadDiagram;
            return diagram == null ? point : diagram.ToDiagramPoint(point);
        }
    }

    public static class DependencyObjectHelper
    {
        /// <summary>The element and its visual (or, outside the visual tree, logical) ancestors, nearest first.</summary>
        public static IEnumerable<DependencyObject> GetSelfAndAncestors(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = GetParent(current))
            {
                yield return current;
            }
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
