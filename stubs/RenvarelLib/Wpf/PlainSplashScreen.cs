// Stand-in for the maker's support library (RenvarelLib): a plain splash window.
using System.Windows;

namespace RenvarelLib.Wpf.Windows
{
    public class PlainSplashScreen : Window
    {
        public PlainSplashScreen()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
        }
    }
}
