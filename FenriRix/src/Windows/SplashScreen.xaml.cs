/*
 * Splash window that binds to itself and shows the localized "SystemVersion" label followed by the
 * file version of the executing assembly.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using FenriRix.Utilities;

namespace FenriRix.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach SystemVersion without a separate view model.
            this.DataContext = this;
        }

        public string SystemVersion
        {
            get
            {
                var version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                return string.Format("{0} {1}", CultureManager.GetLocalizedString("SystemVersion"), version.FileVersion);
            }
            // Assigned values are discarded; reads always return the computed text.
            set { }
        }
    }
}
