using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for AutomaticUpdatePopup.xaml
    /// </summary>
    public partial class AutomaticUpdatePopup : UserControl
    {
        public AutomaticUpdatePopup()
        {
            InitializeComponent();
        }
    }
}
