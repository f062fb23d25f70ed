using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for AddRemoveUserPopup.xaml
    /// </summary>
    public partial class AddRemoveUserPopup : UserControl
    {
        public AddRemoveUserPopup()
        {
            InitializeComponent();
        }
    }
}
