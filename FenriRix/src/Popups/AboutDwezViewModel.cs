/*
 * Exported popup view model for the about dialog, adding nothing to PopupViewModel.
 */
using System.ComponentModel.Composition;
using FenriRix.Core;

namespace FenriRix.Popups
{
    [Export]
    public class AboutDwezViewModel : PopupViewModel
    {
        public AboutDwezViewModel()
        {
        }
    }
}
