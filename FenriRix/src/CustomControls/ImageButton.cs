/*
 * Button carrying four extra dependency properties for its template or styles to use: a hover
 * background brush, a normal and a disabled image source, and a boolean toggle value. The class
 * only registers them and exposes wrappers over GetValue and SetValue, so any visual effect comes
 * from the XAML that binds to them.
 */
namespace FenriRix.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ImageButton : Button
    {
        /// <summary>
        /// Brush and image properties default to null, so an unset one yields null and the template
        /// must cope with that.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.Register(
                "HoverBackground",
                typeof(Brush),
                typeof(ImageButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(
                "ImageSource",
                typeof(ImageSource),
                typeof(ImageButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty DisabledImageSourceProperty =
            DependencyProperty.Register(
                "DisabledImageSource",
                typeof(ImageSource),
                typeof(ImageButton),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to false, which keeps the bool cast in the wrapper's getter from ever unboxing
        /// null.
        /// </summary>
        public static readonly DependencyProperty ToggleValueProperty =
            DependencyProperty.Register(
                "ToggleValue",
                typeof(bool),
                typeof(ImageButton),
                new PropertyMetadata(false));

        /// <summary>
        /// Bindings, styles and XAML set the dependency property directly and bypass these
        /// accessors, so logic added here would not run in those cases.
        /// </summary>
        public Brush HoverBackground
        {
            get
            {
                return (Brush)GetValue(HoverBackgroundProperty);
            }
            set
            {
                SetValue(HoverBackgroundProperty, value);
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public ImageSource DisabledImageSource
        {
            get
            {
                return (ImageSource)GetValue(DisabledImageSourceProperty);
            }
            set
            {
                SetValue(DisabledImageSourceProperty, value);
            }
        }

        public bool ToggleValue
        {
            get
            {
                return (bool)GetValue(ToggleValueProperty);
            }
            set
            {
                SetValue(ToggleValueProperty, value);
            }
        }
    }
}
