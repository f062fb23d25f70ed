// Stand-in for Telerik UI for WPF (diagram commands, constants and event data), written from the calls FenriRix makes.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>Commands RadDiagram handles (class bindings, so a derived diagram's own bindings come first).</summary>
    public static class DiagramCommands
    {
        public static readonly RoutedUICommand Copy = Create("Copy", new KeyGesture(Key.C, ModifierKeys.Control));
        public static readonly RoutedUICommand Paste = Create("Paste", new KeyGesture(Key.V, ModifierKeys.Control));
        public static readonly RoutedUICommand Delete = Create("Delete", new KeyGesture(Key.Delete));
        public static readonly RoutedUICommand Undo = Create("Undo", new KeyGesture(Key.Z, ModifierKeys.Control));
        public static readonly RoutedUICommand Redo = Create("Redo", new KeyGesture(Key.Y, ModifierKeys.Control));

        private static RoutedUICommand Create(string name, KeyGesture gesture)
        {
            return new RoutedUICommand(name, name, typeof(DiagramCommands), new InputGestureCollection { gesture });
        }
    }

    public static class DiagramConstants
    {
        /// <summary>How near (in diagram units) the pointer must come to a connector to activate it.</summary>
        public static double ConnectorActivationRadius = 20;
    }

    public class ConnectorActivationChangedEventArgs : EventArgs
    {
        public ConnectorActivationChangedEventArgs(IConnector connector)
        {
            this.Connector = connector;
        }

        /// <summary>The connector now under the pointer, or null.</summary>
        public IConnector Connector { get; private set; }
    }

    public class DiagramItemsChangedEventArgs : EventArgs
    {
        public DiagramItemsChangedEventArgs(IEnumerable<object> newItems, IEnumerable<object> oldItems)
        {
            this.NewItems = newItems ?? new object[0];
            this.OldItems = oldItems ?? new object[0];
        }

        public IEnumerable<object> NewItems { get; private set; }

        public IEnumerable<object> OldItems { get; private set; }
    }

    public class DiagramZoomEventArgs : RoutedEventArgs
    {
    }

    public class ManipulationRoutedEventArgs : RoutedEventArgs
    {
        public ManipulationStatus ManipulationStatus { get; set; }

        public IConnection Connection { get; set; }

        /// <summary>The connector the manipulation starts from or ends on, or null.</summary>
        public IConnector Connector { get; set; }

        /// <summary>The shape under the pointer, or null.</summary>
        public IShape Shape { get; set; }

        public IConnectionEditPoint ManipulationPoint { get; set; }

        /// <summary>The pointer in diagram coordinates.</summary>
        public Point CurrentPosition { get; set; }
    }
}
