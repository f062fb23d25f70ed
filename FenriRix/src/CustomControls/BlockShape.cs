/*
 * A diagram shape that sends keyboard focus to its first descendant TextBox on double-click, and
 * writes each new position back to a BlockModel data context.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenriRix.Models;
using Telerik.Windows.Controls;

namespace FenriRix.CustomControls
{
    public class BlockShape : BaseBlockShape
    {
        public BlockShape()
        {
            this.MouseDoubleClick += this.BlockShape_MouseDoubleClick;
        }

        private void BlockShape_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var firstChild = this.ChildrenOfType<TextBox>().FirstOrDefault();

            if (firstChild != null)
            {
                Keyboard.Focus(firstChild);

                // Marked handled only when a TextBox exists; otherwise the double-click continues
                // unhandled.
                e.Handled = true;
            }
        }

        protected override void OnPositionChanged(Point oldPosition, Point newPosition)
        {
            base.OnPositionChanged(oldPosition, newPosition);

            var activeBlock = this.DataContext as BlockModel;

            // The position is written back only when the DataContext is a BlockModel; any other
            // context is left untouched.
            if (activeBlock != null)
            {
                activeBlock.Position = newPosition;
            }
        }
    }
}
