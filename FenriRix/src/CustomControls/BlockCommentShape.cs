/*
 * Declares a diagram shape type that adds nothing to its Telerik base class.
 */
namespace FenriRix.CustomControls
{
    using System.Windows;
    using Telerik.Windows.Controls.Diagrams;
    using Telerik.Windows.Diagrams.Core;


    public class BlockCommentShape : RadDiagramShapeBase
    {
        public BlockCommentShape()
        {
        }
    }
}
