using System.Windows;
using FenriRix.Base;
using Telerik.Windows.Controls;

namespace FenriRix.CustomControls
{
    /// <summary>
    /// One port of a block shape: its port type and id, the text shown for it and whether a link
    /// being dragged may end on it. BlockConnectorCount is the number of ports on the busier side
    /// of the block, which a style can use to size the port.
    /// </summary>
    public class BlockConnector : RadDiagramConnector
    {
        public static readonly DependencyProperty HighlightedProperty =
            DependencyProperty.Register("Highlighted", typeof(bool), typeof(BlockConnector), new PropertyMetadata(false));

        public PortType Type { get; set; }

        public int PortId { get; set; }

        public string Description { get; set; }

        public int BlockConnectorCount { get; set; }

        public bool Highlighted
        {
            get { return (bool)GetValue(HighlightedProperty); }
            set { SetValue(HighlightedProperty, value); }
        }
    }
}
