using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for ExportPopup.xaml
    /// </summary>
    public partial class ExportPopup : UserControl
    {
        public ExportPopup()
        {
            InitializeComponent();
        }
    }
}
