/*
 * Drives one popup that, depending on BuildPopup, either exports the active subroutine page to a
 * file or imports one from a file. For export, Directory is a folder and FileName is the name
 * without its extension. For import, browsing stores the chosen file's full path in Directory and
 * its bare name in FileName. Save raises SaveOrLoadSubroutinePage, whose handler is subscribed in
 * Initialize and removed in Deinitialize; it runs ValidateForm and only then calls
 * ProgrammingViewModel. Validation may ask before overwriting an existing file, and a confirmed
 * overwrite saves through ConfirmOverwriteSubroutineCommand instead.
 */
using System.ComponentModel.Composition;
using FenriRix.Core;
using FenriRix.Base;
using System;
using System.Windows.Input;
using RenvarelLib.Events;
using System.IO;
using RenvarelLib.Wpf.Commands;
using FenriRix.Properties;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows;
using Path = System.IO.Path;
using FenriRix.Utilities;
using FenriRix.Models;
using FenriRix.Screens;
using System.Collections.Generic;
using Constants = FenriRix.Base.Constants;

namespace FenriRix.Popups
{
    [Export]
    public class ImportExportSubroutineViewModel : PopupViewModel
    {
        private string _FileName;
        private string _ImportExportButtonText;
        private string _TitleText;

        private bool _IsExportCommand;
        private IList<string> _FileExtensionOptions;
        private string _Directory;
        private int _PageId;

        [Import]
        private ProgrammingViewModel ProgrammingViewModel { get; set; }

        public ICommand SaveFileCommand { get; private set; }
        public ICommand BrowseForDirectoryCommand { get; private set; }
        public ICommand ConfirmOverwriteSubroutineCommand { get; private set; }

        public event EventHandler SaveOrLoadSubroutinePage;

        public string FileName
        {
            get { return _FileName; }
            set
            {
                // Unlike the export popup, an invalid name is recorded but still stored, so the
                // field shows what was typed while Save stays disabled.
                if (string.IsNullOrEmpty(value) || value.StartsWith("/") || value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    validationErrors.Add("FileName");
                    FirePropertyChanged("SaveIsEnabled");
                }
                // A valid name clears an earlier error, so Save is enabled again.
                else if (validationErrors.Contains("FileName"))
                {
                    validationErrors.Remove("FileName");
                }

                SetProperty(ref _FileName, value, "FileName");
                FirePropertyChanged("SaveIsEnabled");
            }
        }

        public string ImportExportButtonText
        {
            get { return _ImportExportButtonText; }
            set { SetProperty(ref _ImportExportButtonText, value, "ImportExportButtonText"); }
        }

        public string TitleText
        {
            get { return _TitleText; }
            set { SetProperty(ref _TitleText, value, "TitleText"); }
        }

