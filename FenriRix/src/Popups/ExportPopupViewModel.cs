/*
 * Backs the export popup: it holds the target file name, extension, folder, page range and
 * page-selection choice, and keeps SaveIsEnabled in step with them. Each setter also raises a
 * change for SaveIsEnabled, so the Save button re-evaluates whenever an input changes. Save fires
 * ExportImageFiles. Initialize subscribes a handler that passes the current values to
 * ProgrammingViewModel, and Deinitialize removes it, so the two calls must stay paired. An invalid
 * file name is rejected by throwing from its setter, and the stored name keeps its last good
 * value.
 */
using RenvarelLib.Events;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Core;
using FenriRix.Properties;
using FenriRix.Screens;
using FenriRix.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Path = System.IO.Path;
using Constants = FenriRix.Base.Constants;

namespace FenriRix.Popups
{
    [Export]
    public class ExportPopupViewModel : PopupViewModel
    {
        [Import]
        private ProgrammingViewModel ProgrammingViewModel { get; set; }
        public ICommand SaveFileCommand { get; private set; }
        public ICommand BrowseForDirectoryCommand { get; private set; }
        public event EventHandler ExportImageFiles;

        private string _ExportFileName;
        private IList<string> _FileExtensionOptions;
        private string _Directory;

        public ExportPopupViewModel()
        {
            BrowseForDirectoryCommand =
                new RelayCommand(a => { BrowseForDirectory(); });

            SaveFileCommand =
                new RelayCommand((a) =>
                {
                    // Save only raises the event, so nothing happens unless Initialize has
                    // subscribed the handler.
                    EventHelper.FireEvent(this, ExportImageFiles);
                });
        }
        #region Properties

        public string ExportFileName
        {
            get { return _ExportFileName; }
            set
            {
                // Rejects empty names, names starting with '/' and names containing characters the
                // OS forbids in file names, so "a:b" fails. The key is recorded before the throw
                // so SaveIsEnabled turns false. The throw lets a binding that validates on
                // exceptions show the localized message while the backing field is left unchanged.
                if (string.IsNullOrEmpty(value) || value.StartsWith("/") || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    validationErrors.Add("ExportFileName");
                    FirePropertyChanged("SaveIsEnabled");
                    throw new ArgumentException(CultureManager.GetLocalizedString("Export_InvalidFileName"));
                }
                // A valid name removes the earlier error key. The HashSet holds each key once, so
                // repeated failures need only this one removal.
                if (validationErrors.Contains("ExportFileName"))
                {
                    validationErrors.Remove("ExportFileName");
                }

                SetProperty(ref _ExportFileName, value, "ExportFileName");
                FirePropertyChanged("SaveIsEnabled");
            }
        }

        public string FileExtension
        {
            get { return _FileExtension; }
            set
            {
                SetProperty(ref _FileExtension, value, "FileExtension");
                FirePropertyChanged("SaveIsEnabled");
            }
        }

        public IList<string> FileExtensionOptions
        {
            get { return _FileExtensionOptions; }
            set
            {
                SetProperty(ref _FileExtensionOptions, value, "FileExtensionOptions");
                FirePropertyChanged("SaveIsEnabled");
            }
        }

        public string Directory
        {
            get { return _Directory; }
            set
            {
                SetProperty(ref _Directory, value, "Directory");
                FirePropertyChanged("SaveIsEnabled");
            }
        }

        private string _PageRange;
        public string PageRange
        {
            get { return _PageRange; }
            set
            {
                SetProperty(ref _PageRange, value, "PageRange");
                FirePropertyChanged("SaveIsEnabled");
            }
        }

        public string RadioButtonSelection
        {
            get { return _RadioButtonSelection; }
            set
            {
                SetProperty(ref _RadioButtonSelection, value, "RadioButtonSelection");
                FirePropertyChanged("SaveIsEnabled");
            }
        }

        #endregion

        #region InternalCalcProperties

        private HashSet<string> validationErrors = new HashSet<string>();
        /// <summary>
        /// Save needs no recorded validation error plus a non-empty extension, name, folder and
        /// page selection. PageRange is not part of this check.
        /// </summary>
        public bool SaveIsEnabled { get { return !HasValidationErrors && !string.IsNullOrEmpty(FileExtension) && !string.IsNullOrEmpty(ExportFileName) && !string.IsNullOrEmpty(Directory) && !string.IsNullOrEmpty(RadioButtonSelection); } }
        public bool HasValidationErrors
        {
            get
            {
                return validationErrors.Count > 0;
            }
        }

        #endregion

        /// <summary>
        /// With these defaults of PDF and AllPages, a fresh popup already meets those two
        /// requirements of SaveIsEnabled.
        /// </summary>
        private string _FileExtension = Constants.ExportTypes.PDF;
        private string _RadioButtonSelection = "AllPages";
        public override void Initialize()
        {
            base.Initialize();
            ExportImageFiles += ExportPopupViewModel_ExportImageFiles;

            FileExtensionOptions = Constants.ExportTypes.FileExtensionOptions;

            // This is reached only if FileExtension was set to null earlier, in which case the
            // first offered option is used.
            if (FileExtension == null)
            {
                FileExtension = FileExtensionOptions[0];
            }

            // The folder and name are prefilled from the open project. With no session or project,
            // both stay null and Save stays disabled.
            Directory = Session?.ProjectInfo?.Directory;
            // Set past the setter's check, so a null or empty project name leaves Save disabled
            // instead of throwing out of Initialize, which is not called through a binding.
            SetProperty(ref _ExportFileName, Session?.ProjectInfo?.Name, "ExportFileName");

            // Clears errors left over from an earlier showing, since the name above bypassed the
            // setter's check, then refreshes Save.
            validationErrors = new HashSet<string>();
            FirePropertyChanged("SaveIsEnabled");
        }

        void ExportPopupViewModel_ExportImageFiles(object sender, EventArgs e)
        {
            // Hands every form value to ProgrammingViewModel, including PageRange, which
            // SaveIsEnabled does not check.
            ProgrammingViewModel.ProgrammingViewModel_SaveExportFilesCommand(sender, e, ExportFileName, FileExtension, Directory, PageRange, RadioButtonSelection);
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
            // This matches the subscription in Initialize; without it, each reopening would add
            // another handler that runs on every Save.
            ExportImageFiles -= ExportPopupViewModel_ExportImageFiles;
        }

        private void BrowseForDirectory()
        {
            // The dialog opens at the current folder, and cancelling leaves Directory unchanged.
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = Directory,
            };

            // Show the dialog and get result.
            var result = dialog.ShowDialog(); // Show the dialog.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Directory = dialog.SelectedPath;
            }
        }
    }
}
