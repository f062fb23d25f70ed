/*
 * Base for popup view models that ask to be closed by raising PopupCloseRequested with themselves
 * as sender, either directly or through the bound CloseCommand.
 */
using System;
using System.Windows.Input;
using RenvarelLib.Events;
using RenvarelLib.Wpf.Commands;

namespace FenriRix.Core
{
    public abstract class PopupViewModel : BaseViewModel
    {
        public ICommand CloseCommand { get; private set; }

        protected PopupViewModel()
        {
            // The command ignores its parameter and only raises the close request; the popup does
            // not close itself.
            CloseCommand = new AsyncRelayCommand(a =>
            {
                ClosePopup();
            });
        }

        protected void ClosePopup()
        {
            EventHelper.FireEvent(this, PopupCloseRequested);
        }

        public event EventHandler PopupCloseRequested;
    }
}
