using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for UploadPopup.xaml
    /// </summary>
    public partial class UploadPopup : UserControl
    {
        public UploadPopup()
        {
            InitializeComponent();
        }
    }
}
