using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using RenvarelLib.Logging;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using Telerik.Windows.Diagrams.Core;
using System.ComponentModel;
using FenriRix.Core;
using RenvarelLib;
using Telerik.Windows.Controls.Diagrams.Extensions.ViewModels;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using FenriRix.Base.Data;
using Telerik.Windows.Controls;
using WPFLocalizeExtension.Engine;

namespace FenriRix.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Methods

        /// <summary>
        /// Asks the user if he or she would like to save the project (if applicable),
        /// then attempts to close it.
        /// </summary>
        /// <returns>Returns a boolean indicating whether or not the project was closed (or save and closed).</returns>
        public async Task<bool> TryCloseProject(NotificationPopupType popupType = NotificationPopupType.ExitProgram)
        {
            // A prompt appears only when something has changed. No and an unprompted close both
            // discard changes; only Cancel stops the close.
            if (MainWindowViewModel.HasUnsavedChanges || IsProjectModified() > 0)
            {
                // ask user for confirmation
                var promptResult = await Prompt(popupType);

                if (promptResult == MessageBoxResult.Cancel)
                    return false;

                if (promptResult == MessageBoxResult.Yes)
                    SaveProject();
            }

            // The unsaved flag is cleared on the UI thread before closing, so later checks do not
            // prompt again.
            Application.Current.Dispatcher.Invoke(() => MainWindowViewModel.HasUnsavedChanges = false);

            ForceCloseProject();

            return true;

        }

        /// <summary>
        /// Closes the project window view.
        /// </summary>
        public void ForceCloseProject()
        {
            CloseProject();            
        }

        /// <summary>
        /// Closes the project and resets all relevant fields.
        /// </summary>
        public void CloseProject()
        {
            IsDecompiling = false;
            // If connected to drive
            if (IsConnected)
                DisconnectFromDrive();

            // Unregister
            foreach (var page in Pages)
            {
                // Handlers are detached before the pages are cleared so that removed pages no
                // longer call into this view model.
                page.BlockSelected -= Page_BlockSelected;
                page.NumConnectionsChanged -= Page_NumConnectionsChanged;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // GraphSource is cleared on the dispatcher because it is bound to the diagram
                    // UI.
                    page.GraphSource.Clear();
                });
            }

            // Clear pages
            Pages.Clear();

            // Reset pages
            ActivePage = null;

            // Reset block diagram
            ActiveBlockDiagram = null;

            // reset connections
            NumConnections = 0;

            // Reset Search Results
            SearchResultsView = null;

            //CompilationErrors
            CompilationErrors?.Clear();

            // Close project environment
            CloseProjectEnvironment();

            // Clear session data
            Session.ClearSessionData();
        }

        /// <summary>
        /// Creates a new connect project with the provided project information
        /// </summary>
        /// <param name="projectInfo"></param>
        public void CreateNewProject(ProjectInfo projectInfo)
        {
            IsNewProject = true;

            // Set relevant information
            Session.ProjectInfo = projectInfo;

            // New projects are owned by the current primary user.
            Session.ProjectInfo.Properties.UserID = Session.UserInfo.PrimaryUser;

            // The chosen drive model is saved to settings right away, before initialization, so it
            // persists even if initialization fails.
            Properties.Settings.Default.DriveModel = projectInfo.DriveModel;

            Properties.Settings.Default.Save();

            // Initialize the project environment based on the drive model
            if (InitializeProjectEnvironment(Session.ProjectInfo.DriveModel, Session.ProjectInfo.SelectedPlatform, true))
            {
                // If we are not in the middle of a decompile process
                if (!IsDecompiling)
                {
                    // Add a new page
                    AddPage(null);
                }

                InitializeAnalogOutputLinkages();
                UpdateBitParameters();
            }
            else
            {
                // On initialization failure the partly set up project is closed. Errors during
                // that close are logged, not rethrown.
                Notify(NotificationPopupType.InitProjectFailure);
                try
                {
                    ForceCloseProject();
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Failed to close project:", ex);
                }
            }
        }

        /// <summary>
        /// Re-maps the existing project with the new drive model and platform.
        /// Prompts the user to save project if the project was already modified.
        /// Otherwise just saves the project.
        /// </summary>
        /// <param name="projectInfo">Object containing new project setup settings.</param>
        public async void UpdateProjectPropertiesAndSave(ProjectInfo projectInfo)
        {
            bool isProjectModified = false;

            // Check if converting to new drive model needed
            if (Session.ProjectInfo.DriveModel != projectInfo.DriveModel ||
                Session.ProjectInfo.SelectedPlatform != projectInfo.SelectedPlatform)
            {
                // IsProjectModified is evaluated on the dispatcher thread and its result captured
                // into the local.
                Application.Current.Dispatcher.Invoke(() => isProjectModified = IsProjectModified() > 0);

                if (isProjectModified)
                {
                    var promptResult = await Prompt(NotificationPopupType.ConvertProjectBeforeSave);

                    if (promptResult != MessageBoxResult.Cancel)
                    {
                        // user wants to save before converting, this action will open the save prompt
                        if (promptResult == MessageBoxResult.Yes)
                        {
                            // The old model and platform are put into projectInfo briefly, so the
                            // save before conversion records the current target, not the new one.
                            // They are restored afterwards because the same object is used for the
                            // conversion below.
                            SaveProject();

                            // Set this data to be saved along with the new drive model and platform                       
                            var tempData = projectInfo;
                            var tempModel = projectInfo.DriveModel;
                            var tempPlatform = projectInfo.SelectedPlatform;

                            tempData.DriveModel = Session.ProjectInfo.DriveModel;
                            tempData.SelectedPlatform = Session.ProjectInfo.SelectedPlatform;
                            SaveProjectProperties(tempData);

                            tempData.DriveModel = tempModel;
                            tempData.SelectedPlatform = tempPlatform;
                        }

                        ConvertProjectTo(projectInfo.DriveModel, projectInfo.SelectedPlatform);

                        // When the target drive has no scan time limits, the scan time is forced
                        // to 1.
                        if (GetAnyScanTimeLimits() == false)
                        {
                            projectInfo.Properties.ScanTime = 1;
                        }

                        if (projectInfo.Properties.IsPublicProject == true)
                            projectInfo.Properties.PublicMessageAlreadyDisplayed = true;
                        
                        // Save the project info                 
                        SaveProjectProperties(projectInfo);
                    }
                }
                else
                {
                    // This is read before conversion because DatabaseEngine is reinitialized for
                    // the new model during it.
                    bool wasScanTimeEnabled = this.DatabaseEngine.GetDriveModelInfo().IsScantimeEnabled;

                    ConvertProjectTo(projectInfo.DriveModel, projectInfo.SelectedPlatform);

                    // The default scan time is used only when scan time goes from disabled to
                    // enabled; an existing value is otherwise kept.
                    if (!wasScanTimeEnabled && this.DatabaseEngine.GetDriveModelInfo().IsScantimeEnabled)
                    {
                        projectInfo.Properties.ScanTime = this.DriveStateEngine.GetDefaultScantime();
                    }
                                     
                    SaveProjectProperties(projectInfo);
                }
            }
            else
            {
                // Drive model/platform not changed, just save project properties
                SaveProjectProperties(projectInfo);
            }
        }

        /// <summary>
        /// returns true if any scantime limits exist for the chosen drive.
        /// </summary>
        /// <returns></returns>
        public bool GetAnyScanTimeLimits()
        {
            return DatabaseEngine.GetScanTimeConnectionLimits().Any();
        }

        /// <summary>
        /// Saves the project properties and any project that was exporting
        /// </summary>
        /// <param name="projectInfo"></param>
        public async void SaveProjectProperties(ProjectInfo projectInfo)
        {
            bool invalidPathOrNameEntered = false;

            try
            {
                // Path.Combine is called only to trigger ArgumentException on illegal path
                // characters; its result is discarded.
                Path.Combine(projectInfo.Directory, projectInfo.Name + FileManager.FILE_EXTENSION);
            }
            catch (ArgumentException)
            {
                invalidPathOrNameEntered = true;
            }

            // This checks the incoming name and directory, which the save below uses.
            if (invalidPathOrNameEntered || projectInfo.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.InvalidProjectName);

                return;
            }

            bool userChanged = false;

            // If project was renamed or moved
            if (!Equals(Session.ProjectInfo.Directory, projectInfo.Directory) || !Equals(Session.ProjectInfo.Name, projectInfo.Name))
                if (Session.ProjectInfo.Properties.UserID != Session.UserInfo.PrimaryUser)
                {
                    projectInfo.Properties.UserID = Session.UserInfo.PrimaryUser;
                    userChanged = true;
                }

            // Set new project info
            Session.ProjectInfo = projectInfo;

            // Save project
            SaveProject();

            if (userChanged)
            {
                await TryCloseProject(NotificationPopupType.ExitProgram);
                 
                // The path is built from the new directory and name, matching the .ydwz file that
                // was just saved.
                ProjectToOpen = Path.Combine(projectInfo?.Directory, projectInfo?.Name + FileManager.FILE_EXTENSION);

                //open project
                LoadProject();
            }
            else
            {
                // A missing SoftwareId is sent as -1. A negative ScanTime means unset and is not
                // sent, since the ushort cast would wrap it.
                DriveStateEngine.SetSoftwareId(projectInfo.Properties.SoftwareId ?? -1);
                
                if(projectInfo.Properties.ScanTime >= 0)
                    DriveStateEngine.SetScanTime((ushort)projectInfo.Properties.ScanTime);
            }
        }

        /// <summary>
        /// Starts simulating.
        /// </summary>
        public void SimulationStart()
        {
            // If there is no drive model info, the interval falls back to 500. The frequency
            // passed is always 0.
            var time = (uint)(DatabaseEngine.GetDriveModelInfo()?.SimulationInterval ?? 500);
            uint frequency = 0;

            var success = CommunicationEngine.StartSimulation(frequency, time);

            if (!success)
            {
                EventLog.LogError($"Failed to start simulating. Frequency: {frequency}. Interval: {time}.");

                // After a failed start a stop is attempted to leave the engine consistent; the
                // status ends Paused either way.
                if (!CommunicationEngine.StopSimulation())
                    EventLog.LogError($"Stop simulating is called when start simulation fails. This operation failed as well.");
            }

            SimulationStatus = success ? SimulationStatus.Active : SimulationStatus.Paused;
        }

        /// <summary>
        /// Stops simulating.
        /// </summary>
        public void SimulationStop()
        {
            var success = CommunicationEngine.StopSimulation();

            if (success)
                SimulationStatus = SimulationStatus.Paused;
        }

        /// <summary>
        /// If paused, run for 1 cycle.
        /// </summary>
        public void SimulationStep()
        {
            var time = (uint)(DatabaseEngine.GetDriveModelInfo()?.SimulationInterval ?? 500);

            // calculate steps based on selected scan time
            var scantimeLimit = DatabaseEngine.GetScanTimeConnectionLimits().FirstOrDefault(st => st.SelectValue == SelectedScanTime);
            // The step count is the scan time multiplier times the user step count. For example, a
            // multiplier of 4 with 3 user steps gives 12 steps. With no matching limit the
            // multiplier is 1.
            uint steps = (uint)(scantimeLimit?.SingleStepMultiplier ?? 1);

            // apply number of steps entered in simulation configuration menu.
            steps = steps * UserStepCount;

            var success = CommunicationEngine.StepSimulation(steps, time);

            if (success)
                SimulationStatus = SimulationStatus.Stepping;
        }

        /// <summary>
        /// resets the simulation and connection to drive and re enables parameter list
        /// </summary>
        public void SimulationReset()
        {
            SimulationResetInvoked = true;
            SetBusy(BusyPopupType.Loading);

            // The simulation is stopped before the drive state and communication engines are torn
            // down and the connection is rebuilt.
            if (SimulationStatus != SimulationStatus.Paused)
                SimulationStop();
            
            DriveStateEngine.Disconnect();
            
            CommunicationEngine.Deinitialize();

            ConnectToDrive();

            UnsetBusy();
        }

        /// <summary>
        /// Converts the currently opened project to the target drive model and platform.
        /// </summary>
        /// <param name="targetDriveModel"></param>
        /// <param name="targetPlatform"></param>
        public void ConvertProjectTo(string targetDriveModel, string targetPlatform)
        {
            SetBusy(BusyPopupType.Loading);

            // deselect EVERYTHING. This should fix issues that are coming from
            // visual-logic-level with dragging/copying/deleting/re-pasting items.

            Application.Current.Dispatcher.Invoke(() => 
            {
                try
                {
                    // Selection and the properties block are cleared on the UI thread before
                    // template blocks are swapped, so nothing keeps referring to a block being
                    // replaced.
                    ActiveBlockDiagram?.DeselectAll();

                    if (ActivePage != null)
                        ActivePage.BlockPropertiesBlock = null;
                }
                catch(Exception ex)
                {                    
                    EventLog.LogError("Failed to deselect blocks current page:", ex);
                }
            });

            // Gather current state of parameters
            HashSet<BlockModel> sourceBlockModels = new HashSet<BlockModel>();
            HashSet<TemplateBlock> sourceTemplateBlocks = new HashSet<TemplateBlock>();
            // track which blocks have analog output links
            Dictionary<TemplateBlock, AnalogOutputSelectValue> sourceAnalogOutputs = new Dictionary<TemplateBlock, AnalogOutputSelectValue>();
            Dictionary<TemplateBlock, double> sourceSimulatedValues = new Dictionary<TemplateBlock, double>();
            
            Pages.ForEach(p =>
            {
                var pageBlockModels = p.GetAllBlocks().ToList();
                sourceBlockModels.AddRange(pageBlockModels);
                sourceTemplateBlocks.AddRange(pageBlockModels.Select(pb => pb.TemplateBlock));
            });

            foreach (var b in TemplateBlocks)
            {
                // Blocks still set to the localized default send-to value are skipped, so only
                // links the user chose are restored after conversion.
                if (b.AnalogOutputSelectedValue != null && b.AnalogOutputSelectedValue.DropdownValue != CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"))
                {
                    sourceAnalogOutputs.Add(b, b.AnalogOutputSelectedValue);
                }

                if (b.SimulatedInputEnabled)
                {
                    sourceSimulatedValues.Add(b, b.SimulatedValue);
                }
            }
            
            // Values are read by distinct parameter name before the engines are torn down, so they
            // can be written back after the target environment has been built.
            var sourceParamInfo = ParameterEngine.GetAllParameterInfo(TemplateBlocks.SelectMany(t => t.Parameters).Select(p => p.Name).Distinct().ToList());

            // Clear state, or re-initialize in place

            ConsoleExpanded = false;
            SelectedTab = null;
            CompilationStatus = CompilationStatus.Uncompiled;

            TemplateBlocks.Clear();
            BlockTabs.Clear();
            BlockSubTabs.Clear();

            // Database engine should be the last one to get deinitialized, because
            // it holds onto very foundational data, stuff like drive models, platforms,
            // and templates.  Therefore this will remain ready for use the longest.
            // Make sure to deinitialize children engines first.
            CompilationEngine.Deinitialize();
            ParameterEngine.Deinitialize();
            DatabaseEngine.Deinitialize();
            DriveStateEngine.Deinitialize(true);

            // If the source drive model contained more online/offline subroutines than the target, 
            // ask the user if they want to remove some parameters...

            var previousSubroutineCount = availableSubroutines.Count;
            // The false argument is passed where CreateNewProject passes none; the returned
            // success flag is not checked here.
            InitializeProjectEnvironment(targetDriveModel, targetPlatform, false);
            
            var blocksRemoved = false;
            // remove subroutines from the Page the user is currently on.

            if (previousSubroutineCount > availableSubroutines.Count)
            {
                // remove pages containing the missing subroutines.  These pages could contain other stuff
                // that can't be removed in-place, so the best option is to remove these pages.
                
                for (int i = previousSubroutineCount; i > availableSubroutines.Count;)
                {
                    // The IO configuration page is never chosen. If only that page is left,
                    // nothing is deleted but the counter still moves down, so the loop always
                    // ends.
                    PageBase pageToRemove = Pages.FirstOrDefault(p => !(p is IoConfigurationPage));
                    if (pageToRemove != null)
                    {
                        DeletePage(pageToRemove.ID, true);
                    }
                    i--;
                }

                blocksRemoved = true;
                OutputConsole.Print(CultureManager.GetLocalizedString("ConsoleMessageBody_NoAvailableSubroutinePorts"));
            }
            

            // see which source blocks are missing from target, and delete
            var targetDriveModelBlocks = DatabaseEngine.GetBlocks().ToList();
            // Subroutine blocks are excluded here because they were already handled by page
            // removal above. A block counts as missing only when no target block shares its
            // BlockId.
            var sourceBlocksMissingFromTarget = sourceTemplateBlocks.Where(s => !(s is SubroutineTemplateBlock) && targetDriveModelBlocks.All(t => t.Id != s.BlockId)).ToList();
            
            if (sourceBlocksMissingFromTarget.Any())
            {
                blocksRemoved = true;
                RemoveMissingBlocks(sourceBlocksMissingFromTarget);
            }

            ReplaceTemplateBlocksOnPage();

            // set parameters back to their original values
            foreach (var p in sourceParamInfo)
            {
                // Values are set by name; parameters that no longer exist on the target are left
                // to the parameter engine to handle.
                ParameterEngine.SetParameterValue(p.Name, p.CurrentValue);
            }

            // Analog output selections and simulated values are matched to the new template blocks
            // by BlockId. Source blocks that were removed find no match and are skipped.
            Parallel.ForEach(sourceAnalogOutputs, templateBlockWithAnalogOutput =>
            {
                try
                {
                    var analogOutputBlockOnPage = TemplateBlocks.FirstOrDefault(t => t.BlockId == templateBlockWithAnalogOutput.Key.BlockId);

                    if (analogOutputBlockOnPage != null)
                    {
                        analogOutputBlockOnPage.AnalogOutputSelectedValue = templateBlockWithAnalogOutput.Value;
                    }
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Failed to set analog output selected value. Exception: {0}", ex);
                }
            });

            Parallel.ForEach(sourceSimulatedValues, simulatedValuePair =>
            {
                try
                {
                    var simulatedOutputBlockOnPage = TemplateBlocks.FirstOrDefault(t => t.BlockId == simulatedValuePair.Key.BlockId);
                    
                    if (simulatedOutputBlockOnPage != null)
                    {
                        simulatedOutputBlockOnPage.SimulatedValue = simulatedValuePair.Value;
                        // Sync'd user comments
                        simulatedOutputBlockOnPage.SyncedUserComment = simulatedValuePair.Key.SyncedUserComment;
                    }
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Failed to set analog output selected value. Exception: {0}", ex);
                }
            });
            

            // The console is opened and the user notified only when pages or blocks were actually
            // removed.
            if (blocksRemoved)
            {
                ConsoleExpanded = true;
                Notify(NotificationPopupType.ConvertProjectLostConnectionsOrBlocks);
            }

            // Update connection count
            UpdateConnectionCount();

            FirePropertyChanged(nameof(MaxAllowedConnections));
                        
            // Set up analog output linkages to all physical hardware input blocks and update the parameter values
            InitializeAnalogOutputLinkages();

            UpdateBitParameters();

            FirePropertyChanged(nameof(MaxAllowedConnections));

            UnsetBusy();
        }

        /// <summary>
        /// Upon vendor reload of a project, the existing blocks on the page do not have
        /// the correct updated editable port values.  In this method, replace all of the
        /// old template blocks with the new ones from the updated template blocks
        /// collection.
        /// </summary>
        private void ReplaceTemplateBlocksOnPage()
        {
            //replace old template blocks with new ones (vendor library updates)
            foreach (var page in Pages)
            {
                var allBlocks = page.GetAllBlocks().ToList();

                Parallel.ForEach(allBlocks, block =>
                {
                    // find corresponding updated template block
                    var correctTemplateBlock = TemplateBlocks.FirstOrDefault(t => t.BlockId == block.TemplateBlock.BlockId);

                    if (correctTemplateBlock != null)
                    {
                        // Only diagram items whose template id matches are touched; each gets the
                        // new ports first, then the new template, and its user comment is read
                        // beforehand and written back after, since assigning the template can
                        // replace it.
                        Parallel.ForEach(page.GraphSource.InternalItems.OfType<BlockModel>().Where(i => i?.TemplateBlock?.BlockId == block?.TemplateBlock?.BlockId).ToList(), blockItem =>
                        {
                            // set ports (for editable ports)
                            ((IBlock)blockItem).Ports = correctTemplateBlock.Ports;

                            // restore user comment
                            var savedUserComment = blockItem.UserComment;

                            // update template block
                            blockItem.TemplateBlock = correctTemplateBlock;

                            blockItem.UserComment = savedUserComment;
                        });

                        // update port watchers
                        foreach (var connection in page.GraphSource.InternalLinks)
                        {
                            if (connection.Source.TemplateBlock == correctTemplateBlock)
                                connection.SourcePort = correctTemplateBlock.OutputPorts.FirstOrDefault(op => op.Value == connection.SourcePort.Value);
                            if (connection.Target.TemplateBlock == correctTemplateBlock)
                                connection.TargetPort = correctTemplateBlock.InputPorts.FirstOrDefault(ip => ip.Value == connection.TargetPort.Value);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Removes source blocks missing from target from the pages.
        /// </summary>
        private void RemoveMissingBlocks(List<TemplateBlock> sourceBlocksMissingFromTarget)
        {
            foreach (var sourceBlock in sourceBlocksMissingFromTarget)
            {
                // get all blocks from all pages
                Pages.ForEach(p =>
                {
                    // find the exact ones that match our missing block
                    var blocksToRemove = p.GraphSource.Items.OfType<BlockModel>().Where(i => i.TemplateBlock.BlockId == sourceBlock.BlockId);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        blocksToRemove.ToList().ForEach(pb =>
                        {
                            // find connections
                            var correspondingConnections = p.GraphSource.Links.OfType<BlockLinkModel>().Where(l => l.Source == pb || l.Target == pb);

                            // remove connections
                            correspondingConnections.ToList().ForEach(lr => p.GraphSource.RemoveLink(lr));

                            // remove blocks
                            p.GraphSource.RemoveItem(pb);

                            OutputConsole.Print(string.Format(CultureManager.GetLocalizedString("ConsoleMessageBody_MissingBlock"), pb.TemplateBlock.DisplayName, p.Name));
                        });
                    });
                });
            }
        }
        #endregion
    }
}
