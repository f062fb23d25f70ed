using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for NewProjectPopup.xaml
    /// </summary>
    public partial class NewProjectPopup : UserControl
    {
        public NewProjectPopup()
        {
            InitializeComponent();
        }
    }
}
