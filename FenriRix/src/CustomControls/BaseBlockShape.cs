/*
 * Common shape type the Connectors attached property requires before rebuilding connectors.
 */
using Telerik.Windows.Controls.Diagrams;

namespace FenriRix.CustomControls
{
    public abstract class BaseBlockShape : RadDiagramShapeBase
    {
        protected BaseBlockShape()
        {
        }
    }
}