        public bool IsExportCommand
        {
            get { return _IsExportCommand; }
            set { SetProperty(ref _IsExportCommand, value, "IsExportCommand"); }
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

        public int PageId
        {
            get { return _PageId; }
            set { SetProperty(ref _PageId, value, "PageId"); }
        }

        private HashSet<string> validationErrors = new HashSet<string>();

        private string _FileExtension = Constants.ExportTypes.PDF;
        public ImportExportSubroutineViewModel()
        {
            BrowseForDirectoryCommand =
                new RelayCommand(a => { BrowseForDirectory(); });

            SaveFileCommand =
                new RelayCommand((a) =>
                {
                    // Initialize replaces this with a command that invokes the event directly;
                    // both raise SaveOrLoadSubroutinePage.
                    EventHelper.FireEvent(this, SaveOrLoadSubroutinePage);
                });

             // Runs after the user confirms an overwrite in ValidateForm.
             ConfirmOverwriteSubroutineCommand =
                 new RelayCommand(OverwriteSubroutineAndSaveOrLoadSubroutine);
        }



        /// <summary>
        /// No page-selection choice is required here. Directory must be non-empty in both modes,
        /// which for import means a file has been picked.
        /// </summary>
        public bool SaveIsEnabled { get { return !HasValidationErrors && !string.IsNullOrEmpty(FileExtension) && !string.IsNullOrEmpty(FileName) && !string.IsNullOrEmpty(Directory); } }
        public bool HasValidationErrors
        {
            get
            {
                return validationErrors.Count > 0;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            FileExtensionOptions = Constants.ExportTypes.FileExtensionOptions;

            if (FileExtension == null)
            {
                FileExtension = FileExtensionOptions[0];
            }

            // Only export prefills the folder and name, from the project and the active page;
            // import keeps whatever the two fields already hold. Setting FileName here runs its
            // check, and any error that check records is cleared below.
            if (IsExportCommand)
            {
                Directory = Session?.ProjectInfo?.Directory;
                FileName = ProgrammingViewModel.ActivePage.Name;
            }

            SaveFileCommand =
                new RelayCommand((a) =>
                {
                    SaveOrLoadSubroutinePage?.Invoke(this, null);
                });

            SaveOrLoadSubroutinePage += ImportExportSubroutineViewModel_SaveOrLoadSubroutinePage;

            // Starts with no recorded errors, so an empty import form keeps Save disabled only
            // through the non-empty checks in SaveIsEnabled.
            validationErrors = new HashSet<string>();
            FirePropertyChanged("SaveIsEnabled");
        }

        public override void Deinitialize()
        {
            base.Deinitialize();

            // This matches the subscription in Initialize, so reopening the popup does not run the
            // handler twice.
            SaveOrLoadSubroutinePage -= ImportExportSubroutineViewModel_SaveOrLoadSubroutinePage;
        }

        private async void ImportExportSubroutineViewModel_SaveOrLoadSubroutinePage(object sender, EventArgs e)
        {
            // Import passes a null page. On export, an active page that is not a SubroutinePage
            // also becomes null through the as cast.
            SubroutinePage page = IsExportCommand ? ProgrammingViewModel.ActivePage as SubroutinePage : null;
            // ValidateForm returns false both on an error and after handling an overwrite prompt,
            // so the save here runs only for a new, valid target.
            if (await ValidateForm())
            {
                ProgrammingViewModel.ProgrammingViewModel_SaveOrLoadSubroutineCommand(sender, FileName, Directory, page, IsExportCommand);
            }
        }

        private async Task<bool> ValidateForm()
        {
            string fullPath = null;
            bool directoryIsInvalid = false;
            try
            {
                // On export, the target is Directory plus FileName plus the subroutine extension.
                // On import, Directory is the file path itself, so its existence is checked with
                // File.Exists. An ArgumentException while building the path counts as an invalid
                // location.
                if (IsExportCommand)
                    fullPath = Path.Combine(Directory, FileName + FileManager.SUBROUTINE_FILE_EXTENSION);
                else
                    directoryIsInvalid = !File.Exists(Directory);
            }
            catch (ArgumentException) { directoryIsInvalid = true; }

            // Ensure the path and file name are usable
            if (directoryIsInvalid || string.IsNullOrEmpty(FileName) || FileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.SubroutinePopup_CannotSaveFileNameAndOrPath);
                return false;
            }

            // If export and the file already exists, verify user wants to overwrite
            if (!string.IsNullOrEmpty(fullPath) && File.Exists(fullPath))
            {
                // Returning false whether or not the user confirms keeps the caller from saving. A
                // Yes saves once, through ConfirmOverwriteSubroutineCommand.
                if (await MainWindowViewModel?.WaitForNotificationPopup(NotificationPopupType.SubroutinePopup_SelectedSubroutineAlreadyExists) == MessageBoxResult.Yes)
                {
                    ConfirmOverwriteSubroutineCommand.Execute(null);
                }
                return false;
            }

            // Attempt to create the directory
            try
            {
                // Only export creates the target folder; any failure, such as access denied, is
                // reported.
                if (IsExportCommand && !System.IO.Directory.Exists(Directory))
                    System.IO.Directory.CreateDirectory(Directory);
            }
            catch (Exception)
            {

                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.SubroutinePopup_CantCreateDirectory);
                return false;
            }

            // Reached only when no overwrite prompt was needed and, for export, the folder exists.
            return true;
        }

        private void BrowseForDirectory()
        {
            if (IsExportCommand)
            {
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
            else
            {
                // Import starts in the last folder a subroutine was picked from. It falls back to
                // the project folder when that setting is empty or the folder no longer exists.
                var location = Settings.Default.LastUsedDirectory;
                if (string.IsNullOrEmpty(location) || !System.IO.Directory.Exists(location))
                    location = Settings.Default.ProjectDirectory;

                var dialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = FileManager.SUBROUTINE_FILE_TYPE_FILTER,
                    CheckPathExists = true,
                    CheckFileExists = true,
                    Multiselect = false,
                    InitialDirectory = location,
                };

                // The dialog is owned by the active window, or has no owner when no window is
                // active.
                var w = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                var result = dialog.ShowDialog(w);

                if (result == true)
                {
                    // For a pick of C:\subs\Loop plus the subroutine extension, LastUsedDirectory
                    // becomes C:\subs, Directory becomes the full path and FileName becomes Loop.
                    Settings.Default.LastUsedDirectory = Path.GetDirectoryName(dialog.FileName);
                    Directory = dialog.FileName;
                    FileName = Path.GetFileNameWithoutExtension(Directory);
                }
            }
        }

        private void OverwriteSubroutineAndSaveOrLoadSubroutine(object obj)
        {
            SubroutinePage page = IsExportCommand ? ProgrammingViewModel.ActivePage as SubroutinePage : null;
            // Used after the overwrite prompt, so it skips ValidateForm and passes a null sender.
            ProgrammingViewModel.ProgrammingViewModel_SaveOrLoadSubroutineCommand(null, FileName, Directory, page, IsExportCommand);
        }

        public void BuildPopup(bool export)
        {
            if (export)
            {
                // Export keeps the existing Directory and FileName, which Initialize prefills.
                IsExportCommand = true;
                ImportExportButtonText = CultureManager.GetLocalizedString("Export_ExportButton");
                TitleText = CultureManager.GetLocalizedString("Export_ExportSubroutine");
            }
            else
            {
                // Import clears both fields. Setting an empty FileName records a validation error,
                // which Initialize clears if it runs afterwards.
                IsExportCommand = false;
                Directory = string.Empty;
                FileName = string.Empty;
                ImportExportButtonText = CultureManager.GetLocalizedString("Export_ImportButton");
                TitleText = CultureManager.GetLocalizedString("Export_ImportSubroutine");
            }
        }
    }
}
