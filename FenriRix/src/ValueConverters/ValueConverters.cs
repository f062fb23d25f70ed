using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using FenriRix.Core;
using FenriRix.Base;
using System.Windows.Data;
using System.Windows.Controls;

namespace FenriRix.ValueConverters
{
	/// <summary>
	/// binding of multiple values: image of block connector and boolean stating whether or not it is connected to a neighbouring block
	/// </summary>
	public class PortTypeToConnectorImageConverter : IMultiValueConverter
	{
		/// <summary>
		/// Expects values[0] to be a PortType and values[1] a bool; a null or non-bool second value
		/// counts as not highlighted.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			PortType portType = (PortType)values[0];
			bool isHighlighted = (values[1] as bool?) == true;
		    if (isHighlighted)
			{
				// The highlighted image for each port is the plain file name with a "-highlight"
				// suffix, so both switches must list the same ports.
				switch (portType)
				{
					case PortType.MiddleLeft:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-1-highlight.png", UriKind.Relative));
					case PortType.MiddleRight:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-2-highlight.png", UriKind.Relative));
					case PortType.RightTop:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-4-highlight.png", UriKind.Relative));
					case PortType.LeftTop:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-3-highlight.png", UriKind.Relative));
					case PortType.MiddleTop:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-5-highlight.png", UriKind.Relative));
				}
			}
			else
			{
				switch (portType)
				{
					case PortType.MiddleLeft:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-1.png", UriKind.Relative));
					case PortType.MiddleRight:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-2.png", UriKind.Relative));
					case PortType.RightTop:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-4.png", UriKind.Relative));
					case PortType.LeftTop:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-3.png", UriKind.Relative));
					case PortType.MiddleTop:
						return new BitmapImage(new Uri(@"../Images/Other/connection-point-5.png", UriKind.Relative));
				}
			}

			// Any port type not listed gets no image.
			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way binding only; pushing a value back throws.
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Gives the connector image a margin that depends on which side its port is on and on the
	/// z-index.
	/// </summary>
	public class PortTypeToConnectorMarginConverter : IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var portType = (PortType)value[0];
			// Expects values[1] to be a boxed int; any other type makes the cast throw.
			int zIndex = (int)value[1];

			int verticalOffset;//this offsets the image vertically so that it points towards the top right port
			// Higher z-index means less lift: above 4 gives 0, exactly 4 gives -2, and 4 or less
			// below that gives -6.
			if (zIndex > 4)
			{
				verticalOffset = 0;
			}
			else if (zIndex > 3)
			{
				verticalOffset = -2;
			}
			else
			{
				verticalOffset = -6;
			}

			switch (portType)
			{
				//things on the left need to have a negative margin on the left and same for bottom and right for things on right
				//apparently when rotating the images it just sets margin negatively though
				case PortType.MiddleLeft:
				case PortType.MiddleRight:
				case PortType.MiddleTop:
					// Left, right and middle-top ports pull the image 12 units out on the left;
					// the same vertical offset goes on top and bottom.
					return new Thickness(-12, verticalOffset, 0, verticalOffset);
				case PortType.RightTop:
				case PortType.LeftTop:
					return new Thickness(0, verticalOffset, -12, verticalOffset);
			}

			// Any port type not listed gets no margin.
			return null;
		}
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Binding view model to view (because of the ContentControl displaying the UserControl with RoutedViewHost as an overlay)
	/// </summary>
	[ValueConversion(sourceType: typeof(BaseViewModel), targetType: typeof(UserControl))]
	public class ViewModelToViewConverter : IValueConverter
	{
		/// <summary>
		/// Returns the screen whose DataContext is this view model, or null if there are no screens
		/// or none match.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (ScreenManager.Screens == null)
				return null;
			else
				return ScreenManager.Screens.FirstOrDefault(s => s.DataContext == value);
		}

		/// <summary>
		/// Going back to the view model is not supported and always gives null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
