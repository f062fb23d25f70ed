/*
 * Edits a working copy of the session's project details in a popup and hands it to listeners
 * through ProjectPropertiesSaved rather than writing to the session itself. Initialize copies
 * Session.ProjectInfo into a new ProjectInfo, then pushes directory, name, drive series and
 * platform through their setters. Each setter mirrors its value into that copy and may cascade: a
 * new series rebuilds the platform list and picks a platform, and a new platform may regenerate
 * the project name. Changed values switch the button to the save-as text, and the Platform setter
 * switches it back when series and platform match the session.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Database.Engine;
using RenvarelLib.Events;
using RenvarelLib.Threading;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Core;
using FenriRix.Models;
using FenriRix.Screens;
using FenriRix.Utilities;
using Telerik.Windows.Diagrams.Core;
using Directories = FenriRix.Base.Directories;

namespace FenriRix.Popups
{
    [Export]
    public class ProjectPropertiesViewModel : PopupViewModel
    {
        #region Fields & Properties
        [Import]
        private ProgrammingViewModel ProgrammingViewModel { get; set; }
        [Import]
        private IParameterEngine ParameterEngine { get; set; }
        [Import]
        private IDatabaseEngine DatabaseEngine { get; set; }

        private bool _ScanTimeVisible;
        public bool ScanTimeVisible
        {
            get { return this._ScanTimeVisible; }
            set { SetProperty(ref this._ScanTimeVisible, value, "ScanTimeVisible"); }
        }

        private bool _PublicProjectVisible;
        public bool PublicProjectVisible
        {
            get { return this._PublicProjectVisible; }
            set { SetProperty(ref this._PublicProjectVisible, value, "PublicProjectVisible"); }
        }

        private Dictionary<int, string> _ScanTimeOptions;
        public Dictionary<int, string> ScanTimeOptions
        {
            get { return this._ScanTimeOptions; }
            set { SetProperty(ref this._ScanTimeOptions, value, "ScanTimeOptions"); }
        }

        private ProjectInfo _ProjectInfo;
        public ProjectInfo ProjectInfo
        {
            get { return _ProjectInfo; }
            set { SetProperty(ref _ProjectInfo, value, "ProjectInfo"); }
        }

        /// <summary>
        /// Starts as the model databases found in the app's drive-models directory, filled once in
        /// the constructor.
        /// </summary>
        private SynchronizedObservableCollection<string> _DriveSeriesCollection = new SynchronizedObservableCollection<string>();
        public SynchronizedObservableCollection<string> DriveSeriesCollection
        {
            get { return _DriveSeriesCollection; }
            set
            {
                // The save-as text is set only when SetProperty reports a real change, so
                // assigning the same reference leaves the button as it is.
                if (SetProperty(ref _DriveSeriesCollection, value, "DriveSeriesCollection"))
                    this.SaveButtonText = CultureManager.GetLocalizedString("ProjectProperties_SaveAs");
            }
        }

        private SynchronizedObservableCollection<string> _PlatformCollection = new SynchronizedObservableCollection<string>();
        public SynchronizedObservableCollection<string> PlatformCollection
        {
            get { return _PlatformCollection; }
            set
            {
                if (SetProperty(ref _PlatformCollection, value, "PlatformCollection"))
                    this.SaveButtonText = CultureManager.GetLocalizedString("ProjectProperties_SaveAs");

                this.PlatformsAvailable = value != null && value.Count > 0;

                // While connected, series and platform selection is disabled, so this keeps the
                // multiple-platform flag off even when the list has several entries.
                if (!this.ProgrammingViewModel.IsConnected)
                {
                    this.MultiplePlatformsAvailable = value != null && value.Count > 1;
                }
                else
                {
                    this.MultiplePlatformsAvailable = false;
                }
            }
        }

        private string _DriveModel;
        public string DriveModel
        {
            get { return this._DriveModel; }
            set
            {
                if (SetProperty(ref _DriveModel, value, "DriveModel"))
                    this.SaveButtonText = CultureManager.GetLocalizedString("ProjectProperties_SaveAs");
                // The platform list is rebuilt on the UI dispatcher because it is a bound
                // collection and the setter may be reached from other threads. Invoke blocks until
                // the work finishes, so Platform is already chosen before ProjectInfo.DriveModel
                // is updated below.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var itemCollection = new SynchronizedObservableCollection<string>();
                    // A series with no entry in Session.PlatformCollection gets an empty list.
                    itemCollection.AddRange(Session.PlatformCollection.Where(p => p.Key == value).SelectMany(p => p.Value));
                    this.PlatformCollection = itemCollection;
                    // The highest platform by number, so "10" is above "9"; an empty list gives
                    // null rather than throwing.
                    this.Platform = this.PlatformCollection.OrderByDescending(s => Convert.ToInt32(s)).FirstOrDefault();
                });
                this.ProjectInfo.DriveModel = value;
                // Scan time is shown only when the chosen series is the one the session project
                // already uses and the programming view allows it. Switching to any other series
                // hides it.
                this.ScanTimeVisible = Session.ProjectInfo.DriveModel == value && this.ProgrammingViewModel.IsScanTimeVisible();
            }
        }

        private string _Platform;
        public string Platform
        {
            get { return this._Platform; }
            set
            {
                // Read before SetProperty and compared with the session, not with the old value.
                // With session series "A" and platform "3", choosing series "A" and platform "3"
                // gives false, and any other pair gives true.
                var selectedPlatformChanged = !(Session.ProjectInfo.DriveModel == this.DriveModel
                                                && Session.ProjectInfo.SelectedPlatform == value);

                if (SetProperty(ref _Platform, value, "Platform"))
                    this.SaveButtonText = CultureManager.GetLocalizedString("ProjectProperties_SaveAs");

                // Skipped during Initialize, where PropertiesInitialized is still false, so
                // loading the dialog never renames the project.
                if (this.PropertiesInitialized)
                {
                    if (!selectedPlatformChanged)
                    {
                        // Back to the session's own series and platform, so the dialog again reads
                        // as a plain save of the existing project under its current name.
                        this.SaveButtonText = CultureManager.GetLocalizedString("Menu_Save");
                        this.ProjectName = Session.ProjectInfo.Name;
                    }
                    else
                    {
                        // A different series or platform gets a generated name from the directory,
                        // the session name, the series and the platform, so saving does not
                        // overwrite the session's project.
                        this.ProjectName = ListManager.GetNewProjectName(this.Directory, Session?.ProjectInfo?.Name, this.DriveModel, this.Platform);
                    }
                }

                this.ProjectInfo.SelectedPlatform = value;
            }
        }

        private bool _PlatformsAvailable;
        public bool PlatformsAvailable
        {
            get { return this._PlatformsAvailable; }
            set
            {
                this.SetProperty(ref _PlatformsAvailable, value, "PlatformsAvailable");
                this.FirePropertyChanged("PlatformsAvailable");
            }
        }

        private bool _MultiplePlatformsAvailable;
        public bool MultiplePlatformsAvailable
        {
            get { return this._MultiplePlatformsAvailable; }
            set
            {
                this.SetProperty(ref _MultiplePlatformsAvailable, value, "MultiplePlatformsAvailable");
                this.FirePropertyChanged("MultiplePlatformsAvailable");
            }
        }

        private string _Directory;
        public string Directory
        {
            get { return this._Directory; }
            set
            {
                if (SetProperty(ref _Directory, value, "Directory"))
                    this.SaveButtonText = CultureManager.GetLocalizedString("ProjectProperties_SaveAs");
                this.ProjectInfo.Directory = value;
            }
        }

        private string _ProjectName;
        public event EventHandler<ProjectInfo> ProjectPropertiesSaved;

        public string ProjectName
        {
            get { return this._ProjectName; }
            set
            {
                // Compared with the session's name, not the previous value, so typing the
                // session's name back in does not switch the button to save-as.
                var isSameName = Session.ProjectInfo.Name == value;

                if (SetProperty(ref _ProjectName, value, "ProjectName") && !isSameName)
                    this.SaveButtonText = CultureManager.GetLocalizedString("ProjectProperties_SaveAs");
                this.ProjectInfo.Name = value;
            }
        }

        /// <summary>
        /// False throughout Initialize and true after it, so setter cascades know whether a user or
        /// the loading code caused the change.
        /// </summary>
        private bool PropertiesInitialized { get; set; }
        private string _SaveButtonText;
        public string SaveButtonText
        {
            get { return this._SaveButtonText; }
            set { this.SetProperty(ref this._SaveButtonText, value, "SaveButtonText"); }
        }


        public ICommand SaveProjectPropertiesCommand { get; private set; }
        public ICommand BrowseForDirectoryCommand { get; private set; }
        public ICommand ProjectLockToggledCommand { get; private set; }

        private bool _NotMonitoring;
        public bool NotMonitoring
        {
            get { return this._NotMonitoring; }
            set { this.SetProperty(ref this._NotMonitoring, value, "NotMonitoring"); }
        }

        private bool _DriveSeriesAndPlatformSelectionEnabled;
        public bool DriveSeriesAndPlatformSelectionEnabled
        {
            get { return this._DriveSeriesAndPlatformSelectionEnabled; }
            set { this.SetProperty(ref this._DriveSeriesAndPlatformSelectionEnabled, value, "DriveSeriesAndPlatformSelectionEnabled"); }
        }


        #endregion

        #region Constructor
        public ProjectPropertiesViewModel()
        {
            // Saving is allowed only when the working copy has a non-empty name.
            // SaveProjectProperties relies on this when it calls IndexOfAny on the name.
            this.SaveProjectPropertiesCommand = new AsyncRelayCommand(o =>
            {
                this.SaveProjectProperties();
            },
            p => !string.IsNullOrEmpty(this.ProjectInfo?.Name));
            this.BrowseForDirectoryCommand = new RelayCommand(o => this.BrowseForDirectory());

            // The command's parameter is expected to be this view model. ProjectLockToggled
            // ignores any other argument.
            this.ProjectLockToggledCommand = new RelayCommand(this.ProjectLockToggled);

            this.DriveSeriesCollection.AddRange(DatabaseEngineUtilities.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()));
        }
        #endregion

        #region Methods
        public override void Initialize()
        {
            // Cleared before any setter runs so the DriveModel to Platform cascade below cannot
            // regenerate the project name.
            this.PropertiesInitialized = false;

            base.Initialize();

            // The pro flag decides whether the public-project option is shown and whether limits
            // not marked AvailableInStandard are offered.
            var pro = StaticMethods.IsProUser(Session?.ProjectInfo?.Properties?.UserID);
            this.PublicProjectVisible = pro;

            this.NotMonitoring = !this.ProgrammingViewModel.MonitorActive;
            this.DriveSeriesAndPlatformSelectionEnabled = !this.ProgrammingViewModel.IsConnected;

            this.DatabaseEngine.GetStatusParameterNames();
            this.ScanTimeOptions = this.GetScanTimeConnectionLimitValues(pro);
            this.ScanTimeVisible = this.ProgrammingViewModel.IsScanTimeVisible();

            // A new ProjectInfo, so edits in the dialog change this object rather than
            // Session.ProjectInfo. With no session project, ScanTime falls back to -1 and
            // LastChangeTime to the current time.
            this.ProjectInfo = new ProjectInfo
            {
                Name = Session?.ProjectInfo?.Name,
                Directory = Session?.ProjectInfo?.Directory,
                DriveModel = Session?.ProjectInfo?.DriveModel,
                SelectedPlatform = Session?.ProjectInfo?.SelectedPlatform,
                Properties = new ProjectProperties
                {
                    Author = Session?.ProjectInfo?.Properties?.Author,
                    Company = Session?.ProjectInfo?.Properties?.Company,
                    Machine = Session?.ProjectInfo?.Properties?.Machine,
                    Function = Session?.ProjectInfo?.Properties?.Function,
                    SoftwareId = Session?.ProjectInfo?.Properties?.SoftwareId,
                    ScanTime = Session?.ProjectInfo?.Properties?.ScanTime ?? -1,
                    IsProjectLocked = Session?.ProjectInfo?.Properties?.IsProjectLocked,
                    IsPublicProject = Session?.ProjectInfo?.Properties?.IsPublicProject,
                    UserID = Session?.ProjectInfo?.Properties?.UserID,
                    Comments = Session?.ProjectInfo?.Properties?.Comments
                },
                LastChangeTime = Session?.ProjectInfo?.LastChangeTime ?? DateTime.Now
            };
            // Uses the same filter as GetScanTimeConnectionLimitValues, so the stored limits match
            // the options shown in the dropdown.
            this.ProjectInfo.Properties.ScanTimeConnectionLimits = this.DatabaseEngine.GetScanTimeConnectionLimits().Where(l => pro || l.AvailableInStandard);

            this.Directory = this.ProjectInfo.Directory;
            this.ProjectName = this.ProjectInfo.Name;
            // Setting the series here also fills PlatformCollection and selects its highest
            // platform. That choice is replaced at the next step by the session's saved platform.
            this.DriveModel = this.ProjectInfo.DriveModel;

            // Rebuilds the platform list directly from the session, which also covers a series
            // value the setter above left unchanged.
            if (Session != null && Session.PlatformCollection != null)
            {
                List<string> platforms;
                // An unknown or missing series gives an empty list.
                platforms = Session.PlatformCollection.Where(p => p.Key == this.DriveModel).SelectMany(p => p.Value).ToList();

                var itemCollection = new SynchronizedObservableCollection<string>();
                itemCollection.AddRange(platforms);
                this.PlatformCollection = itemCollection;
            }

            this.Platform = Session?.ProjectInfo?.SelectedPlatform;

            // Reset last because the setters above may have switched the button to the save-as
            // text while loading.
            this.SaveButtonText = CultureManager.GetLocalizedString("Menu_Save");

            this.PropertiesInitialized = true;
        }

        public override void Deinitialize()
        {
            base.Deinitialize();

            // Clearing the working copy discards unsaved edits. Initialize builds a fresh one the
            // next time the popup opens.
            this.ProjectInfo = null;
        }

        public event EventHandler ProjectLocked;

        private void BrowseForDirectory()
        {
            // The dialog opens at the current directory and is disposed when the method returns.
            // The directory changes only when the user confirms with OK.
            using var folderBrowser = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = this.Directory
            };

            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.Directory = folderBrowser.SelectedPath;
            }
        }

        private void SaveProjectProperties()
        {
            // A public project needs an explicit Yes. Any other answer leaves the popup open and
            // saves nothing.
            if (this.ProjectInfo.Properties.IsPublicProject == true)
            {
                var result = MessageBox.Show(CultureManager.GetLocalizedString("Notify_Body_PublicProjectConfirm"),
                    CultureManager.GetLocalizedString("Notify_Header_PublicProjectConfirm"),
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                if (result != MessageBoxResult.Yes)
                    return;

                this.ProjectInfo.Properties.PublicMessageAlreadyDisplayed = true;
            }
            var isInvalidPath = false;
            try
            {
                // The combined path is built only to test it. An ArgumentException while combining
                // directory and file name marks the path as invalid.
                Path.Combine(this.ProjectInfo.Directory, $"{this.ProjectInfo.Name}{FileManager.FILE_EXTENSION}");
            }
            catch (ArgumentException)
            {
                isInvalidPath = true;
            }

            // The name is also checked on its own for characters not allowed in file names, since
            // the combine step may not reject them.
            if (isInvalidPath || this.ProjectInfo.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                this.MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.InvalidFilenameOrDirectory);
                return;
            }

            // Only raised after validation passes. Subscribers receive the working copy and decide
            // how to persist it.
            EventHelper.FireEvent(this, this.ProjectPropertiesSaved, this.ProjectInfo);
        }

        private void ProjectLockToggled(object viewModel)
        {
            var propertiesViewModel = viewModel as ProjectPropertiesViewModel;
            if (propertiesViewModel != null)
            {
                // The event fires only when the lock is switched on. Unlocking raises nothing.
                if (propertiesViewModel.ProjectInfo.Properties.IsProjectLocked == true)
                    EventHelper.FireEvent(propertiesViewModel, propertiesViewModel.ProjectLocked);
            }
        }

        /// <summary>
        /// Builds the scan-time dropdown entries keyed by SelectValue. For example, a limit with
        /// SelectValue 2, Description "Fast" and 4 connections becomes "2 : Fast - 4 " followed by
        /// the localized max-connections text. Two limits with the same SelectValue would make Add
        /// throw.
        /// </summary>
        private Dictionary<int, string> GetScanTimeConnectionLimitValues(bool pro)
        {
            var dictionary = new Dictionary<int, string>();

            foreach (var limit in this.DatabaseEngine.GetScanTimeConnectionLimits().Where(l => pro || l.AvailableInStandard))
            {
                var newValue = $"{limit.SelectValue} : {limit.Description} - {limit.NumberOfConnections} {CultureManager.GetLocalizedString("ProjectProperties_MaxConnections")}";

                dictionary.Add(limit.SelectValue, newValue);
            }

            return dictionary;
        }
        #endregion
    }
}
