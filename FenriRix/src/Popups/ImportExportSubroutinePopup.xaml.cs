using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for ImportExportSubroutinePopup.xaml
    /// </summary>
    public partial class ImportExportSubroutinePopup : UserControl
    {
        public ImportExportSubroutinePopup()
        {
            InitializeComponent();
        }
    }
}
