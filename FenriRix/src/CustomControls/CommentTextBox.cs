/*
 * A multi-line text box for comments inside a Telerik diagram. When it loses keyboard focus while
 * holding only whitespace or nothing, it removes the diagram shape that contains it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.CustomControls
{
    public class CommentTextBox : TextBox
    {
        private int currentCaretIndex;
        public CommentTextBox()
        {
            AcceptsReturn = true;

            LostKeyboardFocus += CommentTextBox_OnLostKeyboardFocus;
            TextChanged += CommentTextBox_TextChanged;
        }

        private void CommentTextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            if (Text.Trim().Length == 0)
            {
                // Walks up from this control through its ancestors. The nearest IShape and the
                // nearest RadDiagram each win.
                var parents = DependencyObjectHelper.GetSelfAndAncestors(this).ToList();

                var shape = parents.FirstOrDefault(s => s is IShape) as IShape;
                var diagram = parents.FirstOrDefault(r => r is RadDiagram) as RadDiagram;
                if (shape != null)
                {
                    // The shape is removed only when a shape is found. If there is no RadDiagram
                    // ancestor, the shape is left in place.
                    diagram?.RemoveShape(shape, false);
                }

            }
        }

        private void CommentTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (currentCaretIndex != 0)
            {
                this.CaretIndex = currentCaretIndex + 1;
                currentCaretIndex = 0;
            }
        }
    }


}
