/*
 * Runs an export popup that collects a directory, a file name and a format (Excel or PDF), then
 * raises ExcelExportFiles. The ExportFileName setter rejects bad names by adding an entry to
 * validationErrors and then throwing. HasValidationErrors and SaveIsEnabled read that entry. Every
 * other setter raises a change event for SaveIsEnabled, so the save button tracks all fields.
 * CheckOverWriteThenExport builds the target path, asks before overwriting, creates a missing
 * directory, and only then raises the event. Initialize fills the defaults from the open project
 * and clears earlier validation errors.
 */
using RenvarelLib.Events;
using RenvarelLib.Logging;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base.Constants;
using FenriRix.Core;
using FenriRix.Screens;
using FenriRix.Utilities;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Linq;

namespace FenriRix.Popups
{
    [Export]
    public class ExcelExportPopupViewModel : PopupViewModel
    {
        /// <summary>
        /// Raised only after the overwrite question and the directory creation have both succeeded.
        /// </summary>
        public event EventHandler ExcelExportFiles;

        [Import]
        private ProgrammingViewModel ProgrammingViewModel { get; set; }

        public ICommand SaveFileCommand { get; private set; }

        public ICommand BrowseForDirectoryCommand { get; private set; }

        // Fields
        private string _ExportFileName;
        /// <summary>
        /// FileExtension only affects SaveIsEnabled. The extension actually used comes from
        /// RadioButtonSelection.
        /// </summary>
        private string _FileExtension = ExportTypes.EXCEL;
        private IList<string> _FileExtensionOptions;
        private string _Directory;
        private string _PageRange;
        /// <summary>
        /// "Excel" must match a case label in the switch in CheckOverWriteThenExport.
        /// </summary>
        private string _RadioButtonSelection = "Excel";

        /// <summary>
        /// collection of errors that must be resolved before saving
        /// </summary>
        HashSet<string> validationErrors = new HashSet<string>();

        // Constructor
        public ExcelExportPopupViewModel() : base()
        {
            this.BrowseForDirectoryCommand = new RelayCommand((a) => BrowseForDirectory());
            // The command runs CheckOverWriteThenExport, which shows the overwrite question and
            // then raises the event.
            this.SaveFileCommand = new AsyncRelayCommand((a) => CheckOverWriteThenExport());
        }

        // Properties
        public string ExportFileName
        {
            get { return _ExportFileName; }
            set
            {
                // A name is rejected when it is null or empty, starts with "/", or contains any
                // character from GetInvalidFileNameChars. For example, "plan:v2" fails because of
                // the ':'.
                if (string.IsNullOrEmpty(value) || value.StartsWith("/") || value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    //set the flag so we don't need to rely on the exception as much and can update the save button
                    validationErrors.Add(nameof(ExportFileName));
                    this.FirePropertyChanged(nameof(SaveIsEnabled));
                    // Throwing leaves _ExportFileName at its old value. So SaveIsEnabled must read
                    // validationErrors, because the stored name still looks valid.
                    throw new ArgumentException(CultureManager.GetLocalizedString("Export_InvalidFileName"));
                }

                //file name is valid, reset the validation flag
                if (validationErrors.Contains(nameof(ExportFileName))) //Check if value already exists
                {
                    // A valid name clears the error that an earlier rejected name recorded.
                    validationErrors.Remove(nameof(ExportFileName));
                }

                SetProperty(ref _ExportFileName, value);
                this.FirePropertyChanged(nameof(SaveIsEnabled));
            }
        }

        public string FileExtension
        {
            get { return _FileExtension; }
            set
            {
                SetProperty(ref _FileExtension, value);
                this.FirePropertyChanged(nameof(SaveIsEnabled));
            }
        }

        public IList<string> FileExtensionOptions
        {
            get { return _FileExtensionOptions; }
            set
            {
                SetProperty(ref _FileExtensionOptions, value);
                this.FirePropertyChanged(nameof(SaveIsEnabled));
            }
        }

        public string Directory
        {
            get { return _Directory; }
            set
            {
                SetProperty(ref _Directory, value);
                this.FirePropertyChanged(nameof(SaveIsEnabled));
            }
        }

        public string PageRange
        {
            get { return _PageRange; }
            set
            {
                SetProperty(ref _PageRange, value);
                this.FirePropertyChanged(nameof(SaveIsEnabled));
            }
        }

