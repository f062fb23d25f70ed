/*
 * Backs the search popup: SearchCommand raises SearchExecuted, and while the popup is initialized
 * the view model handles that event itself, forwarding the text and the match-case and whole-word
 * options to the imported ProgrammingViewModel. Initialize and Deinitialize must be paired, since
 * each Initialize adds the handler once more.
 */
using FenriRix.Core;
using FenriRix.Screens;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using RenvarelLib.Wpf.Commands;
using RenvarelLib.Events;

namespace FenriRix.Popups
{
    [Export]
    public class SearchViewModel : PopupViewModel
    {
        [Import]
        private ProgrammingViewModel ProgrammingViewModel { get; set; }

        public string SearchText { get; set; }

        public bool IsMatchCase { get; set; }

        public bool IsMatchWholeWord { get; set; }

        public bool IsTextBoxFocused { get; set; }

        #region Events

        public event EventHandler SearchExecuted;

        #endregion

        #region Commands

        public ICommand SearchCommand { get; private set; }

        #endregion

        public SearchViewModel()
        {
            SearchCommand = new RelayCommand(_ => EventHelper.FireEvent(this, SearchExecuted));

            // Changing from false to true so the text box gets focus.
            IsTextBoxFocused = false;
            // The handler is added once per Initialize and removed in Deinitialize; two Initialize
            // calls without a Deinitialize would forward each search twice.
            IsTextBoxFocused = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            SearchExecuted += SearchViewModel_SearchExecuted;
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
            SearchExecuted -= SearchViewModel_SearchExecuted;
        }

        private void SearchViewModel_SearchExecuted(object sender, EventArgs e)
        {
            ProgrammingViewModel.ProgrammingViewModel_SearchCommand(sender, e, SearchText, IsMatchCase, IsMatchWholeWord);
        }

    }
}
