/*
 * Diagram text tool that drops a new editable comment shape where the user clicks. A mouse-up
 * while the tool is active, or any double-click, calls CreateCommentBox. That method adds a
 * CommentShape 100 wide in edit mode, clears the rectangle selection and hands control back to the
 * primary tool. Every handler returns false.
 */
namespace FenriRix.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Telerik.Windows.Diagrams.Core;

    public class CommentTool : TextTool
    {
        #region Methods

        public override bool MouseUp(PointerArgs e)
        {
            if (this.IsActive == true)
            {
                this.CreateCommentBox(e);
            }

            return false;
        }

        public override bool MouseDoubleClick(PointerArgs e)
        {
            this.CreateCommentBox(e);

            return false;
        }

        public override bool MouseMove(PointerArgs e)
        {
            if (this.IsActive == true)
            {
                this.Cursor = Cursors.IBeam;
            }

            return false;
        }

        private void CreateCommentBox(PointerArgs e)
        {
            // Places the shape 10 units above the transformed pointer point; for example, a click
            // at (200, 50) gives (200, 40).
            var currTextBoxPosition = new Point(e.TransformedPoint.X, e.TransformedPoint.Y - 10);
            var graph = this.Graph;

            var commentShape = new CommentShape
                               {
                                   Width = 100,
                                   Position = currTextBoxPosition,
                                   IsInEditMode = true
                               };

            graph.AddShape(commentShape);
            this.Graph.UpdateRectSelection(System.Windows.Rect.Empty);             
            this.ToolService.ActivatePrimaryTool();  
        }
        #endregion
    }
}
