/*
 * Keeps a bound CommentModel's Position in step with the shape as it moves on the diagram; shapes
 * with any other data context only move.
 */
namespace FenriRix.CustomControls
{
    using System.Windows;
    using FenriRix.Models;
    using Telerik.Windows.Controls.Diagrams;

    public class CommentShape : RadDiagramShapeBase
    {
        protected override void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            base.OnPositionChanged(oldPosition, newPosition);

            var commentModel = this.DataContext as CommentModel;
            if (commentModel != null)
            {
                commentModel.Position = newPosition;
            }
        }
    }
}
