using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for AboutDwezPopup.xaml
    /// </summary>
    public partial class AboutDwezPopup : UserControl
    {
        public AboutDwezPopup()
        {
            InitializeComponent();
        }
    }
}
