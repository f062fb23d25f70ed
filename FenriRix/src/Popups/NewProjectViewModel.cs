/*
 * Drives the new-project popup. Initialize fills a fresh ProjectInfo with the saved project
 * directory, creates that directory if it is missing, and preselects a drive model and its
 * highest-numbered platform from the session. Initialize must run before DriveModel is set,
 * because the DriveModel setter writes to ProjectInfo. Setting DriveModel keeps ProjectInfo and
 * the platform list in step, and the platform list in turn sets the two availability flags.
 * CreateProjectCommand validates the name, confirms directory creation and overwriting with the
 * user, and creates the directory. It then runs InitProjectCommand, which raises
 * ProjectInfoCreated with the ProjectInfo.
 */
using RenvarelLib.Events;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Composer;
using FenriRix.Core;
using FenriRix.Models;
using FenriRix.Properties;
using FenriRix.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using MessageBox=System.Windows.Forms.MessageBox;

namespace FenriRix.Popups
{
    /// <summary>
    /// Exported as a MEF part so the composer can supply instances.
    /// </summary>
    [Export]
    public class NewProjectViewModel : PopupViewModel
    {
        #region Public Properties

        private ProjectInfo _ProjectInfo;
        /// <summary>
        /// The project information being used by the new project wizard
        /// </summary>
        public ProjectInfo ProjectInfo
        {
            get
            {
                return _ProjectInfo;
            }
            set
            {
                SetProperty(ref _ProjectInfo, value);
            }
        }

        private string _DriveModel;
        /// <summary>
        /// The getter reads from ProjectInfo rather than the backing field, so it returns null
        /// until Initialize has created ProjectInfo.
        /// </summary>
        public string DriveModel
        {
            get
            {
                return ProjectInfo?.DriveModel;
            }
            set
            {
                SetProperty(ref _DriveModel, value);
                ProjectInfo.DriveModel = value;
                // Selecting a model replaces the platform list and picks its highest entry by
                // number, so the newest platform is preselected ("10" above "9").
                DriveModelPlatforms = Session.PlatformCollection[value];
                // Every platform entry must be a numeric string, or Convert.ToInt32 throws. An
                // empty list leaves SelectedPlatform null.
                ProjectInfo.SelectedPlatform = DriveModelPlatforms.OrderByDescending(s => Convert.ToInt32(s)).FirstOrDefault();
            }
        }

        private IList<string> _DriveModelPlatforms;
        public IList<string> DriveModelPlatforms
        {
            get
            {
                return _DriveModelPlatforms;
            }
            set
            {
                SetProperty(ref _DriveModelPlatforms, value);

                // For example, ["9","10"] sets both flags true, ["9"] sets only
                // PlatformsAvailable, and null or an empty list clears both.
                PlatformsAvailable = value != null && value.Count > 0;
                MultiplePlatformsAvailable = value != null && value.Count > 1;
            }
        }

        private bool _PlatformsAvailable;
        public bool PlatformsAvailable
        {
            get
            {
                return _PlatformsAvailable;
            }
            set
            {
                SetProperty(ref _PlatformsAvailable, value);
                FirePropertyChanged("PlatformsAvailable");
            }
        }

        private bool _MultiplePlatformsAvailable;
        public bool MultiplePlatformsAvailable
        {
            get
            {
                return _MultiplePlatformsAvailable;
            }
            set
            {
                SetProperty(ref _MultiplePlatformsAvailable, value);
                FirePropertyChanged("MultiplePlatformsAvailable");
            }
        }

        public ICommand BrowseForDirectoryCommand
        {
            get;
            private set;
        }

        public ICommand CreateProjectCommand
        {
            get;
            private set;
        }

        public ICommand InitProjectCommand
        {
            get;
            private set;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised to notify that the user has submitted the new project wizard
        /// with the included project information
        /// </summary>
        public event EventHandler<ProjectInfo> ProjectInfoCreated;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new instance of the NewProjectViewModel class
        /// </summary>
        public NewProjectViewModel()
            : base()
        {
            // Create relay commands which will be routed through the corresponding methods
            BrowseForDirectoryCommand = new RelayCommand(a => BrowseForDirectory());
            // The command is enabled only when there is a name, a model and a positive SoftwareId.
            // A null ProjectInfo or Properties makes the comparison false, so the command stays
            // disabled.
            CreateProjectCommand = new RelayCommand(a => CreateProject(), p => 
            {
                bool result = false;
                if (!string.IsNullOrEmpty(ProjectInfo?.Name))
                {
                    if (!string.IsNullOrEmpty(ProjectInfo?.DriveModel))
                    {
                        result = ProjectInfo?.Properties?.SoftwareId > 0;
                    }
                }

                return result;
            });
            // CreateProject runs this command as its last step, after all checks and directory
            // creation have passed.
            InitProjectCommand = new AsyncRelayCommand(a => InitProject());
        }

        #endregion

        #region Public Methods

        public override void Initialize()
        {
            base.Initialize();

            // Each call starts from a new ProjectInfo, so nothing entered in an earlier use of the
            // popup carries over.
            ProjectInfo = new ProjectInfo();

            if (string.IsNullOrEmpty(Settings.Default.ProjectDirectory))
            {
                // With no saved directory, the default is a folder named after the localized
                // application name under the user's Personal folder. It is written back to
                // settings so later runs reuse it.
                Settings.Default.ProjectDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), CultureManager.GetLocalizedString("ApplicationName"));
                ProjectInfo.Directory = Settings.Default.ProjectDirectory;
            }
            else
            {
                ProjectInfo.Directory = Settings.Default.ProjectDirectory;
            }

