// Stand-in for Telerik UI for WPF (drag-drop), written from the calls FenriRix makes: handlers
// for WPF's own drag-and-drop events on an element, with the drop data and pointer position.
using System;
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public class DragEventArgs : RoutedEventArgs
    {
        private readonly System.Windows.DragEventArgs inner;

        public DragEventArgs(System.Windows.DragEventArgs inner)
        {
            this.inner = inner;
        }

        /// <summary>The dragged data (the DataObject the drag source started with).</summary>
        public object Data
        {
            get { return this.inner.Data; }
        }

        public Point GetPosition(IInputElement relativeTo)
        {
            return this.inner.GetPosition(relativeTo);
        }
    }

    public static class DragDropManager
    {
        public static void AddDragEnterHandler(DependencyObject element, EventHandler<DragEventArgs> handler)
        {
            Add(element, System.Windows.DragDrop.DragEnterEvent, handler);
        }

        public static void AddDragOverHandler(DependencyObject element, EventHandler<DragEventArgs> handler)
        {
            Add(element, System.Windows.DragDrop.DragOverEvent, handler);
        }

        public static void AddDropHandler(DependencyObject element, EventHandler<DragEventArgs> handler)
        {
            Add(element, System.Windows.DragDrop.DropEvent, handler);
        }

        private static void Add(DependencyObject element, RoutedEvent routedEvent, EventHandler<DragEventArgs> handler)
        {
            UIElement target = element as UIElement;
            if (target == null)
            {
                return;
            }

            target.AllowDrop = true;
            target.AddHandler(routedEvent, new DragEventHandler((sender, e) =>
            {
                DragEventArgs args = new DragEventArgs(e);
                handler(sender, args);
                if (args.Handled)
                {
                    e.Handled = true;
                }
            }));
        }
    }
}
