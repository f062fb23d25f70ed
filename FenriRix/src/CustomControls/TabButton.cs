/*
 * A button whose label can be edited in place. Double-clicking with the left button turns on
 * IsInEditMode and focuses the template's PART_ButtonTextBox. Return, Escape or losing focus turns
 * editing off, and Escape restores the text captured when editing began. All handlers are wired in
 * OnApplyTemplate, and only when the template contains that named textbox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RenvarelLib.Logging;

namespace FenriRix.CustomControls
{
    public class TabButton : Button
    {
        /// <summary>
        /// Defaults to false. The old-text capture lives in the CLR setter, so it runs only for
        /// assignments made through IsInEditMode.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(TabButton), new PropertyMetadata(false));
        private string oldText;
        private TextBox textBox;

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set
            {
                // The text is captured only while not already editing, so Escape can restore the
                // value from when editing began.
                if (!IsInEditMode)
                {
                    oldText = textBox?.Text ?? "";
                }
                SetValue(IsInEditModeProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            textBox = Template.FindName("PART_ButtonTextBox", this) as TextBox;
            if (textBox != null)
            {
                textBox.KeyDown += textBox_KeyDown;
                textBox.LostFocus += textBox_LostFocus;
                this.MouseDoubleClick += TabButton_MouseDoubleClick;
            }

        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                if (e.Key == Key.Escape)
                {
                    textBox.Text = oldText;
                }

                IsInEditMode = false;
                //NOTE: since the focus is gone, the textbox is no longer visible (changed in view-only mode)
                //we need to fix the focus to be on a control in view-mode
                var parentElement = textBox.Parent as FrameworkElement;
                // Climbs logical parents until a focusable element is found. If none is found,
                // parentElement ends as null and the scope's focused element is cleared.
                while (parentElement != null && !parentElement.Focusable)
                {
                    parentElement = parentElement.Parent as FrameworkElement;
                }
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(textBox), parentElement);
                // Keyboard focus is then dropped, leaving only the logical focus set above.
                Keyboard.ClearFocus();

            }
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        private void TabButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.IsInEditMode = true;
                // Focusing is queued at Input priority, which runs after pending data-binding and
                // render work. This lets the textbox shown by the edit-mode change accept focus.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                {
                    try
                    {
                        textBox.Focus();
                        Keyboard.Focus(textBox);

                    }
                    catch (Exception exception)
                    {
                        // The failure is logged and then rethrown, so the dispatcher still sees
                        // the exception.
                        EventLog.LogError("Failed on double click. Exception: {0}", exception.ToString());
                        throw;
                    }
                }));

                // This runs before the queued focus call and puts the caret at the end of the
                // text, for example index 5 for "Tab 1".
                textBox.CaretIndex = textBox.Text.Length;
            }
        }
    }

}
