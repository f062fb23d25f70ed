/*
 * Provides an attached boolean that keeps a TextBox scrolled to its last line. Turning it on
 * scrolls once and hooks a shared static handler to TextChanged, so every later text change
 * scrolls to the end again. Turning it off removes that handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenriRix.UIHelperClasses
{
	//attachable properties for autoscrolling
	public static class AutoScrollBehavior
	{
		public static readonly DependencyProperty AutoScrollProperty =
			DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(AutoScrollBehavior), new PropertyMetadata(false, AutoScrollPropertyChanged));

		public static void AutoScrollPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			TextBox textBox = obj as TextBox;
			// Objects that are not TextBoxes are ignored in both branches. WPF runs this callback
			// only when the value actually changes, so setting true twice does not subscribe
			// twice.
			if (textBox != null && (bool)args.NewValue)
			{
				textBox.ScrollToEnd();
				textBox.TextChanged += TextBox_TextChanged;
			}
			else if (textBox != null)
			{
				textBox.TextChanged -= TextBox_TextChanged;
			}
		}

		private static void TextBox_TextChanged(object sender, EventArgs eventArgs)
		{
			(sender as TextBox)?.ScrollToEnd();
		}

		public static bool GetAutoScroll(DependencyObject obj)
		{
			return (bool)obj.GetValue(AutoScrollProperty);
		}

		public static void SetAutoScroll(DependencyObject obj, bool value)
		{
			obj.SetValue(AutoScrollProperty, value);
		}
	}
}
