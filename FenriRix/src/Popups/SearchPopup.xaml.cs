/*
 * Code-behind for a search popup that builds its XAML-defined content and, once the search text
 * box loads, gives it keyboard focus so typing goes straight into it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenriRix.Popups
{
    //============================================================================
    /// <summary>
    /// Interaction logic for SearchPopup.xaml
    /// </summary>
    public partial class SearchPopup : UserControl
    {
        //----------------------------------------------------------------------------
        public SearchPopup()
        {
            // Builds the control from its XAML markup, which also connects the handler below to
            // the text box's Loaded event.
            this.InitializeComponent();
        }
        //----------------------------------------------------------------------------
        private void SearchTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is requested on Loaded, once the box is part of the live element tree, rather
            // than in the constructor.
            Keyboard.Focus(sender as IInputElement);
        }
        //----------------------------------------------------------------------------
    }
    //============================================================================
}
