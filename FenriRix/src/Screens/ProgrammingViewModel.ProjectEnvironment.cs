using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using FenriRix.CustomControls;
using FenriRix.Base;
using FenriRix.UIHelperClasses;
using RenvarelLib.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using FenriRix.Utilities;
using FenriRix.Base.Data;
using FenriRix.Core;
using FenriRix.Popups;
using FenriRix.Properties;
using FenriRix.Models;
using FenriRix.Enums;
using RenvarelLib.Logging;
namespace FenriRix.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Private Methods

        /// <summary>
        /// Initializes all interfaces based on the drive project and loads all data.
        /// </summary>
        private bool InitializeProjectEnvironment(string driveModel, string platform, bool newProject)
        {
            try
            {
                if (DatabaseEngine.Initialize(Directories.GetAppDriveModelsDirectoryPath(), driveModel, platform))
                {
                    var driveModelInfo = DatabaseEngine.GetDriveModelInfo();
                    if (ParameterEngine.Initialize(DatabaseEngine.GetDriveModelDirectory(), driveModelInfo?.ParameterDllName))
                    {
                        var statusParameters = new Dictionary<string, IParameter>();

                        foreach (var statusParameterAssignment in DatabaseEngine.GetStatusParameterNames())
                        {
                            int registerNumber = 0;
                            // A status parameter value that parses as an int is treated as a raw
                            // register number. Any other value is looked up by parameter name. A
                            // duplicate key throws from Add, and the outer catch then turns that
                            // into a failed initialization.
                            if (int.TryParse(statusParameterAssignment.Value, out registerNumber))
                            {
                                statusParameters.Add(statusParameterAssignment.Key, new RegularParameter() { RegisterNumber = registerNumber });
                            }
                            else
                            {
                                statusParameters.Add(statusParameterAssignment.Key, ParameterEngine.GetParameterInfo(statusParameterAssignment.Value));
                            }
                        }

                        DriveStateEngine.Initialize(driveModelInfo, statusParameters);
                        DriveStateEngine.MonitoringModeEnabledChanged += new EventHandler<bool>(ProgrammingViewModel_UpdateMonitoringModeEnabled);

                        MaxStandardConnections = driveModelInfo.MaxStdConnections;
                        MaxProConnections = driveModelInfo.MaxProConnections;

                        availableSubroutines = DatabaseEngine.GetSubroutinePorts().ToList();

                        var blocks = DatabaseEngine.GetBlocks();
                        var blockTabs = DatabaseEngine.GetBlockTabs();
                        var blockSubTabs = DatabaseEngine.GetBlockSubTabs();

                        // A new project is owned by the signed-in primary user. An existing one
                        // uses the user stored with the project, so a project keeps its pro or
                        // standard block set whoever opens it.
                        string userId =  newProject ? Session.UserInfo.PrimaryUser : Session.ProjectInfo?.Properties?.UserID;
                        bool isProUser = StaticMethods.IsProUser(userId);

                        if (!isProUser)
                        {
                            // Filtering here runs before compilation, the tab lists and the
                            // template blocks are built, so none of them ever sees pro-only blocks
                            // for a standard user. The query is deferred and is re-evaluated each
                            // time blocks is enumerated.
                            blocks = blocks.Where(b => !b.RequiresProMode);
                        }

                        CompilationEngine.Initialize(blocks,
                            DatabaseEngine.GetSpecialConnections().Where(sc => sc.Type == SpecialConnectionType.BaseMux || sc.Type == SpecialConnectionType.Feedback),
                            DatabaseEngine.GetConnectionParameterIds());

                        // Do all UI setup on the main thread, accessing properties causes a thread error
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Subroutine blocks are taken from the last tab of type Subroutine; if
                            // several such tabs exist, only that one is kept below. If none exists
                            // this is null and no subroutine tab is added.
                            subroutineTab = blockTabs.Where(bt => bt.TabType == (int)BlockTabType.Subroutine).LastOrDefault();

                            // Subtabs needs to be loaded first, otherwise an exception is thrown
                            BlockSubTabs.AddRange(blockSubTabs.Where(bst => blocks.Any(b => b.BlockSubTabId == bst.Id)));

                            // The second OrderBy replaces the first as the primary key, so tabs
                            // are grouped by TabType and ordered by OrderId within each type,
                            // because LINQ ordering is stable. Use ThenBy if the intended order
                            // ever differs from that.
                            BlockTabs.AddRange(blockTabs
                                // All subroutines need to be added to the main list for compilation. They will be removed from the displayed screens during project init.
                                .Where(bt => blocks.Any(b => b.BlockTabId == bt.Id) || bt.Id == subroutineTab?.Id)
                                .OrderBy(bt => bt.OrderId)
                                .OrderBy(bt => bt.TabType));

                            BlockTabs.ForEach(bt => bt.SubTabs.AddRange(BlockSubTabs.Where(bst => bst.BlockTabId == bt.Id).OrderBy(bst => bst.OrderId)));
                        });

                        // First() throws when no tab survived the filtering. The outer catch logs
                        // it and the method returns false.
                        SelectedTab = BlockTabs.First();

                        SearchText = "";

                        AddTemplateBlocks(blocks.ToList());

                        // CommSetup needs this info to set initial values
                        if (Session.UserInfo.PrimaryUser != null)
                        {
                            // UInt32.Parse throws on a non-numeric or negative user id. That
                            // aborts the whole initialization through the outer catch.
                            DriveStateEngine.SetUserId(UInt32.Parse(Session.UserInfo.PrimaryUser));
                        }

                        // Passing -1 when the project has no SoftwareId marks the owner as a
                        // non-fusion user.
                        DriveStateEngine.SetSoftwareId(Session.ProjectInfo.Properties.SoftwareId ?? -1); // -1 indicates owner is a non-fusion user
                        if (statusParameters.ContainsKey("SCANTIME"))
                        {
                            if (newProject)
                            {
                                var scanTimeInfo = statusParameters["SCANTIME"];
                                // Only new projects take the drive's default scan time. Existing
                                // projects keep the value they were saved with.
                                Session.ProjectInfo.Properties.ScanTime = scanTimeInfo.DefaultValue;
                            }

                            // The cast truncates the stored scan time to 16 bits, so values above
                            // 65535 wrap.
                            DriveStateEngine.SetScanTime((ushort)Session.ProjectInfo.Properties.ScanTime);
                            // Standard users only get the scan-time connection limits flagged as
                            // available in standard mode.
                            Session.ProjectInfo.Properties.ScanTimeConnectionLimits = DatabaseEngine.GetScanTimeConnectionLimits().Where(l => isProUser || l.AvailableInStandard);
                        }

                        if (platform == null)
                        {
                            // A null platform means the caller left it to the drive model, so the
                            // model's own platform is recorded on the project.
                            Session.ProjectInfo.SelectedPlatform = driveModelInfo.DwezPlatform.ToString();
                        }

                        CommunicationSetupViewModel.LoadConnectionMethods();

                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            try
                            {
                                TemplateBlocksView.Filter = TemplateBlocksByBlockTabsFilter;
                            }
                            catch (Exception exception)
                            {
                                EventLog.LogError("Failed to update template block view filter. Exception: {0}", exception);
                                // The exception is rethrown after logging, so it propagates
                                // through Dispatcher.Invoke to the outer catch and initialization
                                // returns false.
                                throw;
                            }
                        });

                        FirePropertyChanged("IsDriveEraseEnabled");
                        FirePropertyChanged("IsUploadEnabled");
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                EventLog.LogError("Exception occurred initializing project environment - {0}", exception);
            }

            // Both properties are raised on every failure path as well, so the UI re-evaluates
            // erase and upload state even when the environment was not set up.
            FirePropertyChanged("IsDriveEraseEnabled");
            FirePropertyChanged("IsUploadEnabled");
            return false;
        }

        /// <summary>
        /// Adds the list of blocks to the template blocks allowing the user to create diagrams.
        /// </summary>
        /// <param name="blocks">The list of blocks to add to the template blocks.</param>
        private void AddTemplateBlocks(List<IBlock> blocks)
        {
            var templateBlocks = new ConcurrentBag<TemplateBlock>();

            // Template blocks are built in parallel into a thread-safe bag, so their arrival order
            // is arbitrary. They are sorted by BlockOrder before being exposed.
            Parallel.ForEach(blocks, block =>
            {
                templateBlocks.Add(new TemplateBlock(block.Ports) // Pass through ports because template block are not added to a diagram
                {
                    BlockId = block.Id,
                    BlockOrder = block.BlockOrder,
                    BlockTabId = block.BlockTabId,
                    BlockSubTabId = block.BlockSubTabId,
                    DisplayName = block.DisplayName,
                    Description = block.Description,
                    DetailedDescription = block.DetailedDescription,
                    UseOnce = block.UseOnce,
                    Parameters = GetRelatedParameters(block),
                    GraphicTextLine1 = block.GraphicOneTextLineOne,
                    GraphicTextLine2 = block.GraphicOneTextLineTwo,
                    HexColor = block.HexColor,
                    Image = block.Image,
                    IsCommentSynced = block.IsCommentSynced,
                    BlockPairGroupId = block.BlockPairGroupId,
                    AnalogOutputParameterIdsAndValues = block.AnalogOutputParameterIdsAndValues,
                    AnalogOutputParameterIdsAndSelectValues = GetAnalogOutputParameterIdsAndSelectValues(block.AnalogOutputParameterIdsAndValues),
                    AnalogOutputSelectValues = GetAnalogOutputSelectValues(block.AnalogOutputParameterIdsAndValues),
                    AnalogOutputParameterRelationships = DatabaseEngine.GetAnalogOutputParameterRelationships(),
                    HelpFileLink = block.HelpFileLink,
                    SimulatedInputEnabled = block.SimulatedInputEnabled,
                });
            });

            // Handlers are attached after the parallel build, on the calling thread, because each
            // one captures its own block for the callback.
            foreach(var block in templateBlocks)
            {
                block.SyncedCommentUpdated += (sender, e) => ProgrammingViewModel_UpdateTemplateBlockComments(this, block);
                block.CommentUpdated += (sender, e) => OnCommandExecuted(null);
                block.AnalogOutputSelectedValueChanged += (sender, e) => ProgrammingViewModel_UpdateAnalogOutputLinkages(this, e, block);
                block.SimulatedValueChanged += (sender, e) => ProgrammingViewModel_SimulatedValueChanged(this, e, block);
                block.ForceEnabledChanged += (sender, e) => ProgrammingViewModel_ForceEnabledChanged(this, e, block);
            }

            templateBlocks
                .OrderBy(b => b.BlockOrder)
                .ToList()
                .ForEach(tb => TemplateBlocks.Add(tb));

            // This drains the bag so it holds no references to the template blocks after they are
            // handed to TemplateBlocks.
            while (!templateBlocks.IsEmpty)
            {
                TemplateBlock block;
                templateBlocks.TryTake(out block);
            }
        }

        /// <summary>
        /// Resets all properties of the view model.
        /// </summary>
        private void CloseProjectEnvironment()
        {
            // Collections are cleared before the engines are deinitialized, so nothing bound to
            // them reads from a torn-down engine.
            OutputConsole?.Clear();
            CompilationErrors?.Clear();
            SearchResults?.Clear();
            if (CommunicationSetupViewModel != null)
            {
                CommunicationSetupViewModel.ConnectionMethods = new SynchronizedObservableCollection<ConnectionMethodInfo>();
            }

            ConsoleExpanded = false;
            SelectedTab = null;
            TemplateBlocks.Clear();
            BlockTabs.Clear();
            BlockSubTabs.Clear();
            CompilationEngine.Deinitialize();
            ParameterEngine.Deinitialize();
            DatabaseEngine.Deinitialize();
            DriveStateEngine.Deinitialize(true);
        }

        /// <summary>
        /// Saves the given image to the specified file.
        /// </summary>
        /// <param name="fileName">The fully qualified path and name of the file to save the image to.</param>
        /// <param name="image">The image being saved.</param>
        /// <param name="imageFormat">The image format for the image being saved.</param>
        private void SaveImageToFile(string fileName, Image image, ImageFormat imageFormat)
        {
            // FileMode.Create overwrites an existing file at this path.
            using (var fileStream = new FileStream(fileName, FileMode.Create))
            {
                image.Save(fileStream, imageFormat);
            }
        }

        #region PageCollection methods & event handlers

        /// <summary>
        /// Keeps the subroutine list and the page menu in step with the pages added and removed.
        /// </summary>
        private void Pages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var subroutinePages = new SynchronizedObservableCollection<SubroutinePage>();
            subroutinePages.AddRange(Pages.OfType<SubroutinePage>());
            SubroutinePages = subroutinePages;

            Application.Current?.Dispatcher.Invoke(UpdatePageSelectionMenu);
        }

        /// <summary>
        /// An edit made through a command, such as a comment change, leaves the project unsaved.
        /// </summary>
        private void OnCommandExecuted(object parameter)
        {
            MainWindowViewModel.HasUnsavedChanges = true;
        }

        /// <summary>
        /// Sends a message to open the save subroutine popup.
        /// </summary>
        private void OpenSaveSubroutinePopup()
        {
            SubroutinePopup?.Invoke(this, true);
        }

        /// <summary>
        /// Sends a message to open the import subroutine popup.
        /// </summary>
        private void OpenImportSubroutinePopup()
        {
            SubroutinePopup?.Invoke(this, false);
        }

        /// <summary>
        /// Toggles the snap to items configuration for the block diagrams and saves it to the settings file for future loads.
        /// </summary>
        private void ToggleSnapToItems()
        {
            // The new value is written to settings and to every open diagram, so pages created
            // later and the next launch agree with the pages open now.
            IsSnapToItemsEnabled = !IsSnapToItemsEnabled;

            Settings.Default.SnapToItemsEnabled = IsSnapToItemsEnabled;

            foreach (PageBase page in Pages)
            {
                ProgrammingScreen.GetDiagramForPage(page).IsSnapToItemsEnabled = Settings.Default.SnapToItemsEnabled;
            }
        }

        /// <summary>
        /// Non-dependent method of the RenamePopupType.Page option that provides no way to set the page name. This function generates
        /// a string and calls the CreatePopup method to request the new page name from the user, passing the SetPageName method.
        /// </summary>
        private void PromptUserForNewPageName()
        {
            // Only regular Page instances count toward the next page number; subroutine pages have
            // their own numbering. For pages numbered 1 and 2, the suggested name is the localized
            // page word followed by the next number.
            int newPageNumber = ListManager.GetNextNumber(Pages.Where(p=>p is Page).Select(p => p.Number));
            string name = string.Format("{0} {1}", CultureManager.GetLocalizedString("Info_Page"), newPageNumber);
            RenamePopup?.Invoke(this, new RenamePopupEventArgs()
            {
                PopupType = RenamePopupType.Page,
                Value = name,
                SaveAction = (o, v) => { AddPage(v); }
            });
        }

        /// <summary>
        /// Creates a new diagram with a new name and adds to the program tab.
        /// </summary>
        /// <param name="name">A unique page name the user gave.</param>
        private void AddPage(string name = null)
        {
            var names = Pages.Select(p=>p.Name);
            int newPageNumber = ListManager.GetNextNumber(Pages.Where(p => p is Page).Select(p => p.Number));
            // An empty or null name falls back to the default numbered name. Either way,
            // GetNextString makes it unique against all existing page names, including subroutine
            // pages.
            var pageName = ListManager.GetNextString(string.IsNullOrEmpty(name) ? string.Format("{0} {1}", CultureManager.GetLocalizedString("Info_Page"), newPageNumber) : name, names);
            // The page ID is drawn from all pages, while the display number is drawn only from
            // regular pages, so the two can differ.
            var newPage = new Page(new BlocksGraphSource(this), newPageNumber, ListManager.GetNextNumber(Pages.Select(p=>p.ID)), pageName)
            {
                ValidatePageName = ValidatePageName
            };
            newPage.BlockSelected += Page_BlockSelected;
            newPage.NumConnectionsChanged += Page_NumConnectionsChanged;
            Pages.Add(newPage);
            ChangePage(newPage.ID);
        }

        /// <summary>
        /// Makes the given name unique among the page names.
        /// </summary>
        /// <param name="name">The name to check against the other page names.</param>
        /// <returns>The unique page name.</returns>
        private string ValidatePageName(string name)
        {
            var names = Pages.Select(p => p.Name);
            int newPageNumber = ListManager.GetNextNumber(Pages.Where(p => p is Page).Select(p => p.Number));
            return ListManager.GetNextString(string.IsNullOrEmpty(name) ? string.Format("{0} {1}", CultureManager.GetLocalizedString("Info_Page"), newPageNumber) : name, names);
        }

        /// <summary>
        /// Sends a message to open the Rename popup.
        /// </summary>
        /// <param name="pageIdObj">The id of the page to rename.</param>
        private void RenamePage(object pageIdObj)
        {
            if (pageIdObj is int)
            {
                // Renaming is ignored while the active diagram is disabled.
                if (!ActiveBlockDiagram.IsEnabled)
                    return;

                int pageId = (int)pageIdObj;

                PageBase page = Pages.FirstOrDefault(p => p.ID == pageId);
                RenamePopup?.Invoke(this, new RenamePopupEventArgs()
                {
                    CustomData = pageIdObj,
                    PopupType = page is SubroutinePage ? RenamePopupType.Subroutine : RenamePopupType.ProgramTab,
                    Value = page?.Name,
                    SaveAction = SetPageName
                });
            }
        }

        /// <summary>
        /// Callback method from the rename popup that allows a .Name value to be set by the user.
        /// Checks if the value is different and then makes the name unique among the page names.
        /// </summary>
        /// <param name="name">The new value for the page name.</param>
        private void SetPageName(object pageIdObj, string name)
        {
            if (pageIdObj is int)
            {
                var pageId = (int)pageIdObj;
                var page = Pages.FirstOrDefault(p => p.ID == pageId);
                // An unchanged name is skipped; otherwise uniqueness would check the name against
                // itself and append a suffix.
                if (page != null && page.Name != name)
                {
                    var names = Pages.Select(p => p.Name);
                    int newPageNumber = ListManager.GetNextNumber(Pages.Where(p => p is Page).Select(p => p.Number));
                    var validatedName = ListManager.GetNextString(string.IsNullOrEmpty(name) ? string.Format("{0} {1}", CultureManager.GetLocalizedString("Info_Page"), newPageNumber) : name, names);
                    page.Name = validatedName;
                }
            }
        }

        #endregion

        #region Common parameter methods done on load

        /// <summary>
        /// Gets the list of parameters related to this block from the database.
        /// </summary>
        /// <param name="block">The block to get the parameters for.</param>
        private SynchronizedObservableCollection<Parameter> GetRelatedParameters(IBlock block)
        {
            var databaseParameterInfos = new List<DatabaseParameterInfo>(DatabaseEngine.GetDatabaseParameters());
            var regularParameters = new List<RegularParameter>(block.ParameterIds.Select(id => new RegularParameter()
            {
                Name = id // Displays parameter name on unrecognized parameters, allows code to continue if there is an issue
            }));

            foreach (var regularParameter in regularParameters)
            {
                foreach (var databaseParameterInfo in databaseParameterInfos)
                {
                    // Every matching database entry overwrites the description, so the last match
                    // wins if names repeat.
                    if (databaseParameterInfo.ParameterName.Equals(regularParameter.Name))
                    {
                        regularParameter.DetailedDescription = databaseParameterInfo.DescriptionDetails;
                    }
                }
            }

            foreach(var hiddenParameter in block.HiddenParameterIdsAndValues)
            {
                // Hidden parameters get a fixed value that is also applied as the current value.
                // Hidden IDs not on this block are ignored.
                var regularParameter = regularParameters.FirstOrDefault(p => p.Id == hiddenParameter.Key);
                if (regularParameter != null)
                {
                    regularParameter.IsHidden = true;
                    regularParameter.HiddenSetValue = hiddenParameter.Value;
                    regularParameter.CurrentValue = hiddenParameter.Value;
                }
            }

            var bitParameters = new List<BitParameter>();

                foreach (var parameter in block.BitParameters)
                {
                    bitParameters.Add(new BitParameter(parameter));
                    // Every regular parameter with the matching parent ID is marked, not just the
                    // first one.
                    foreach (var regularParameter in regularParameters.Where(p=>p.Id == parameter.BaseParameterName))
                    {
                        regularParameter.HasBitParameters = true;
                    }
                }

            foreach (var parameter in block.AnalogOutputParameterIdsAndValues)
            {
                var regularParameter = regularParameters.FirstOrDefault(p => p.Id == parameter.Key);
                if (regularParameter != null)
                {
                    regularParameter.IsAnalogOutputParameter = true;
                }
            }

            var parameters = new SynchronizedObservableCollection<Parameter>();

            // Only regular parameters are sorted. Bit parameters stay in block order and are
            // always placed after them.
            regularParameters.Sort(new ParameterOrderComparer());
            parameters.AddRange(regularParameters);
            parameters.AddRange(bitParameters);

            return parameters;
        } 

        #endregion

        #endregion
    }
}