        public string RadioButtonSelection
        {
            get { return _RadioButtonSelection; }
            set
            {
                SetProperty(ref _RadioButtonSelection, value);
                this.FirePropertyChanged(nameof(SaveIsEnabled));
            }
        }

        public bool SaveIsEnabled
        {
            // Saving needs no validation errors and non-empty FileExtension, ExportFileName,
            // Directory and RadioButtonSelection. For example, Initialize with no open project
            // sets a null name and directory, so Save stays disabled.
            get { return this.HasValidationErrors == false && !string.IsNullOrEmpty(FileExtension) && !string.IsNullOrEmpty(ExportFileName) && !string.IsNullOrEmpty(Directory) && !string.IsNullOrEmpty(RadioButtonSelection); }
        }

        /// <summary>
        /// returns true if there are any validation errors present
        /// </summary>
        public bool HasValidationErrors
        {
            get
            {
                // Only ExportFileName adds entries here, so this is true only while the last name
                // entered was rejected.
                return validationErrors.Count > 0;
            }
        }

        public void CheckOverWriteThenExport()
        {
            try
            {
                // Maps the radio button text to an extension; any other text gives an empty
                // extension.
                string fileExtension = (RadioButtonSelection switch
                {
                    "Excel" => ExportTypes.EXCEL,
                    "PDF" => ExportTypes.PDF,
                    _ => ""
                });

                // Directory and name are joined with a backslash. For example, "C:\Exports" and
                // "Plan" with "Excel" give "C:\Exports\Plan." followed by ExportTypes.EXCEL, which
                // is then checked for an existing file.
                string filePathWithoutFileExtension = Directory + @"\" + ExportFileName;

                string fullFileName = filePathWithoutFileExtension + "." + fileExtension;

                //warn the user if this file already exists
                if (File.Exists(fullFileName))
                {
                    //ask the user if they are okay overwriting the file
                    var userResponse = System.Windows.MessageBox.Show(string.Format(CultureManager.GetLocalizedString("CreateProject_Overwrite_Text"), fullFileName), CultureManager.GetLocalizedString("CreateProject_Overwrite_Caption"), MessageBoxButton.YesNo);

                    //if the user clicked no, !DANGER! return out of the function
                    if (userResponse == MessageBoxResult.No)
                        return;
                }
                
                //if the export location doesn't exist in the file system, create it
                if (!System.IO.Directory.Exists(Directory))
                {
                    // CreateDirectory builds any missing parent folders too.
                    try
                    {
                        System.IO.Directory.CreateDirectory(Directory);
                    }
                    catch(Exception ex)
                    {
                        // A directory that cannot be created shows a notice and stops here, so the
                        // export event is not raised.
                        MainWindowViewModel?.ShowNotificationPopup(FenriRix.Base.NotificationPopupType.DirectoryNamedInvalid);
                        return;
                    }
                }

                EventHelper.FireEvent(this, ExcelExportFiles);
            }
            catch (Exception ex)
            {
                // Other exceptions are logged, and the export event is not raised.
                EventLog.LogError("Failed to export excel report. Exception: {0}", ex);
            }
        }

        // Methods
        public override void Initialize()
        {
            base.Initialize();
            // The options are reloaded on each Initialize.
            this.FileExtensionOptions = ExportTypes.FileExtensionOptions;
            // An extension set in an earlier session is kept, and the first option is used only
            // when none is set.
            if (FileExtension == null)
            {
                FileExtension = this.FileExtensionOptions[0];
            }
            // With no open project this is null, so Save stays disabled until the user picks a
            // directory.
            this.Directory = this.Session?.ProjectInfo?.Directory;
            // Set past the setter's check, so a null or empty project name leaves Save disabled
            // instead of throwing out of Initialize.
            SetProperty(ref _ExportFileName, this.Session?.ProjectInfo?.Name, nameof(ExportFileName));

            //this is for validating input, so it must be cleared before validation
            this.validationErrors = new HashSet<string>();

            // The check runs again after the defaults and the cleared error set are in place.
            this.FirePropertyChanged(nameof(SaveIsEnabled));
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
        }

        /// <summary>
        /// The dialog starts at the current Directory. Cancelling leaves Directory unchanged.
        /// </summary>
        private void BrowseForDirectory()
        {
            var dialog = new FolderBrowserDialog();
            dialog.SelectedPath = Directory;
            var result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Going through the setter re-evaluates SaveIsEnabled for the new directory.
                Directory = dialog.SelectedPath;
            }
        }
    }
}
