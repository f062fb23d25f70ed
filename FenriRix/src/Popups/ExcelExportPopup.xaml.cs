using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for ExcelExportPopup.xaml
    /// </summary>
    public partial class ExcelExportPopup : UserControl
    {
        public ExcelExportPopup()
        {
            InitializeComponent();
        }
    }
}
