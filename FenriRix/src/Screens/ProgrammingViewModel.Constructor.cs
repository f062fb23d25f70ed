using RenvarelLib.Logging;
using RenvarelLib.Threading;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Serialize;
using FenriRix.Core;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.Properties;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SysTasks = System.Threading.Tasks;
using TemplateBlock = FenriRix.CustomControls.TemplateBlock;

namespace FenriRix.Screens
{
    /// <summary>
    /// ViewModel class for client side programming screen
    /// </summary>
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Graphical Properties

        /// <summary>
        /// Stores the Undo Stack (Analog Output Blocks selection) after deleting a block.
        /// </summary>
        public IDictionary<int, AnalogOutputSelectValue> SendToUndoStack { get; set; } = new Dictionary<int, AnalogOutputSelectValue>();

        #endregion Graphical Properties

        #region User management properties
        /// <summary>
        /// -1 means no user is selected.
        /// </summary>
        private int _SelectedUserIndex = -1;
        #endregion

        private SynchronizedObservableCollection<ErrorResult> _CompilationErrors = new SynchronizedObservableCollection<ErrorResult>();

        private string _ProgrammingVisibility = "Visible";

        private string _DwezSettingsVisibility = "Collapsed";

        private bool _IsSnapToItemsEnabled = Settings.Default.SnapToItemsEnabled;

        private uint _UserStepCount = 1;

        private SimulationStatus _SimulationStatus = SimulationStatus.Idle;

        private readonly Regex _findQuoteEscapedSpaces = new Regex("\"[^\"]*\"", RegexOptions.Compiled);
        #region Commands

        /// <summary>
        /// Raised to open the upload popup
        /// </summary>
        public event EventHandler OpenUploadPopup;

        /// <summary>
        /// Raised to open the check for updates popup window
        /// </summary>
        public event EventHandler CheckForUpdatesRequest;

