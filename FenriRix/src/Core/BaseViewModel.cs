/*
 * Gives view models shared access to the application Session and MainWindowViewModel, both filled
 * in by MEF through the [Import] attributes. It also provides empty Initialize/Deinitialize hooks
 * and busy-state helpers that change Session and the main window on the UI thread.
 */
using System.ComponentModel.Composition;
using FenriRix.Base;
using RenvarelLib.Wpf.ViewModels;
using FenriRix.Utilities;
using FenriRix.Windows;
namespace FenriRix.Core
{
    public abstract class BaseViewModel : RenvarelViewModel
    {
        private Session _Session;

        [Import]
        public Session Session
        {
            get { return _Session; }
            set { SetProperty(ref _Session, value); }
        }

        [Import]
        public MainWindowViewModel MainWindowViewModel { get; set; }

        /// <summary>
        /// No-op hooks for subclasses to override; this class never calls them itself.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public virtual void Deinitialize()
        {
        }

        protected void SetBusy(BusyPopupType type = BusyPopupType.General)
        {
            // Dispatcher.Invoke runs synchronously, so a caller on a background thread waits until
            // the busy flags are set; if either import is still null, the NullReferenceException
            // surfaces through Invoke.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Session.IsBusy = true;
                Session.ShowBusy = true;
                MainWindowViewModel.BusyPopupType = type;
            });
        }

        protected void UnsetBusy()
        {
            // Clears IsBusy through the same synchronous UI-thread dispatch that SetBusy uses.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Session.IsBusy = false;
                Session.ShowBusy = true;
            });
        }
    }
}
