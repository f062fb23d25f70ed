using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for RenamePopup.xaml
    /// </summary>
    public partial class RenamePopup : UserControl
    {
        public RenamePopup()
        {
            InitializeComponent();
        }
    }
}