        /// <summary>
        /// Command that builds on top of the ui busy command to do a few extra tasks first
        /// </summary>
        /// <returns>new ui busy command with specified task before execution</returns>
        private RelayCommand NewUIBusyCommand(Action action, BusyPopupType type, Predicate<object> canExecute = null)
        {
            // The action runs on a thread-pool thread, so anything it does to bound UI state has
            // to be marshalled back to the dispatcher, as SaveProject does for the diagrams.
            return new RelayCommand(async _ =>
            {
                SetBusy(BusyPopupType.LoadingProject);

                // This runs after SetBusy, so the busy popup type ends up being the one passed in
                // rather than LoadingProject.
                MainWindowViewModel.BusyPopupType = type;
                await Task.Run(() => action());

                UnsetBusy();
            }, canExecute);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for the programming view model. Set up the required commands.
        /// </summary>
        public ProgrammingViewModel()
        {
            DefaultDirectory = Settings.Default.ProjectDirectory;

            // Sync Commands
            BrowseForDirectoryCommand = Commands.NewSyncCommand(() => BrowseForDirectory());
            OpenProjectCommand = Commands.NewSyncCommand(() => PromptUserToSelectProject());
            AddPageCommand = Commands.NewSyncCommand(() => PromptUserForNewPageName());
            AddSubroutineCommand = Commands.NewSyncCommand(() => PromptUserForNewSubroutineName());
            ClearSearchCommand = Commands.NewSyncCommand(() => ClearSearchText());
            TogglePanCommand = Commands.NewSyncCommand(() => TogglePan());
            ToggleTextCommand = Commands.NewSyncCommand(() => ToggleInsertText());

            EraseDriveProgramConfirmCommand = Commands.NewSyncCommand(() => EraseDriveProgramConfirm());
            EraseAndResetDriveProgramConfirmCommand = Commands.NewSyncCommand(() => EraseAndResetDriveProgramConfirm());

            OpenSaveSubroutinePopupCommand = Commands.NewSyncCommand(() => OpenSaveSubroutinePopup());
            OpenImportSubroutinePopupCommand = Commands.NewSyncCommand(() => OpenImportSubroutinePopup());
            ToggleSnapToItemsCommand = Commands.NewSyncCommand(() => ToggleSnapToItems());
            EnterSimulatedValue = Commands.NewSyncCommand<object>(UpdateSimulatedValueInput);
            EnterRelatedParameterValue = Commands.NewSyncCommand<object>(UpdateRelatedParameterInput);
            SetParameterValueCommand = Commands.NewSyncCommand<object>(UpdateParameterInput);
            ShowProgrammingDisplayCommand = Commands.NewSyncCommand(() => ShowProgrammingDisplay());
            ShowDwezSettingsDisplayCommand = Commands.NewSyncCommand(() => ShowDwezSettingsDisplay());
            DeletePageCommand = Commands.NewSyncCommand((p) => DeletePage(p, false));
            RenamePageCommand = Commands.NewSyncCommand((p) => RenamePage(p));
            // Does nothing when no block diagram is active.
            DeleteSelectionCommand = Commands.NewSyncCommand(() => ActiveBlockDiagram?.Delete());

            // Event Commands
            NewProjectCommand = Commands.NewEventCommand(this, () => OpenNewProjectPopup);
            OpenProjectPropertiesCommand = Commands.NewEventCommand(this, () => OpenProjectPropertiesPopup);
            ConnectionSettingsCommand = Commands.NewEventCommand(this, () => OpenConnectionSettingsPopup);
            DistributeHorizontallyCommand = Commands.NewEventCommand(this, () => ActiveBlockDiagram?.DistributeHorizontallyClicked);
            DistributeVerticallyCommand = Commands.NewEventCommand(this, () => ActiveBlockDiagram?.DistributeVerticallyClicked);
            OpenExportPopupCommand = Commands.NewEventCommand(this, () => OpenExportPopup);
            OpenUploadPopupCommand = Commands.NewEventCommand(this, () => OpenUploadPopup);
            OpenExcelExportPopupCommand = Commands.NewEventCommand(this, () => OpenExcelExportPopup);
            OpenSearchPopupCommand = Commands.NewEventCommand(this, () => OpenSearchPopupRequested);
            AboutDwezCommand = Commands.NewEventCommand(this, () => OpenAboutDwezPopup);
            CheckForUpdatesCommand = Commands.NewEventCommand(this, () => CheckForUpdatesRequest);
            AddNewUserCommand = Commands.NewEventCommand(this, () => OpenAddNewUserPopup);
            RemoveUserCommand = Commands.NewEventCommand(this, () => OpenRemoveUserPopup);

            // Async Commands
            CloseProjectCommand = Commands.NewAsyncCommand(async () => await TryCloseProject(NotificationPopupType.GeneralConfirm));

            ToggleConsoleCommand = Commands.NewAsyncCommand<object>(ToggleConsole);
            ToggleHeaderCommand = Commands.NewAsyncCommand<object>(ToggleHeader);
            NavigableResultClickedCommand = Commands.NewAsyncCommand<object>(NavigableResultClicked);
            WriteParameterValueCommand = Commands.NewAsyncCommand<object>(WriteParameterValue);

            EnterMonitoringModeCommand = Commands.NewAsyncCommand(() => EnterMonitoringMode());
            ExitMonitoringModeCommand = Commands.NewAsyncCommand(() => EnterIdleMode());

            ZoomInCommand = Commands.NewAsyncCommand<object>(ZoomIn);
            ZoomOutCommand = Commands.NewAsyncCommand<object>(ZoomOut);
            OpenHelpCommand = Commands.NewAsyncCommand<object>(OpenHelp);
            SimulationStartCommand = Commands.NewAsyncCommand(() => SimulationStart());
            SimulationStopCommand = Commands.NewAsyncCommand(() => SimulationStop());
            SimulationStepCommand = Commands.NewAsyncCommand(() => SimulationStep());
            SimulationResetCommand = Commands.NewAsyncCommand(() => SimulationReset());
            GoToPageCommand = Commands.NewAsyncCommand<object>(GoToPage);
            ChangePageCommand = Commands.NewAsyncCommand<object>(o => ChangePage(o));
            ToggleBlockPropertiesCommand = Commands.NewAsyncCommand<object>(o => ToggleBlockProperties(o));

            LoadProjectCommand = NewUIBusyCommand(() => LoadProject(), BusyPopupType.LoadingProject);
            // Connecting is disabled only while the session reports busy. A null session leaves it
            // enabled.
            ConnectToDriveCommand = NewUIBusyCommand(() => ConnectToDrive(), BusyPopupType.CommAction, _ => Session?.IsBusy != true);
            ReverifyConnectionToDriveCommand = NewUIBusyCommand(() => ReverifyConnectionToDrive(), BusyPopupType.CommAction);
            DisconnectFromDriveCommand = NewUIBusyCommand(() => DisconnectFromDrive(), BusyPopupType.Disconnecting);
            CompileCommand = NewUIBusyCommand(() => Compile(), BusyPopupType.Compile);
            DownloadCommand = NewUIBusyCommand(() => DownloadProgram(), BusyPopupType.DownloadProgram);
            DownloadProgramOnlyOverwriteCommand = NewUIBusyCommand(() => DownloadProgramOnlyOverwrite(), BusyPopupType.DownloadProgram);
            DownloadProgramOverwriteCommand = NewUIBusyCommand(() => DownloadProgramOverwrite(), BusyPopupType.DownloadProgram);
            DownloadAndMonitorCommand = NewUIBusyCommand(() => DownloadAndMonitor(), BusyPopupType.DownloadProgram);
            DownloadRelatedParametersOverwriteCommand = NewUIBusyCommand(() => DownloadRelatedParametersOverwrite(), BusyPopupType.DownloadProgram);
            DownloadRelatedParametersUploadCommand = NewUIBusyCommand(() => DownloadRelatedParametersUpload(), BusyPopupType.DownloadProgram);
            UploadParametersCommand = NewUIBusyCommand(() => UploadParameters(), BusyPopupType.CommAction);
            EraseDriveProgramCommand = NewUIBusyCommand(() => EraseDriveProgram(), BusyPopupType.EraseProgram);
            EraseAndResetDriveProgramCommand = NewUIBusyCommand(() => EraseAndResetDriveProgram(), BusyPopupType.EraseAndResetProgram);
            ForceEnterMonitoringModeCommand = NewUIBusyCommand(() => ForceEnterMonitoringMode(), BusyPopupType.CommAction);
            // Initialize
            Pages = new PageCollection();
            // Page additions and removals are handled from construction onward.
            Pages.CollectionChanged += Pages_CollectionChanged;

            TemplateBlocks = new SynchronizedObservableCollection<TemplateBlock>();

            // Set up the available block tabs.
            BlockTabs = new SynchronizedObservableCollection<IBlockTab>();

            // Set up the available block sub-tabs.
            BlockSubTabs = new SynchronizedObservableCollection<IBlockSubTab>();

            // Refreshing View to move selection.
            try
            {
                // A failure here is logged and rethrown, so the view model is never built without
                // its template block view.
                TemplateBlocksView = CollectionViewSource.GetDefaultView(TemplateBlocks);
            }
            catch (Exception ex)
            {
                EventLog.LogError("Failed to refresh template block view. Exception: {0}", ex);
                throw;
            }
            // Dictionary for link between analog output block and monitor block
            analogOutputLinkages = new Dictionary<string, TemplateBlock>();
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Shows a notification popup and waits for the user's answer
        /// </summary>
        /// <param name="type">The notification to show</param>
        /// <returns>The user's answer</returns>
        private async Task<MessageBoxResult> Prompt(NotificationPopupType type)
        {
            // Completes only when the user dismisses the popup.
            return await MainWindowViewModel.WaitForNotificationPopup(type);
        }

        /// <summary>
        /// Shows a notification popup
        /// </summary>
        /// <param name="type">The notification to show</param>
        private void Notify(NotificationPopupType type)
        {
            // Returns at once without waiting for the user.
            MainWindowViewModel.ShowNotificationPopup(type);
        }

        private void ClearSearchText()
        {
            SearchText = "";
        }

        private void TogglePan()
        {
            IsPanEnabled = !IsPanEnabled;
        }

        private void ToggleInsertText()
        {
            IsInsertTextEnabled = !IsInsertTextEnabled;
        }

        /// <summary>
        /// Updates the simulated value input guy who handles the UI side of the Input Block's Simulator when text
        /// is entered into the simulated value text box.
        /// Triggers when enter button is pressed when entering simulated values.
        /// </summary>
        /// <param name="textBox"></param>
        private void UpdateSimulatedValueInput(object textBox)
        {
            if (!(textBox is UIElement element))
            {
                return;
            }

            // Pushes the typed text to the source when Enter is pressed, whatever the binding's
            // update trigger is. Anything that is not a UIElement is ignored.
            BindingOperations.GetBindingExpression(element, TextBox.TextProperty)?.UpdateSource();
        }

        /// <summary>
        /// Occurs when enter is pressed when entering a value for a parameter/
        /// </summary>
        /// <param name="textBox"></param>
        private void UpdateRelatedParameterInput(object textBox)
        {
            if (!(textBox is UIElement element))
            {
                return;
            }

            BindingExpression expression = BindingOperations.GetBindingExpression(element, TextBox.TextProperty);
            expression?.UpdateSource();

            // If the value was set then mark the project as modified
            if (expression != null)
            {
                if (SetParameterValue(textBox))
                {
                    MainWindowViewModel.HasUnsavedChanges = true;
                    Session.ProjectInfo.LastChangeTime = DateTime.Now;
                }

                // When nothing is selected any more, the previously selected block still gets its
                // parameters refreshed.
                var block = ActivePage.SelectedBlock ?? ActivePage.PreviouslySelectedBlock;
                var activeParameter = ActivePage.SelectedParameter;

                if (block != null)
                {
                    UpdateBlockModelParameters(block);
                }

                // If the updates above left SelectedParameter as it was captured, it is cleared.
                // Otherwise the captured parameter is put back.
                if (ActivePage.SelectedParameter == activeParameter)
                {
                    ActivePage.SelectedParameter = null;
                }
                else
                {
                    ActivePage.SelectedParameter = activeParameter;
                }
            }
        }


        /// <summary>
        /// Updates parameter input command that takes a parameter and calls set parameter value
        /// </summary>
        /// <param name="parameter"></param>
        private void UpdateParameterInput(object parameter)
        {
            // If the value was set then mark the project as modified
            if (SetParameterValue(parameter))
            {
                MainWindowViewModel.HasUnsavedChanges = true;
                Session.ProjectInfo.LastChangeTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Occurs when the user changes the parameter value in the property panel.
        /// </summary>
        /// <param name="obj"></param>
        private bool SetParameterValue(object obj)
        {
            object data = obj;

            // If its an element get the loaded data context
            if (obj is UIElement element)
            {
                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(element, TextBox.TextProperty);

                // Ensure the parameter is in a valid state
                if ((bindingExpression == null) || bindingExpression.HasValidationError)
                {
                    return false;
                }

                // The parameter object is taken from the binding's data item, not from the
                // element.
                data = bindingExpression.DataItem;
            }

            bool result = false;

            // If its a regular parameter
            if (data is RegularParameter parameter)
            {
                int currentValue = ParameterEngine.GetParameterInfo(parameter.Name).CurrentValue;
                // The old value is read before the write. The result is true only when the input
                // is valid, the engine accepts it and the value really changed, so unchanged
                // entries do not mark the project modified.
                result = parameter.IsInputValid &&
                         parameter.IsValid() &&
                         ParameterEngine.SetParameterValue(parameter.Name, parameter.CurrentValue) &&
                         currentValue != parameter.CurrentValue;

                // Need to sync changes with existing parameters since they aren't the same object
                foreach (TemplateBlock block in TemplateBlocks)
                {
                    // Only the first parameter with this name in each template block is updated.
                    var relatedParameter = block.Parameters.OfType<RegularParameter>().
                        FirstOrDefault(r => r.Name == parameter.Name);

                    if (relatedParameter != null)
                    {
                        relatedParameter.CurrentValue = parameter.CurrentValue;
                    }
                }
            }
            // Else it must be a bit parameter
            else if (data is BitParameter bitParameter)
            {
                int currentBaseValue = ParameterEngine.GetParameterInfo(bitParameter.BaseParameterName).CurrentValue;
                // Only the bits under the parameter's mask change; every other bit of the base
                // value is carried over unchanged.
                int newValue = GetUpdatedBitParameterValue(bitParameter, currentBaseValue);
                result = ParameterEngine.SetParameterValue(bitParameter.BaseParameterName, newValue);

                // If the drive didn't accept this update then change the bit toggle back
                if (!result)
                {
                    // The drive rejected the value, so the toggle is moved back to the selection
                    // that matches the base value's current masked bits. If no selection matches,
                    // SelectedValue becomes null.
                    IBitParameterSelection selection = bitParameter.Selections.FirstOrDefault(s =>
                        s.BitSelectionValue == (bitParameter.BitMaskValue & currentBaseValue));

                    bitParameter.SelectedValue = selection;
                    Notify(NotificationPopupType.ParamFactorySettingFail);
                }
                else
                {
                    // Need to sync changes with existing parameters since they aren't the same object
                    RegularParameter relatedParameterInfo = null;
                    foreach (TemplateBlock block in TemplateBlocks)
                    {
                        var relatedParameter = block.Parameters.OfType<RegularParameter>().
                            FirstOrDefault(r => r.Name == bitParameter.BaseParameterName);

                        if (relatedParameter != null)
                        {
                            if (relatedParameterInfo == null)
                            {
                                relatedParameterInfo = relatedParameter;
                            }

                            relatedParameter.CurrentValue = newValue;
                        }

                        var relatedBitParameter = block.Parameters.OfType<BitParameter>()
                            .FirstOrDefault(r => r.Id == bitParameter.Id);

                        if (relatedBitParameter != null)
                        {
                            relatedBitParameter.SelectedValue = relatedBitParameter.Selections.FirstOrDefault(
                                s => s.Id == bitParameter.SelectedValue.Id);
                        }
                    }
                }

                // A value the drive accepted only counts as a change when the base value really
                // differs, so picking the same bits again does not mark the project modified.
                result &= currentBaseValue != newValue;
            }

            return result;
        }

        /// <summary>
        /// Gets updated bit parameter value for a newly selected value.
        /// </summary>
        /// <param name="bitParameter"></param>
        /// <param name="baseParameterValue"></param>
        /// <returns></returns>
        private int GetUpdatedBitParameterValue(BitParameter bitParameter,
            int baseParameterValue)
        {
            int currentValue = baseParameterValue;
            IBitParameterSelection newSelection = bitParameter.SelectedValue;

            // Something of a sanity check. They should be the same length.
            if (bitParameter.BitMask.Length == newSelection.BitSelectionString.Length)
            {
                // Bits are right to left, but strings are written left to right so
                // we need to reverse the bit setting logic
                for (int i = 0; i < bitParameter.BitMask.Length; i++)
                {
                    // Character 0 of BitMask is the most significant bit. For example, with
                    // BitMask "0110", selection "0100" and base 15 (1111), bit 1 is cleared and
                    // bit 2 is kept set, which gives 13 (1101).
                    int bitIndex = bitParameter.BitMask.Length - 1 - i;
                    if (bitParameter.BitMask[bitIndex] == '1')
                    {
                        // If the new value has the bit set 1 then this parameter's value bit needs to be 1
                        if (newSelection.BitSelectionString[bitIndex] == '1')
                        {
                            // Set the bit value to one without changing the other bits
                            currentValue |= 1 << i;
                        }
                        else
                        {
                            currentValue &= ~(1 << i);
                        }
                    }
                }
            }

            return currentValue;
        }

        /// <summary>
        /// Saves the subroutine at the provided path
        /// </summary>
        /// <param name="subroutineFileName">File name of the subroutine</param>
        /// <param name="directory">Directory to save the file to</param>
        /// <param name="subroutinePage">The subroutine page to save</param>
        /// <param name="serializedDiagram">The serialized diagram.</param>
        /// <param name="isExportCommand"></param>
        public void SaveOrLoadSubroutine(string subroutineFileName, string directory, SubroutinePage subroutinePage,
            KeyValuePair<int, string> serializedDiagram, bool isExportCommand)
        {
            // Falls back to the session's primary user when the project has no user id. The
            // pro-user check uses this name for both save and load.
            string localUserName = Session.ProjectInfo?.Properties?.UserID ?? Session.UserInfo.PrimaryUser;

            if (isExportCommand)
            {
                try
                {
                    // If the file save succeeded then close the popup
                    if (FileManager.SaveSubroutine(subroutineFileName, directory, Session?.ProjectInfo,
                        subroutinePage, serializedDiagram, StaticMethods.IsProUser(localUserName)))
                    {
                        (MainWindowViewModel.ActivePopup as ImportExportSubroutineViewModel)?.CloseCommand.Execute(null);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.Subroutine_Save_Error_Unauthorized);
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Failed to save subroutine. " + ex.Message);
                    MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.Subroutine_Save_Error);
                }
            }
            else
            {
                try
                {
                    var loadResult = FileManager.LoadSubroutine(subroutineFileName, directory, Session?.ProjectInfo,
                        StaticMethods.IsProUser(localUserName));

                    if (loadResult.Success)
                    {

                        var subroutine = loadResult.ResultValue; // Page must be generated first because this already creates the block and page
                        if (AddSubroutine(-1, subroutine.Name) != null)
                        {
                            // This relies on the page just added by AddSubroutine being the active
                            // page.
                            var newSubroutine = ActivePage as SubroutinePage;

                            // Relationships between blocks is handled through a list of create edge arguments
                            string newSerializedDiagram = subroutine.SerializedDiagram;

                            // Update the diagram before using it. This will make sure the block and its page are in sync before adding it to the main window.
                            // This was done differently before deleting subroutine pages and opening a page with the same ID that was deleted would crash because
                            // block ids were being reassigned every time.
                            newSerializedDiagram = FileManager.UpdateSubroutineDiagram(newSerializedDiagram, newSubroutine);

                            List<int> currentBlocks = DatabaseEngine.GetBlocks().Select(db => db.Id).ToList();
                            // The new page's own output block is always kept. Any block id in the
                            // diagram that is neither a database block nor this output block is
                            // removed and reported in the console.
                            currentBlocks.Add(newSubroutine.OutputBlock.BlockId);
                            var blocksToRemove = FileManager.GetBlockIds(newSerializedDiagram).Where(s => !currentBlocks.Any(d => d == s)).ToList();
                            newSerializedDiagram = FileManager.RemoveMissingBlocks(newSerializedDiagram, blocksToRemove);
                            blocksToRemove.ForEach(m => OutputConsole.Print(string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_FailedToImportBlock"), m)));
                            // The console is expanded so the removed block ids can be seen
                            // alongside the popup.
                            if (blocksToRemove.Any())
                            {
                                ConsoleExpanded = true;
                                Notify(NotificationPopupType.ImportSubroutine_Error_NotSupported);
                            }

                            // Order matters a lot here. Adding the block to the page first causes template blocks to disappear as well.
                            TemplateBlocks.Add(newSubroutine.OutputBlock);
                            newSubroutine.GraphSource = new BlocksGraphSource(this);
                            newSubroutine.OutputType = subroutine.OutputType;
                            newSubroutine.SerializedDiagram = newSerializedDiagram;

                            UpdateConnectionCount();
                            FirePropertyChanged(nameof(MaxAllowedConnections));

                            InitializeAnalogOutputLinkages();
                            UpdateBitParameters();

                            // If the file load succeeded then close the popup
                            (MainWindowViewModel.ActivePopup as ImportExportSubroutineViewModel)?.CloseCommand.Execute(null);
                        }
                    }
                    else
                    {
                        Notify(loadResult.MessageType);
                    }
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Failed to open subroutine. Corrupt File.", ex);
                    Notify(NotificationPopupType.ImportSubroutine_Error);
                }
            }
        }

        /// <summary>
        /// Gets the current project info with updated special parameters.
        /// For a public project the user is asked to confirm first; returns null if there is
        /// no project or the user declines.
        /// </summary>
        public ProjectInfo GetProjectInfo()
        {
            var projectInfo = Session?.ProjectInfo;
            if (projectInfo == null)
            {
                return null;
            }

            // The special parameters are written onto the session's project info before the
            // confirmation, so they are updated even when the user declines.
            projectInfo.SpecialParameters = DriveStateEngine.GetProjectSpecialParameters();

            ProjectProperties properties = projectInfo.Properties;
            if (properties != null
                && properties.IsPublicProject == true)
            {
                if (properties.PublicMessageAlreadyDisplayed == false)
                {
                    MessageBoxResult msg = System.Windows.MessageBox.Show(
                            CultureManager.GetLocalizedString("Notify_Body_PublicProjectConfirm"),
                             CultureManager.GetLocalizedString("Notify_Header_PublicProjectConfirm"),
                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    // Anything other than Yes cancels the save, and the caller returns without
                    // writing a file.
                    if (msg != MessageBoxResult.Yes)
                    {
                        return null;
                    }
                }

                properties.PublicMessageAlreadyDisplayed = true;
            }

            return projectInfo;
        }

        /// <summary>
        /// Saves the project to a file named after the project info,
        /// in the project's directory or else the default directory.
        /// </summary> 
        public void SaveProject()
        {
            // Monitoring is paused for the whole save and turned back on at the end only if it was
            // running before.
            bool monitorStopped = MonitorActive;
            MonitorActive = false;

            // The diagrams are serialized on the UI thread because the save can run from a
            // background command.
            Dictionary<int, string> serializedDiagrams = System.Windows.Application.Current.Dispatcher.Invoke(
                () => ProgrammingScreen.GetSerializedDiagrams(0));

            try
            {
                // Get the project info
                ProjectInfo projectInfo = GetProjectInfo();
                if (projectInfo == null)
                {
                    return;
                }

                // Save the project
                string fileName = Path.Combine(projectInfo.Directory ?? DefaultDirectory,
                    projectInfo.Name + FileManager.FILE_EXTENSION);

                // If a directory already has the target file name, a warning is shown and nothing
                // is saved.
                if (Directory.Exists(fileName))
                {
                    Notify(NotificationPopupType.SpeedSet_Warning);
                    return;
                }

                // Try to read the EEPROM
                byte[] eeprom = ParameterEngine.BackupEeprom();

                // A failed EEPROM read does not stop the save. The project is written with a null
                // backup and the failure is noted in the console.
                if (eeprom == null)
                {
                    EventLog.LogError("Failed to backup EEPROM");
                    OutputConsole.Print(CultureManager.GetLocalizedString("ProjectSave_Failed_EEPROM"));
                }

                // Get the last compiled values if possible
                DownloadParameters downloadParameters = DriveStateEngine.GetLoadedDownloadParameters();
                // The exported download parameters are used after a successful compile, or when
                // the last compile had no errors and parameters are loaded. Otherwise only the
                // last compile time is stored.
                DownloadParameters parametersUsed = (CompilationStatus == CompilationStatus.CompiledSuccessfully) ||
                        (CompilationStatus != CompilationStatus.CompiledWithErrors && downloadParameters != null) ?
                    DriveStateEngine.ExportDownloadParameters() :
                    new DownloadParameters { Timestamp = DriveStateEngine.GetLastCompileTimeString() };

                if (FileManager.Save(fileName, projectInfo, Pages, serializedDiagrams, eeprom, parametersUsed))
                {
                    // A successful save records the directory actually used, so later saves go to
                    // the same place.
                    Session.ProjectInfo.Directory = Path.GetDirectoryName(fileName);
                    OutputConsole.Print(CultureManager.GetLocalizedString("ProjectSave_Successful"));
                }
                else
                {
                    EventLog.LogError("Failed to save project to file");
                    OutputConsole.Print(CultureManager.GetLocalizedString("ProjectSave_Failed"));
                }
            }
            catch (Exception ex)
            {
                EventLog.LogError("Failed to save project to file. Exception: {0}", ex);
                OutputConsole.Print(CultureManager.GetLocalizedString("ProjectSave_Failed_Exception") + $" {ex}");
                // The changes stay unsaved. IsProjectModified would save again a project whose
                // file is missing, and fail again, without end.
                return;
            }
            finally
            {
                // Also when the save returns early without writing a file.
                if (monitorStopped)
                {
                    MonitorActive = monitorStopped;
                }
            }

            // Indicate we have no unsaved changes (not done in file manager because it is called without a UI)
            MainWindowViewModel.HasUnsavedChanges = (int)IsProjectModified(false) >= 1;
        }

        #endregion Private Methods
    }
}
