/*
 * Drives a single-text-field popup that both creates and renames pages and subroutines.
 * BuildRenamePopup must be called before the popup is used: it sets the localized title and button
 * text from the popup type, the starting text, and a callback with opaque data. The save command
 * passes that data and the edited text to the callback and then closes the popup. Deinitialize
 * drops the callback and data so nothing from one use carries over to the next.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Core;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;

namespace FenriRix.Popups
{
    [Export]
    public class RenameViewModel : PopupViewModel
    {
        #region Members

        private string _Title;
        public string Title
        {
            get { return this._Title; }
            set { this.SetProperty(ref this._Title, value, "Title"); }
        }

        private string _ButtonTitle;
        public string ButtonTitle
        {
            get { return this._ButtonTitle; }
            set { this.SetProperty(ref this._ButtonTitle, value, "ButtonTitle"); }
        }

        private string _Value;
        public string Value
        {
            get { return this._Value; }
            set { this.SetProperty(ref this._Value, value, "Value"); }
        }

        /// <summary>
        /// Opaque data from the caller, passed back to SaveAction unchanged so the callback knows
        /// which item the text belongs to.
        /// </summary>
        private object CustomData;

        #endregion

        #region Commands
        public Action<object, string> SaveAction { get; set; }
        public bool IsTextBoxFocused { get; set; }
        public ICommand SaveCommand { get; private set; }
        #endregion

        public RenameViewModel()
        {
            this.SaveCommand = new RelayCommand(o => this.SaveAndClose());
            this.IsTextBoxFocused = false;
            this.IsTextBoxFocused = true;
        }

        /// <summary>
        /// Any popup type other than the four create and rename cases throws
        /// ArgumentOutOfRangeException before any property is set. Create types use the create
        /// button label, and rename types use the rename label.
        /// </summary>
        public void BuildRenamePopup(RenamePopupEventArgs renamePopupEventArgs)
        {
            switch (renamePopupEventArgs.PopupType)
            {
                case RenamePopupType.CreatePage:
                    this.Title = CultureManager.GetLocalizedString("RenameBox_CreatePage");
                    this.ButtonTitle = CultureManager.GetLocalizedString("RenameBox_Create");
                    break;

                case RenamePopupType.CreateSubroutine:
                    this.Title = CultureManager.GetLocalizedString("RenameBox_CreateSubroutine");
                    this.ButtonTitle = CultureManager.GetLocalizedString("RenameBox_Create");
                    break;

                case RenamePopupType.RenamePage:
                    this.Title = CultureManager.GetLocalizedString("RenameBox_RenamePage");
                    this.ButtonTitle = CultureManager.GetLocalizedString("RenameBox_Rename");
                    break;
                case RenamePopupType.RenameSubroutine:
                    this.Title = CultureManager.GetLocalizedString("RenameBox_RenameSubroutine");
                    this.ButtonTitle = CultureManager.GetLocalizedString("RenameBox_Rename");
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            this.Value = renamePopupEventArgs.Value;

            this.SaveAction = renamePopupEventArgs.SaveAction;
            this.CustomData = renamePopupEventArgs.CustomData;
        }

        /// <summary>
        /// The callback runs before the popup closes, so it still sees this popup's CustomData and
        /// Value. Deinitialize clears both afterwards.
        /// </summary>
        private void SaveAndClose()
        {
            this.SaveAction(CustomData, this.Value);
            this.ClosePopup();
        }

        public override void Deinitialize()
        {
            this.CustomData = null;
            this.SaveAction = null;

            base.Deinitialize();
        }
    }
}