            // This saved model is replaced below by the matching database name through the
            // DriveModel setter.
            ProjectInfo.DriveModel = Settings.Default.DriveModel;
            
            try
            {                
                if (!Directory.Exists(ProjectInfo.Directory))
                {
                    Directory.CreateDirectory(ProjectInfo.Directory);
                }
            }
            catch (Exception)
            {
                // Returning here skips model and platform selection, so DriveModel and
                // DriveModelPlatforms stay unset.
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.DirectoryCreateFail);
                return;
            }

            // Picks the first database name that ends with the saved model, for example a saved
            // "A20" matching "Lib_A20". If nothing matches, it falls back to the first name, or
            // null when there are no names.
            DriveModel = Session.DatabaseNames.FirstOrDefault(d => d.EndsWith(Settings.Default.DriveModel)) ??
                Session.DatabaseNames.FirstOrDefault();

            // Recomputes the platform list and the highest-numbered platform from the model that
            // the setter above stored in ProjectInfo.
            DriveModelPlatforms = Session.PlatformCollection[ProjectInfo.DriveModel];
            ProjectInfo.SelectedPlatform = DriveModelPlatforms.OrderByDescending(s => Convert.ToInt32(s)).FirstOrDefault();
        }

        #endregion

        #region Private Methods

        private void BrowseForDirectory()
        {
            using FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
            // The dialog opens at the current directory. Cancelling leaves both
            // ProjectInfo.Directory and the setting unchanged.
            folderBrowser.SelectedPath = ProjectInfo.Directory;

            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                ProjectInfo.Directory = folderBrowser.SelectedPath;
                Settings.Default.LastUsedDirectory = folderBrowser.SelectedPath;
            }
        }

        private void CreateProject()
        {
            string filePath = null;
            bool error = false;
            try
            {
                filePath = Path.Combine(ProjectInfo.Directory, ProjectInfo.Name + FileManager.FILE_EXTENSION);
            }
            catch (ArgumentException)
            {
                // An ArgumentException while building the path is treated the same as a badly
                // formed name.
                error = true;
            }

            // Also rejects names containing any invalid file name character, such as "a:b". The
            // name is non-null here because the command's can-execute check requires it.
            if (error || ProjectInfo.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ProjectNameFormatError);
                return;
            }

            // Check if the directory exists, creating if needed.
            if (!Directory.Exists(ProjectInfo.Directory))
            {
                // Answering Yes continues to the creation step below, and No aborts with nothing
                // changed.
                System.Windows.Forms.DialogResult dialogResult = MessageBox.Show(string.Format(CultureManager.GetLocalizedString("CreateProject_DirectoryNotFound_Text"), filePath), 
                    CultureManager.GetLocalizedString("CreateProject_DirectoryNotFound_Caption"), 
                    System.Windows.Forms.MessageBoxButtons.YesNo);
                if (dialogResult == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
            }

            // filePath is null only when the catch above ran, and that case has already returned.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                System.Windows.Forms.DialogResult dialogResult = MessageBox.Show(string.Format(CultureManager.GetLocalizedString("CreateProject_Overwrite_Text"), filePath),
                    CultureManager.GetLocalizedString("CreateProject_Overwrite_Caption"), 
                    System.Windows.Forms.MessageBoxButtons.YesNo);
                if (dialogResult == System.Windows.Forms.DialogResult.No)
                {
                    return;
                }
            }

            // A directory that already has the project file's full name blocks creation and is
            // reported as an existing project.
            if (Directory.Exists(filePath))
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ProjectExists);
                return;
            }

            // Any failure, such as missing permission, is reported as in Initialize.
            try
            {
                // CreateDirectory does nothing for an existing directory, so this step works
                // whether or not the earlier prompt was shown.
                Directory.CreateDirectory(ProjectInfo.Directory);
            }
            catch (Exception)
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.DirectoryCreateFail);
                return;
            }

            InitProjectCommand.Execute(null);
        }

        private void InitProject()
        {
            // Signal back to the consumer that we are ready to initialize the project using this project information
            EventHelper.FireEvent(this, ProjectInfoCreated, ProjectInfo);
        }

        #endregion
    }
}
