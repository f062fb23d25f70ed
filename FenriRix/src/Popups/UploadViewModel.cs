/*
 * Collects a target directory and file name for an upload and raises UploadInitiated with the
 * pair. FileName validation records failures in a set of error keys, and SaveIsEnabled needs no
 * errors plus non-empty name and directory. Because SaveIsEnabled is computed, the directory and
 * name setters raise its change notification themselves so bound buttons re-evaluate. Initialize
 * seeds the directory from the saved settings and the name from a localized prefix and today's
 * date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Input;
using RenvarelLib.Events;
using RenvarelLib.Wpf.Commands;
using FenriRix.Core;
using FenriRix.Screens;
using FenriRix.Utilities;

namespace FenriRix.Popups
{
    [Export]
    public class UploadViewModel : PopupViewModel
    {
        [Import]
        private ProgrammingViewModel ProgrammingViewModel { get; set; }

        #region Members

        private string _Directory;
        public string Directory
        {
            get { return this._Directory; }
            set
            {
                this.SetProperty(ref this._Directory, value, "Directory");
                this.FirePropertyChanged("SaveIsEnabled");
            }
        }

        private string _FileName;
        public string FileName
        {
            get { return this._FileName; }
            set
            {
                // A name is rejected when empty, when it starts with "/", or when it contains a
                // character not allowed in file names. A later valid value removes the "FileName"
                // key, which clears the error.
                if (string.IsNullOrEmpty(value) || value.StartsWith("/") ||
                    value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    this.validationErrors.Add("FileName");
                    this.FirePropertyChanged("SaveIsEnabled");
                }
                else if (this.validationErrors.Contains("FileName"))
                {
                    this.validationErrors.Remove("FileName");
                }

                SetProperty(ref this._FileName, value, "FileName");
                this.FirePropertyChanged("SaveIsEnabled");
            }
        }

        private string _SaveButtonText;
        public string SaveButtonText
        {
            get { return this._SaveButtonText; }
            set { this.SetProperty(ref this._SaveButtonText, value, "SaveButtonText"); }
        }

        /// <summary>
        /// For example, a valid name with an empty directory still gives false.
        /// </summary>
        public bool SaveIsEnabled
        {
            get
            {
                return
                    !this.HasValidationErrors &&
                    !string.IsNullOrEmpty(this.FileName) &&
                    !string.IsNullOrEmpty(this.Directory);
            }
        }

        /// <summary>
        /// Carries the directory as Key and the file name as Value. The view model does not touch
        /// the file system itself.
        /// </summary>
        public event EventHandler<KeyValuePair<string, string>> UploadInitiated;

        private HashSet<string> validationErrors = new HashSet<string>();

        public bool HasValidationErrors
        {
            get { return validationErrors.Count > 0; }
        }


        #endregion

        #region Commands

        public ICommand BrowseForDirectoryCommand { get; private set; }
        public ICommand UploadCommand { get; private set; }

        #endregion

        #region Constructor
        public UploadViewModel()
        {
            this.BrowseForDirectoryCommand = new RelayCommand(o => this.BrowseForDirectory());
            this.UploadCommand = new AsyncRelayCommand(o => this.UploadInitiatedProject());
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            base.Initialize();

            this.Directory = Properties.Settings.Default.ProjectDirectory;
            // With a localized prefix "Upload" on 5 March 2024, this gives "Upload 2024-03-05".
            this.FileName = CultureManager.GetLocalizedString("Upload_FileName") + " " + DateTime.Now.ToString("yyyy-MM-dd");

            // A new set replaces the errors left from the previous use, and SaveIsEnabled is
            // re-raised so the button reflects the cleared state.
            this.validationErrors = new HashSet<string>();
            this.FirePropertyChanged("SaveIsEnabled");
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
        }

        private void BrowseForDirectory()
        {
            var folderBrowser = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = this.Directory
            };

            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.Directory = folderBrowser.SelectedPath;
            }
        }

        private void UploadInitiatedProject()
        {
            EventHelper.FireEvent(this, this.UploadInitiated, new KeyValuePair<string, string>(Directory, FileName));
        }
        #endregion
    }
}
