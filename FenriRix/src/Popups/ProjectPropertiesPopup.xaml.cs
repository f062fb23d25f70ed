using System.Windows.Controls;

namespace FenriRix.Popups
{
    /// <summary>
    /// Interaction logic for ProjectPropertiesPopup.xaml
    /// </summary>
    public partial class ProjectPropertiesPopup : UserControl
    {
        public ProjectPropertiesPopup()
        {
            InitializeComponent();
        }
    }
}
