/*
 * Opens project files and sets up the programming screen. A project path reaches ProjectToOpen
 * from the file dialog, a command-line argument or an external file request, and
 * LoadProjectCommand then runs LoadProject. LoadProject closes the current project, picks the
 * legacy or regular loader, and always clears the path and the re-entry flag afterwards. Both
 * loaders call ValidateUserAndDriveModel, which checks the project owner against the session user
 * and initializes the drive model environment before any page or block is built. Initialize wires
 * engine and view model events to prompt handlers that answer the user's choice with commands, and
 * Deinitialize unhooks most of them.
 */
using RenvarelLib.Logging;
using EventLog = RenvarelLib.Logging.EventLog;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.UIHelperClasses;
using FenriRix.Composer;
using FenriRix.Core;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.Properties;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using FenriRix.Utilities.LegacyFileFormat;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region FenriRix Methods

        /// <summary>
        /// The prompt user to select project.
        /// </summary>
        public void PromptUserToSelectProject()
        {
            // Retrieve all the databases in the base directory
            Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(
                    Directories.GetAppDriveModelsDirectoryPath()).ToList();

            // Link up all of the databases with their platforms
            Session.PlatformCollection = DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames,
                                                                   Directories.GetAppDriveModelsDirectoryPath());
            
                        
            // Determine a directory to open,
            string projectDirectory = Settings.Default.LastUsedDirectory;
            // When the last used folder is empty or no longer exists, the dialog starts in the
            // configured project directory instead.
            if (string.IsNullOrEmpty(projectDirectory) || !Directory.Exists(projectDirectory))
            {
                projectDirectory = Settings.Default.ProjectDirectory;
            }
            // Create file open dialog
            var fileDialog = new OpenFileDialog
            {
                Filter = FileManager.FILE_TYPE_FILTER,
                CheckPathExists = true,
                CheckFileExists = true,
                Multiselect = false,
                InitialDirectory = projectDirectory
            };

            // Locate active window
            var activeWindow = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

            // Display dialog to user
            var dialogResult = fileDialog.ShowDialog(activeWindow);

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (dialogResult == true)
            {
                // The chosen file's folder becomes the next starting folder. ProjectToOpen is set
                // before the command executes because LoadProject reads the path from that
                // property, not from a parameter.
                Settings.Default.LastUsedDirectory = Path.GetDirectoryName(fileDialog.FileName);
                this.ProjectToOpen = fileDialog.FileName;
                this.LoadProjectCommand.Execute(null);
            }
            else
            {
                // On cancel the path is cleared, so a later command execution does not open an
                // earlier selection.
                this.ProjectToOpen = "";
            }
        }


        /// <summary>
        /// Loads the project
        /// </summary>
        public void LoadProject()
        {
            // Re-entry guard: a second load request while one is running returns at once and
            // leaves the first load untouched, its path and flag included.
            if (_IsLoadingProject)
            {
                return;
            }

            try
            {
                // The flag is set inside the try, so the finally clears it even when closing or
                // loading throws.
                _IsLoadingProject = true;
                Session.ShowBusy = true;

                //Before proceeding, try safely closing the current project.
                TryCloseProject(NotificationPopupType.LoadNewProject).Wait();
                // A fresh ProjectInfo replaces the old one before either loader runs, and each
                // loader then puts the info read from the file in its place.
                Session.ProjectInfo = new ProjectInfo();
                if (LegacyFileManager.IsLegacyFile(this.ProjectToOpen))
                {
                    LoadLegacyProject(this.ProjectToOpen);
                }
                else
                {
                    LoadRegularProject(this.ProjectToOpen);
                }
            }
            catch (Exception ex)
            {
                // Failed to load. Cleanup.
                EventLog.LogError("Failed to open project. Exception: {0}", ex);
                // Any exception from closing, either loader or validation ends here. The user gets
                // the corrupt-file notice and CloseProject runs, so a partly built project is not
                // left open.
                this.OnCorruptFileDetected();                
            }
            finally
            {
                // Always cleared, on success or failure, so a later LoadProjectCommand never
                // reopens a stale path.
                this.ProjectToOpen = "";
                this._IsLoadingProject = false;
            }
            
        }

        /// <summary>
        /// Loads the current file format. It reads the project data and caches its info, then
        /// validates it. Only after validation passes are the subroutine template blocks, pages,
        /// EEPROM and download parameters restored. When validation fails, nothing past the check
        /// runs, and the session keeps the file's ProjectInfo while ValidateUserAndDriveModel has
        /// already force-closed the project.
        /// </summary>
        private void LoadRegularProject(string fileName)
        {

            // Load project.
            var projectData = FileManager.Load(fileName);

            // Cache the project info.
            Session.ProjectInfo = projectData.ProjectInfo;
            // Marks the project as the current format; LoadLegacyProject sets the same flag to
            // true.
            Session.ProjectInfo.LegacyProject = false;

            // Only allow public projects to be opened up by Pro users in the 1000-series community environment
            if (StaticMethods.IsProUser(Session.UserInfo.PrimaryUser))
            {
                // The null-conditional chain makes a missing ProjectInfo or Properties count as
                // not public. Only for a Pro primary user opening a public project is the owner
                // set to that user.
                if ((projectData.ProjectInfo?.Properties?.IsPublicProject) == true)
                {
                    Session.ProjectInfo.Properties.UserID = Session.UserInfo.PrimaryUser;
                }
            }

            // Cache project name
            Session.ProjectInfo.Name = Path.GetFileNameWithoutExtension(fileName);

            // The validation also initializes the project environment for the file's drive model.
            // If it fails, no blocks or pages are built and Pages keeps its previous content.
            if (this.ValidateUserAndDriveModel(projectData))
            {
                // The pages are read into a list once, so the same page objects are matched,
                // wired, added and counted below.
                var loadedPages = projectData.Pages.ToList();

                // Each subroutine page is matched by SubroutineId against availableSubroutines.
                // For each match, an output block and a template block are created and added to
                // TemplateBlocks, and the page's OutputTypeChanged is hooked.
                foreach (var subroutinePage in loadedPages.OfType<SubroutinePage>())
                {
                    // Get Subroutine port information
                    SubroutinePortInfo subroutine = availableSubroutines.FirstOrDefault(s => s.Id == subroutinePage.SubroutineId);
                    if (subroutine != null)
                    {
                        SubroutineTemplateBlock subroutineBlock = subroutinePage.CreateOutputBlock(subroutine, subroutineTab);
                        SubroutineTemplateBlock templateBlock = subroutinePage.CreateTemplateBlock(subroutine, subroutineTab);
                        TemplateBlocks.Add(subroutineBlock);
                        TemplateBlocks.Add(templateBlock);
                        subroutinePage.OutputTypeChanged += SubroutinePageOnOutputTypeChanged;
                    }
                    else
                    {
                        // A subroutine page without a match only logs a warning. The page itself
                        // is still wired and added to Pages below; only its blocks are skipped.
                        EventLog.LogWarn("Failed to load subroutine.");
                    }
                }

                // HACK: The real cause to this problem is yet to be discovered. The suspicion is that the Connection Manager
                // doesn't initialize its pin positions properly when creating from serialized state.
                // Specifically, something is off with the Pin Position within the HostPinConnector.
                foreach (var loadedPage in loadedPages)
                {
                    // Each page gets a new BlocksGraphSource bound to this view model, plus the
                    // name validator and selection and connection handlers. All of this happens
                    // before the page enters Pages.
                    loadedPage.GraphSource = new BlocksGraphSource(this);
                    loadedPage.ValidatePageName = ValidatePageName;
                    loadedPage.BlockSelected += Page_BlockSelected;
                    loadedPage.NumConnectionsChanged += Page_NumConnectionsChanged;
                }

                // Pages is cleared and refilled in file order, so the first page in the file
                // becomes the active page below.
                this.Pages.Clear();
                loadedPages.ForEach(p => this.Pages.Add(p));

                // An empty project gets a page from AddPage before ActivePage is chosen.
                if (!loadedPages.Any())
                {
                    AddPage();
                }

                ActivePage = Pages.FirstOrDefault();

                // Update communication load
                UpdateConnectionCount();
                // Raises the change notice for MaxAllowedConnections right after the connection
                // count update, so bindings re-read it.
                FirePropertyChanged("MaxAllowedConnections");

                // Load up the eeprom
                if (projectData.EepromData != null)
                {
                    // The EEPROM is restored only when the file carries EEPROM data; otherwise the
                    // parameter engine is not touched here.
                    ParameterEngine.RestoreEeprom(projectData.EepromData);
                }

                // These run after the EEPROM restore, so any parameter values they read are the
                // restored ones.
                InitializeAnalogOutputLinkages();                
                UpdateBitParameters();
                
                // Load up any specified download parameters
                DriveStateEngine.ImportDownloadParameters(projectData.DownloadParameters);
            }
        }

        /// <summary>
        /// Loads the legacy format. The legacy loader is given an empty name-to-value dictionary.
        /// After validation, each pair is written to the parameter engine and mirrored into
        /// matching template block parameters. Subroutines are then recreated before regular pages,
        /// because pages look subroutines up by name.
        /// </summary>
        private void LoadLegacyProject(string fileName)
        {
            
            // Passed empty to LegacyFileManager.Load and read only after validation succeeds.
            var initialParameterConfig = new Dictionary<string, int>();
            var projectData = LegacyFileManager.Load(fileName, initialParameterConfig);

            Session.ProjectInfo = projectData.ProjectInfo;
            Session.ProjectInfo.LegacyProject = true;

            // Cache project name
            Session.ProjectInfo.Name = Path.GetFileNameWithoutExtension(fileName);

            if (this.ValidateUserAndDriveModel(projectData))
            {
                foreach (var parameter in initialParameterConfig)
                {
                    // Template block parameters change only when the engine accepts the value. A
                    // parameter name found in several template blocks is updated in each of them.
                    if (ParameterEngine.SetParameterValue(parameter.Key, parameter.Value))
                    {
                        foreach (TemplateBlock tb in TemplateBlocks)
                        {
                            RegularParameter tempRegularParam = tb.Parameters.OfType<RegularParameter>().FirstOrDefault(r => r.Name == parameter.Key);
                            if (tempRegularParam != null)
                            {
                                tempRegularParam.CurrentValue = parameter.Value;
                            }   
                        }
                    }
                }
                UpdateBitParameters();

                // Unlike the regular loader, this one does not add the file's page objects. New
                // pages come from AddSubroutine and AddPage and are then filled from the legacy
                // data.
                this.Pages.Clear();

                var loadedPages = projectData.Pages.ToList();
                // Maps each created subroutine's name to its block id for LoadPage. A duplicate
                // name makes Dictionary.Add throw, which LoadProject reports as a corrupt file.
                var subroutines = new Dictionary<string, int>();
                foreach (var subroutine in loadedPages.OfType<SubroutinePage>())
                {
                    // A null from AddSubroutine skips that subroutine with a console message.
                    // Otherwise the new subroutine is read back from ActivePage and filled.
                    if (this.AddSubroutine() != null)
                    {
                        var sub = this.ActivePage as SubroutinePage;
                        sub.OutputType = subroutine.OutputType;
                        LegacyFileManager.LoadSubroutine(projectData, subroutine.Name, sub, TemplateBlocks);
                        subroutines.Add(sub.Name, sub.SubroutineBlock.BlockId);
                    }
                    else
                        OutputConsole.Print(subroutine.Name + " - " + CultureManager.GetLocalizedString("ProjectLoad_NumberOfSubroutinesExceeded"));
                }

                // Regular pages are created after all subroutines, so the name map passed to
                // LoadPage is complete.
                foreach (var page in loadedPages.OfType<Page>())
                {
                    this.AddPage();
                    var p = this.ActivePage as Page;
                    LegacyFileManager.LoadPage(projectData, page.Name, p, TemplateBlocks, subroutines);
                }
                // The first page in Pages becomes active again, after AddSubroutine and AddPage
                // have moved ActivePage along the way.
                this.ActivePage = Pages.FirstOrDefault();
            }
            
        }

        /// <summary>
        /// Returns true only when the ownership check passes, the file's drive model is among the
        /// known databases, InitializeProjectEnvironment succeeds, and the selected platform is
        /// listed for that model or the list is empty. Every path that returns false calls
        /// ForceCloseProject, and most of them also show a notification.
        /// </summary>
        private Boolean ValidateUserAndDriveModel(ProjectData projectData)
        {
            Boolean validCombination = false;
            var projectInfoProperties = projectData.ProjectInfo.Properties;
            var projectOwner = projectInfoProperties.UserID;
            var isPublicProject = projectInfoProperties.IsPublicProject == true;
            var isLocalProject = !StaticMethods.IsProUser(projectOwner);

            // The && binds tighter than the ||, so this reads as (Pro primary user and public
            // project) or (owner not a Pro user). For example, a project whose owner is not a Pro
            // user passes here for any session user.
            if (StaticMethods.IsProUser(this.Session.UserInfo.PrimaryUser) && isPublicProject || isLocalProject)
            {
                validCombination = true;
            }
            else if (projectOwner == null || StaticMethods.IsUserRegistered(projectOwner, this.Session.UserInfo))
            {
                // This branch is reached only for a project owned by a Pro user that is not opened
                // as public by a Pro user. A null owner, or an owner registered to the session's
                // users, is accepted.
                validCombination = true;
            }
            else
            {
                // A Pro primary user is told the public project is unauthorized; anyone else is
                // told the registered user does not match.
                this.Notify(StaticMethods.IsProUser(Session.UserInfo.PrimaryUser) ?
                              NotificationPopupType.OpenPublicProjectUnauthorized : NotificationPopupType.RegisteredUserMismatch);
            }

            if (validCombination)
            {                
                var driveModelToInitialize = projectData.ProjectInfo.DriveModel;
                // Because of short-circuit evaluation, InitializeProjectEnvironment runs only when
                // the drive model is in DatabaseNames. That list is filled by
                // PromptUserToSelectProject or the command-line path in Initialize.
                if (this.Session.DatabaseNames.Contains(driveModelToInitialize)
                    && this.InitializeProjectEnvironment(driveModelToInitialize, projectData.ProjectInfo.SelectedPlatform, false))
                {
                    var selectValues = this.Session.PlatformCollection.Where(dm => dm.Key == driveModelToInitialize).FirstOrDefault();
                    List<string> platformList = selectValues.Value;
                    var platformName = projectData.ProjectInfo.SelectedPlatform;
                    
                    // The platform is rejected only when the list is non-empty and lacks it. For
                    // example, with platforms ["A","B"] a file naming "C" fails, while an empty
                    // list accepts any platform.
                    if (!platformList.Contains(platformName) && platformList.Any())
                    {
                        this.Notify(NotificationPopupType.MatchingProductRevisionNotFound);
                        this.ForceCloseProject();
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    this.Notify(NotificationPopupType.MatchingProductRevisionNotFound);
                    this.ForceCloseProject();
                }
            }
            else
            {
                this.ForceCloseProject();
                EventLog.LogError("Failed to open project.");
            }

            return false;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Setup users
            this.PrimaryUserName = Session.UserInfo.PrimaryUser;            
            
            // The secondary users are copied into a synchronized observable collection that the
            // screen binds to.
            var secondaryUsers = new SynchronizedObservableCollection<string>();
            secondaryUsers.AddRange(Session.UserInfo.SecondaryUsers);
            this.SecondaryUserNames = secondaryUsers;

            //Setup Events
            AddRemoveUserViewModel.UserListChanged += this.UpdateMaxAllowedConnections;
            AddRemoveUserViewModel.UpdateSecondaryUserList += this.UpdateSecondaryUserList;

            ProjectPropertiesViewModel.ProjectLocked += this.ProjectProperties_ProjectLocked;
            ProjectPropertiesViewModel.ProjectPropertiesSaved += this.ProgrammingViewModel_ProjectPropertiesSaved;
            
            DriveStateEngine.CpuLoadUpdated += UpdateCpuLoad;
            DriveStateEngine.IsConnectedChanged += UpdateIsConnected;
            DriveStateEngine.DownloadProgressChanged += UpdateDownloadProgress;
            DriveStateEngine.DownloadDescriptionChanged += UpdateDownloadDescription;
            DriveStateEngine.ConnectionLostEvent += On_DriveStateEngine_ConnectionLost;
            DriveStateEngine.ConnectionOpenFailedEvent += On_DriveStateEngine_ConnectionOpenFailed;
            DriveStateEngine.DifferentProgramDetectedEvent += On_DriveStateEngine_DifferentProgramDetected;
            DriveStateEngine.DifferentProgramDetectedForMonitoringEvent += On_DriveStateEngine_DifferentProgramDetectedForMonitoring;
            DriveStateEngine.DifferentRelatedParametersDetectedEvent += On_DriveStateEngine_DifferentRelatedParametersDetected;
            DriveStateEngine.DwezIsDisabledEvent += On_DriveStateEngine_DwezIsDisabled; ;
            CommunicationEngine.CmServerDeviceListNoUnavailableEvent += On_CommunicationEngine_CmServerDeviceListNoUnavailable;

            CompilationEngine.UploadProgressChanged += UpdateUploadProgress;
            CompilationEngine.UploadDescriptionChanged += UpdateUploadDescription;

            Session.LanguageChanged += Session_LanguageChanged;
            UpdateEngine.DownloadProgressUpdated += UpdateAutoUpdateProgress;

            // Forwards only the ConnectionMethod change of the communication setup as this view
            // model's own property notice.
            this.CommunicationSetupViewModel.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "ConnectionMethod")
                {
                    this.FirePropertyChanged("ConnectionMethod");
                }
            };

            MainWindowViewModel.RecievedFileToOpen += this.OnExternalFileRecieved;

            // Called once directly, so the version text and IsConnected bindings match the current
            // language before any language change happens.
            Session_LanguageChanged(this, null);

            try
            {
                // Takes the first command-line argument that is an existing file whose extension
                // equals FileManager.FILE_EXTENSION exactly; the string comparison is
                // case-sensitive.
                var projectFileFromCMD = Environment.GetCommandLineArgs().FirstOrDefault(c => File.Exists(c) && Path.GetExtension(c) == FileManager.FILE_EXTENSION);
                if (projectFileFromCMD != null)
                {
                    // Databases and platforms are loaded here because this path skips
                    // PromptUserToSelectProject, and validation needs both lists.
                    Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(
                        Directories.GetAppDriveModelsDirectoryPath()).ToList();
                    Session.PlatformCollection = DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames, 
                        Directories.GetAppDriveModelsDirectoryPath());

                    this.ProjectToOpen = projectFileFromCMD;
                    this.LoadProjectCommand.Execute(null);
                }
            }
            catch (Exception e)
            {
                // A failure here is only logged, so screen initialization still completes without
                // a project.
                EventLog.LogError("Exception occurred while opening program using a project file - {0}", e);
            }
        }
       

        /// <summary>
        /// Every subscription added in Initialize is removed here except
        /// UpdateEngine.DownloadProgressUpdated and the lambda on
        /// CommunicationSetupViewModel.PropertyChanged.
        /// </summary>
        public override void Deinitialize()
        {
            // The base teardown runs first, then handlers are detached in the same groups in which
            // Initialize attached them.
            base.Deinitialize();

            AddRemoveUserViewModel.UserListChanged -= this.UpdateMaxAllowedConnections;
            AddRemoveUserViewModel.UpdateSecondaryUserList -= this.UpdateSecondaryUserList;
            ProjectPropertiesViewModel.ProjectLocked -= this.ProjectProperties_ProjectLocked;
            ProjectPropertiesViewModel.ProjectPropertiesSaved -= this.ProgrammingViewModel_ProjectPropertiesSaved;
            
            DriveStateEngine.CpuLoadUpdated -= UpdateCpuLoad;
            DriveStateEngine.IsConnectedChanged -= UpdateIsConnected;
            DriveStateEngine.DownloadProgressChanged -= UpdateDownloadProgress;
            DriveStateEngine.DownloadDescriptionChanged -= UpdateDownloadDescription;
            DriveStateEngine.ConnectionLostEvent -= On_DriveStateEngine_ConnectionLost;
            DriveStateEngine.ConnectionOpenFailedEvent -= On_DriveStateEngine_ConnectionOpenFailed;
            DriveStateEngine.DifferentProgramDetectedEvent -= On_DriveStateEngine_DifferentProgramDetected;
            DriveStateEngine.DifferentProgramDetectedForMonitoringEvent -= On_DriveStateEngine_DifferentProgramDetectedForMonitoring;
            DriveStateEngine.DifferentRelatedParametersDetectedEvent -= On_DriveStateEngine_DifferentRelatedParametersDetected;
            DriveStateEngine.DwezIsDisabledEvent -= On_DriveStateEngine_DwezIsDisabled; ;
            CommunicationEngine.CmServerDeviceListNoUnavailableEvent -= On_CommunicationEngine_CmServerDeviceListNoUnavailable;

            CompilationEngine.UploadProgressChanged -= UpdateUploadProgress;
            CompilationEngine.UploadDescriptionChanged -= UpdateUploadDescription;
            Session.LanguageChanged -= Session_LanguageChanged;

            MainWindowViewModel.RecievedFileToOpen -= this.OnExternalFileRecieved;
        }


        private void Session_LanguageChanged(object sender, EventArgs e)
        {
            // Runs on every language change and once from Initialize. It rebuilds the localized
            // version text, then re-raises IsConnected so the connection display is refreshed.
            this.UpdateSystemVersionText();

            //Force update
            this.FirePropertyChanged("IsConnected");
        }

        /// <summary>
        /// The engine has already dropped the link; Yes connects again from the start.
        /// </summary>
        private async void On_DriveStateEngine_ConnectionLost(object sender, EventArgs e)
        {
            // The connection state is cleared before the prompt is awaited, so the screen shows
            // the lost link while the question is open.
            IsConnected = false;
            MonitorActive = false;
            if (await Prompt(NotificationPopupType.ConnectionLostDuringRead) == MessageBoxResult.Yes)
            {
                ConnectToDriveCommand.Execute(null);
            }
        }

        /// <summary>
        /// The link could not be opened; the second button opens the connection settings.
        /// </summary>
        private async void On_DriveStateEngine_ConnectionOpenFailed(object sender, EventArgs e)
        {
            if (await Prompt(NotificationPopupType.DriveOpenConnectionFailure) == MessageBoxResult.Yes)
            {
                ConnectionSettingsCommand.Execute(null);
            }
        }

        /// <summary>
        /// Another program is on the drive, so the download stopped; Yes overwrites it.
        /// </summary>
        private async void On_DriveStateEngine_DifferentProgramDetected(object sender, EventArgs e)
        {
            if (await Prompt(NotificationPopupType.DifferentProgramDetectedOnDriveForReconnect) == MessageBoxResult.Yes)
            {
                DownloadProgramOverwriteCommand.Execute(null);
            }
        }

        /// <summary>
        /// The drive runs another program, so it cannot be monitored; Yes downloads this one.
        /// </summary>
        private async void On_DriveStateEngine_DifferentProgramDetectedForMonitoring(object sender, EventArgs e)
        {
            // Monitoring is switched off before the prompt, since the drive's program does not
            // match this project.
            MonitorActive = false;
            if (await Prompt(NotificationPopupType.DifferentProgramDetectedForMonitoring) == MessageBoxResult.Yes)
            {
                DownloadProgramOverwriteCommand.Execute(null);
            }
        }

        /// <summary>
        /// The related parameters differ: Yes writes the project's to the drive, No reads the
        /// drive's into the project, OK monitors as they are, Cancel does nothing.
        /// </summary>
        private async void On_DriveStateEngine_DifferentRelatedParametersDetected(object sender, EventArgs e)
        {
            // Any result other than Yes, No or OK falls through the switch and does nothing.
            switch (await Prompt(NotificationPopupType.DifferentRelatedParametersDetected))
            {
                case MessageBoxResult.Yes:
                    DownloadRelatedParametersOverwriteCommand.Execute(null);
                    break;
                case MessageBoxResult.No:
                    DownloadRelatedParametersUploadCommand.Execute(null);
                    break;
                case MessageBoxResult.OK:
                    ForceEnterMonitoringModeCommand.Execute(null);
                    break;
            }
        }

        /// <summary>
        /// The drive's program is disabled and the link stays open; Yes verifies it again once
        /// the user has enabled it.
        /// </summary>
        private async void On_DriveStateEngine_DwezIsDisabled(object sender, EventArgs e)
        {
            if (await Prompt(NotificationPopupType.DisableFailed) == MessageBoxResult.Yes)
            {
                ReverifyConnectionToDriveCommand.Execute(null);
            }
        }

        /// <summary>
        /// The communication server has no free device slot; Retry connects again.
        /// </summary>
        private async void On_CommunicationEngine_CmServerDeviceListNoUnavailable(object sender, EventArgs e)
        {
            if (await Prompt(NotificationPopupType.CmServerDeviceListNotAvailable) == MessageBoxResult.Yes)
            {
                ConnectToDriveCommand.Execute(null);
            }
        }

        /// <summary>
        /// A project sent by a second instance or the shell is opened once the open one is
        /// closed; Cancel on the save question keeps the open project.
        /// </summary>
        private async void OnExternalFileRecieved(object sender, string fileName)
        {
            // An empty name or a file that no longer exists is ignored before the open project is
            // touched.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return;
            }

            if (await TryCloseProject(NotificationPopupType.ExternalFileSaveBeforeClose))
            {
                // Invoke runs the path assignment and the load command on the UI dispatcher,
                // wherever the await resumes.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.ProjectToOpen = fileName;
                    this.LoadProjectCommand.Execute(null);
                });
            }
        }

        /// <summary>
        /// Updates the system version text according to the language settings
        /// </summary>
        private void UpdateSystemVersionText()
        {
            // Cache the system properties
            var libraryInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // The executing assembly's file version is appended directly to the localized prefix,
            // with no separator added here.
            this.SystemVersion = CultureManager.GetLocalizedString("SystemVersion") + libraryInfo.FileVersion;
        }

        #endregion FenriRix Methods

        #region Async FenriRix Methods

        public void ToggleDisplay()
        {
            // Only the exact string "Collapsed" switches to the settings display. Any other value,
            // null included, switches back to the programming display.
            if ("Collapsed" == this.DwezSettingsVisibility)
            {
                this.ShowDwezSettingsDisplay();
            }
            else
            {
                this.ShowProgrammingDisplay();
            }
        }

        public void ToggleHelp()
        {            
            var helpFilePath = this.GetHelpFilePath();

            // Existence is checked against the name joined with the help directory, while
            // ShowHelpTopic receives the name as GetHelpFilePath returns it.
            if (!String.IsNullOrEmpty(helpFilePath) &&
                File.Exists(Path.Combine(Directories.GetAppHelpDirectoryPath(), helpFilePath)))
            {
                // Open the help file.
                HelpProvider.ShowHelpTopic(null, this.GetHelpFilePath());
            }
            else
            {
                this.Notify(NotificationPopupType.HelpFileNotFound);
            }
        }

        public string GetHelpFilePath()
        {
            string filePath = null;

            // With a project open, the help file comes from the already initialized database.
            if (this.Session != null && this.Session.IsProjectOpen)
            {
                filePath = this.DatabaseEngine.GetDriveModelInfo().HelpFile;
            }
            else if ((this.DatabaseEngine?.Initialize(Directories.GetAppDriveModelsDirectoryPath(), 
                Settings.Default.DriveModel, this.Session?.ProjectInfo?.SelectedPlatform)) == true)
            {
                filePath = this.DatabaseEngine.GetDriveModelInfo().HelpFile;
                this.DatabaseEngine.Deinitialize();
            }

            return filePath;
        }

        public void OnCorruptFileDetected()
        {
            // The notice is shown before the project is closed.
            this.Notify(NotificationPopupType.CorruptFile);
            this.CloseProject();
        }

        public Boolean IsAnalogOutputInUse(String selectValue)
        {
            var analogOutputID = this.DatabaseEngine.GetAnalogOutputParameterId(selectValue);

            // True only when the analog output id has an entry and that entry is not null; a key
            // mapped to null counts as free.
            return analogOutputLinkages.ContainsKey(analogOutputID) && analogOutputLinkages[analogOutputID] != null;
        }

        public void ProgrammingViewModel_LastBlockOfTypeDeleted(object sender, BlockModel e)
        {
            //If the last copy of the Analog Output block is removed, then restore default values.
            var restoreKeys = analogOutputLinkages.Where(l => l.Value?.DisplayName == e.TemplateBlock.DisplayName).ToList();
            var parameterToRestore = this.DatabaseEngine.GetAnalogOutputParameterRelationships();

            if (e.TemplateBlock.AnalogOutputSelectedValue != null && e.TemplateBlock.AnalogOutputSelectValues != null)
            {
                // The current send-to choice is kept in SendToUndoStack under the template's block
                // id, so an undo can put it back.
                this.SendToUndoStack[e.TemplateBlock.BlockId] = e.TemplateBlock.AnalogOutputSelectedValue;
                // Resets the choice to the option whose value equals the localized default text;
                // FirstOrDefault gives null when no option matches.
                e.TemplateBlock.AnalogOutputSelectedValue = e.TemplateBlock.AnalogOutputSelectValues.FirstOrDefault(v => v.Value == CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"));
            }
            foreach (var ao in restoreKeys)
            {
                foreach (var p in parameterToRestore.Where(a => a.AnalogOutputParameterId == ao.Key).ToList())
                {
                    // Each parameter tied to a restored analog output goes back to the default
                    // value from its parameter info.
                    this.ParameterEngine.SetParameterValue(p.ParameterId, this.ParameterEngine.GetParameterInfo(p.ParameterId).DefaultValue);
                }
            }
        }

        #endregion Async FenriRix Methods

        #region Display Toggling Members

        /// <summary>
        /// Shows the programming related files
        /// </summary>
        private void ShowProgrammingDisplay()
        {
            this.DwezSettingsVisibility = "Collapsed";
            this.ProgrammingVisibility = "Visible";
        }

        /// <summary>
        /// Shows the DWEZ settings files
        /// </summary>
        private void ShowDwezSettingsDisplay()
        {
            this.ProgrammingVisibility = "Collapsed";
            this.DwezSettingsVisibility = "Visible";
            // An index of -1 clears the user selection when the settings display opens.
            this.SelectedUserIndex = -1; // Force user to select new user
        }

        #endregion Display Toggling Members

        /// <summary>
        /// Syncs the related parameters.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        private void SyncRelatedParameters(List<Parameter> parameters)
        {
            // SyncParameterValue runs concurrently on pool threads with no set order, and the
            // method returns only after every regular parameter has been handled.
            Parallel.ForEach(parameters.OfType<RegularParameter>(), parameter =>
            {
                DriveStateEngine.SyncParameterValue(parameter);
            });
        }

        /// <summary>
        /// Event handler for the page block selection event
        /// </summary>
        /// <param name="sender"><see cref="PageBase"/> issuing the event</param>
        /// <param name="e">Block containing the updated parameters</param>
        private async void Page_BlockSelected(object sender, BlockModel e)
        {
            // Null selections are ignored, as are selections from any page other than the active
            // one.
            if (e == null)
            {
                return;
            }

            var page = sender as PageBase;
            if (page == null || this.ActivePage != page)
            {
                return;
            }

            // The parameter update runs on a pool thread so the UI thread is not held, and the
            // handler resumes after it finishes.
            await Task.Run(() =>
            {
                this.UpdateBlockModelParameters(e);
            });
        }

        /// <summary>
        /// Event handler for the page connection count event
        /// </summary>
        /// <param name="sender"><see cref="PageBase"/> issuing the event</param>
        /// <param name="e">Current number of connections</param>
        private void Page_NumConnectionsChanged(object sender, int e)
        {
            // The connection count is recomputed from the project as a whole, so the count passed
            // in the event is not used.
            this.UpdateConnectionCount();            
        }
    }
}
