// Stand-in for Telerik UI for WPF (tree and dependency-property helpers), written from the calls FenriRix makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type T, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            return element == null ? null : DependencyObjectHelper.GetSelfAndAncestors(element).Skip(1).OfType<T>().FirstOrDefault();
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>All visual descendants of type T, in depth-first order.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            List<T> found = new List<T>();
            Collect(element, found);
            return found;
        }

        private static void Collect<T>(DependencyObject element, List<T> found) where T : DependencyObject
        {
            if (!(element is Visual))
            {
                return;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                {
                    found.Add((T)child);
                }

                Collect(child, found);
            }
        }
    }

    public static class DependencyPropertyExtensions
    {
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata metadata)
        {
            return DependencyProperty.Register(name, propertyType, ownerType, metadata);
        }
    }
}
