using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for ExportPopup.xaml (ExportPopup.xaml.cs holds its view model).
    /// </summary>
    public partial class ExportPopup : UserControl
    {
        public ExportPopup()
        {
            InitializeComponent();
        }
    }
}
