/*
 * Drives the programming screen's work with a connected drive and its in-editor search. Commands
 * compile the block program, download it or its related parameters, erase the drive program,
 * switch between monitoring and idle modes, write single parameters and then refresh the selected
 * block. Most drive work goes through DriveStateEngine, whose boolean or result codes become
 * console lines, notification popups and the MonitorActive flag. Compile must run and succeed
 * before a program download or monitoring starts. Search builds one SearchResult per block and
 * comment on every page, and a collection-view filter built on the QueryMatch overloads decides
 * which of them show.
 */
using RenvarelLib;
using RenvarelLib.Logging;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.Core;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;

namespace FenriRix.Screens
{
    public partial class ProgrammingViewModel: ScreenViewModel
    {
        #region Commands

        #region Download

        /// <summary>
        /// Shared by every download command. The option flags pick what is sent, and overwrite is
        /// passed straight to DriveStateEngine.Download. The returned DownloadResult selects one of
        /// four outcomes, and only Success changes screen state.
        /// </summary>
        private void Download(DownloadOption option, bool overwrite)
        {
            // While disconnected nothing is sent or printed; the user only gets a warning popup.
            if (!this.IsConnected)
            {
                DriveStateEngine.Notify(NotificationPopupType.Warning_ConnectDriveBeforeDownload);
                return;
            }

            OutputConsole.Print(CultureManager.GetLocalizedString("Download_Downloading"));

            // Progress is cleared before the transfer so the indicator starts from zero for this
            // download.
            ResetDownloadProgress();
            var result = DriveStateEngine.Download(option, overwrite);
            if (result == DownloadResult.Success)
            {
                this.SetBusy(BusyPopupType.DriveDownload);
                // After a successful download the bit parameters and monitoring state are
                // refreshed. MonitorActive takes whatever SetMonitoringMode reports, so a failed
                // switch leaves it false.
                UpdateBitParameters();

                OutputConsole.Print(CultureManager.GetLocalizedString("Download_Success"));

                this.MonitorActive = DriveStateEngine.SetMonitoringMode(true, null, false);
                // Re-running the block selection handler reloads the selected block's properties
                // from the values now on the drive. It is skipped when there is no page or no
                // selection.
                if (ActivePage?.SelectedBlock != null)
                {
                    Page_BlockSelected(ActivePage, ActivePage.SelectedBlock);
                }

                this.Notify(NotificationPopupType.DownloadCompleteAndControllerInRun);
            }
            else if (result == DownloadResult.ErrorDifferentProgramDetected)
            {
                // The two mismatch results only print a console line; no popup is raised and
                // monitoring is left as it was.
                OutputConsole.Print(CultureManager.GetLocalizedString("Download_DifferentProgramDetected"));
            }
            else if (result == DownloadResult.ErrorDifferentParametersDetected)
            {
                OutputConsole.Print(CultureManager.GetLocalizedString("Download_DifferentParametersDetected"));
            }
            else
            {
                // The numeric result code follows the localized failure text so unnamed
                // DownloadResult values can still be told apart.
                OutputConsole.Print(string.Format("{0} ({1})", CultureManager.GetLocalizedString("Download_Failed"), (int)result));
            }
        }

        /// <summary>
        /// Compiles first and downloads, without overwrite, only a program that compiled
        /// successfully. Any other compilation status shows the invalid-program warning instead.
        /// </summary>
        private void DownloadProgram()
        {
            Compile();
            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                Download(DownloadOption.Program, false);
            }
            else
            {
                Notify(NotificationPopupType.Warning_ProgramInvalid);
            }
        }

        /// <summary>
        /// Skips compilation and sends the program-only option with overwrite set.
        /// </summary>
        private void DownloadProgramOnlyOverwrite()
        {
            Download(DownloadOption.ProgramOnly, true);
        }

        private void DownloadProgramOverwrite()
        {
            Download(DownloadOption.Program, true);
        }

        /// <summary>
        /// Like DownloadProgram, but it combines the Program and RelatedParameters flags into one
        /// bitwise option and always overwrites.
        /// </summary>
        private void DownloadAndMonitor()
        {
            Compile();
            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                Download(DownloadOption.Program | DownloadOption.RelatedParameters, true);
            }
            else
            {
                Notify(NotificationPopupType.Warning_ProgramInvalid);
            }
        }

        private void DownloadRelatedParametersOverwrite()
        {
            Download(DownloadOption.RelatedParameters, true);
        }

        /// <summary>
        /// Reads the related parameters from the drive rather than sending them. It then refreshes
        /// bit parameters, monitoring state and the selected block the same way a successful
        /// download does, and this refresh runs whatever the upload's outcome.
        /// </summary>
        private void UploadParameters()
        {
            DriveStateEngine.UploadRelatedParameters();

            UpdateBitParameters();

            this.MonitorActive = DriveStateEngine.SetMonitoringMode(true, null, false);
            if (ActivePage?.SelectedBlock != null)
            {
                Page_BlockSelected(ActivePage, ActivePage.SelectedBlock);
            }
        }

        /// <summary>
        /// Sends the ControllerRunMode option with overwrite through the shared Download path.
        /// </summary>
        private void DownloadRelatedParametersUpload()
        {
            Download(DownloadOption.ControllerRunMode, true);
        }

        /// <summary>
        /// Refuses while the drive is running. Otherwise the confirmation prompt chooses the
        /// action: Yes erases and resets parameters, No erases the program only, and any other
        /// answer does nothing.
        /// </summary>
        private async void EraseDriveProgramConfirm()
        {
            if (DriveStateEngine.IsDriveRunning() == true)
            {
                Notify(NotificationPopupType.Warning_DriveNotStandby);
            }
            else
            {
                var answer = await Prompt(NotificationPopupType.Question_ConfirmSpecialResetParameters);
                if (answer == MessageBoxResult.Yes)
                {
                    EraseAndResetDriveProgramCommand.Execute(null);
                }
                else if (answer == MessageBoxResult.No)
                {
                    EraseDriveProgramCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Only shows popups: a standby warning if the drive runs, otherwise the confirmation for
        /// erasing the program and parameters. It performs no erase itself.
        /// </summary>
        private void EraseAndResetDriveProgramConfirm()
        {
            if (DriveStateEngine.IsDriveRunning() == true)
            {
                Notify(NotificationPopupType.Warning_DriveNotStandby);
            }
            else
            {
                Notify(NotificationPopupType.Warning_ConfirmEraseDriveProgramAndParameters);
            }
        }

        /// <summary>
        /// The boolean from DriveStateEngine is the only success signal, and both outcomes are
        /// reported by popup.
        /// </summary>
        private void EraseDriveProgram()
        {
            if (DriveStateEngine.EraseDriveProgram())
            {
                Notify(NotificationPopupType.Info_DriveProgramErased);
            }
            else
            {
                Notify(NotificationPopupType.Error_DriveProgramNotErased);
            }
        }

        private void EraseAndResetDriveProgram()
        {
            // The && short-circuits, so the program is erased only after ResetParameters returns
            // true. A reset failure and an erase failure show the same error popup, and parameters
            // already set to their defaults before a failure keep those values.
            if (ResetParameters() && DriveStateEngine.EraseDriveProgram())
            {
                Notify(NotificationPopupType.Info_DriveProgramErased);
            }
            else
            {
                Notify(NotificationPopupType.Error_DriveProgramNotErased);
            }
        }

        /// <summary>
        /// Restores parameters to their defaults. It returns true only if the database loads, the
        /// special-parameter reset succeeds and every attempted default write succeeds. A failure
        /// is recorded but does not stop the loop, so the remaining parameters are still reset.
        /// </summary>
        private bool ResetParameters()
        {
            // Either value is null when no communication setup view model is present, and both are
            // passed to DatabaseEngine.Initialize as they are.
            var driveSeries = CommunicationSetupViewModel?.DriveSeries;
            var platform = CommunicationSetupViewModel?.Platform;

            // If the drive model database cannot be initialized, no parameter is touched and the
            // method returns false.
            if (DatabaseEngine.Initialize(Directories.GetAppDriveModelsDirectoryPath(), driveSeries, platform))
            {
                var isSuccess = true;
                // The &= keeps isSuccess false once any step fails, while later steps still run.
                isSuccess &= DriveStateEngine.ResetSpecialParameters();

                var paramIds = DatabaseEngine.GetParametersToReset();

                foreach (var paraId in paramIds)
                {
                    var paraInfo = ParameterEngine.GetParameterInfo(paraId);
                    ushort value;
                    CommunicationEngine.GetParameterValue(paraInfo, false, out value);
                    // The default is cast to ushort so it can be compared with, and written as,
                    // the value just read from the drive.
                    var defValue = (ushort)paraInfo.DefaultValue;
                    var paraName = paraInfo.Name;

                    // Parameters already at their default are skipped, so no write is issued for
                    // them; for example, a read value of 5 with a default of 5 is left alone.
                    if (defValue != value)
                    {
                        // Parameters whose names start with R or Q are never reset here, even when
                        // they differ from the default. The check is case-sensitive.
                        if (!paraName.StartsWith("R") && !paraName.StartsWith("Q"))
                        {
                            try
                            {
                                // Writes through the communication engine first. ParameterEngine
                                // is tried by name only when that reports failure, and only if
                                // both fail is the parameter logged and counted as a failure.
                                if (!CommunicationEngine.SetParameterValue(paraInfo, false, defValue))
                                {
                                    if (!ParameterEngine.SetParameterValue(paraName, defValue))
                                    {
                                        EventLog.LogError("Failed to set parameter {0} to default value.", paraId);
                                        isSuccess = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception from either write marks failure for this parameter,
                                // but the loop continues with the next id.
                                EventLog.LogError("Failed to set parameter {0} to default value. Exception: {1}", paraId,
                                    ex);
                                isSuccess = false;
                            }
                        }
                    }
                }

                return isSuccess;
            }

            return false;
        }

        #endregion Download

        #region Write

        /// <summary>
        /// Writes one edited value to the drive under a busy popup. A BitParameter is written by
        /// finding its base RegularParameter among the template blocks and sending that parameter's
        /// whole current value. An AnalogOutputSelectValue is first mapped to its parameter id
        /// through DatabaseEngine.
        /// </summary>
        private void WriteParameterValue(object obj)
        {
            this.SetBusy(BusyPopupType.DriveParameterWrite);

            // isSuccess starts as true, so no error popup appears for an object of another type or
            // for a bit or analog value whose parameter is not found.
            var isSuccess = true;
            if (obj is RegularParameter rParameter)
            {
                isSuccess = DriveStateEngine.ParameterWrite(rParameter, (ushort)rParameter.CurrentValue) ==
                            WriteParameterResult.Success;
            }
            else if (obj is BitParameter bitParameter)
            {
                // The first RegularParameter across all template blocks whose name equals the
                // bit's base name is used; any others with the same name are ignored.
                rParameter =
                    TemplateBlocks.SelectMany(tb => tb.Parameters)
                        .OfType<RegularParameter>()
                        .FirstOrDefault(p => p.Name == bitParameter.BaseParameterName);
                if (rParameter != null)
                {
                    isSuccess = DriveStateEngine.ParameterWrite(rParameter, (ushort)rParameter.CurrentValue) ==
                                WriteParameterResult.Success;
                }
            }
            else if (obj is AnalogOutputSelectValue selectValue)
            {
                rParameter = TemplateBlocks.SelectMany(tb => tb.Parameters)
                    .OfType<RegularParameter>()
                    .FirstOrDefault(
                        p => p.Name == DatabaseEngine.GetAnalogOutputParameterId(selectValue.Value));
                if (rParameter != null)
                {
                    isSuccess = DriveStateEngine.ParameterWrite(rParameter, (ushort)rParameter.CurrentValue) ==
                                WriteParameterResult.Success;
                }
            }

            if (!isSuccess)
            {
                Notify(NotificationPopupType.Error_DriveParameterNotWritten);
            }

            // ActivePage must be non-null here, because only its selected block is checked.
            // Refreshing that block re-reads its parameters after the write, and a failure there
            // is logged and reported with the same popup as a failed write.
            if (ActivePage.SelectedBlock != null)
            {
                try
                {
                    UpdateBlockModelParameters(ActivePage.SelectedBlock);
                }
                catch (Exception e)
                {
                    EventLog.LogError("Failed to write parameter value", e);
                    Notify(NotificationPopupType.Error_DriveParameterNotWritten);
                }
            }

            // Ends the busy state started at the top of the method.
            this.UnsetBusy();
        }

        /// <summary>
        /// Refreshes the selected block's parameter view in three steps. It first refreshes the
        /// template block parameters. For blocks that can feed an analog output it then refreshes
        /// the selected output and the parameters again, and last the simulated input value, but
        /// only while connected, monitoring and with simulated input enabled.
        /// </summary>
        private void UpdateBlockModelParameters(BlockModel selectedBlock)
        {
            UpdateTemplateBlockParameters(selectedBlock.TemplateBlock);

            if (selectedBlock.TemplateBlock.IsAnalogOutputAssignable)
            {
                selectedBlock.TemplateBlock.UpdateAnalogOutputSelectedValue();
                selectedBlock.TemplateBlock.UpdateParameters();
            }

            if (IsConnected && MonitorActive && selectedBlock.TemplateBlock != null &&
                selectedBlock.TemplateBlock.SimulatedInputEnabled)
            {
                UpdateBlockSimulatedValue(selectedBlock);
            }
        }

        #endregion Write

        #region AnalogOutput

        /// <summary>
        /// Builds the choices for an analog output selector. A localized default entry with order 0
        /// always comes first, followed by each parameter's select value sorted by the order
        /// DatabaseEngine stores for it. Only the dictionary's keys are read; for example, keys
        /// with stored orders 3 and 1 give default, order 1, order 3.
        /// </summary>
        private SynchronizedObservableCollection<AnalogOutputSelectValue> GetAnalogOutputSelectValues(
            Dictionary<string, int> analogOutputDictionary)
        {
            var _selectValues = new List<AnalogOutputSelectValue>();
            var _selectValueCollection = new SynchronizedObservableCollection<AnalogOutputSelectValue>
            {
                new AnalogOutputSelectValue(CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"), 0)
            };

            // Dictionary<ParameterId, Order>
            var analogOutputParameterIds = analogOutputDictionary.Keys;

            foreach (var paramId in analogOutputParameterIds)
            {
                var selectValue = DatabaseEngine.GetAnalogOutputSelectValue(paramId);
                var selectOrder = DatabaseEngine.GetAnalogOutputSelectValueOrder(paramId);

                // Entries with blank text or order 0 are dropped, so order 0 stays reserved for
                // the default entry.
                if (!string.IsNullOrWhiteSpace(selectValue) && selectOrder != 0)
                {
                    _selectValues.Add(new AnalogOutputSelectValue(selectValue, selectOrder));
                }
            }

            // The plain list is sorted and then added after the default in one AddRange, which
            // keeps the default first whatever the orders are.
            _selectValueCollection.AddRange(_selectValues.OrderBy(a => a.Order).ToList());
            return _selectValueCollection;
        }

        /// <summary>
        /// Maps each parameter id to its analog output select text and leaves out ids whose text is
        /// null or whitespace. The keys come from a dictionary, so Add never meets a duplicate.
        /// </summary>
        private Dictionary<string, string> GetAnalogOutputParameterIdsAndSelectValues(
           Dictionary<string, int> analogOutputDictionary)
        {
            var targetCollection = new Dictionary<string, string>();
            foreach (var entry in analogOutputDictionary)
            {
                var selectValue = DatabaseEngine.GetAnalogOutputSelectValue(entry.Key);
                if (!string.IsNullOrWhiteSpace(selectValue))
                {
                    targetCollection.Add(entry.Key, selectValue);
                }
            }
            return targetCollection;
        }

        #endregion

        #region Monitor

        private void EnterIdleMode()
        {
            // SetIdleMode reports whether idle mode was entered, so success clears MonitorActive
            // and failure sets it true.
            this.MonitorActive = !DriveStateEngine.SetIdleMode();
        }

        private void EnterMonitoringMode()
        {
            // Monitoring needs a successfully compiled program; otherwise MonitorActive is cleared
            // without contacting the drive.
            Compile();

            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                this.MonitorActive = DriveStateEngine.SetMonitoringMode(false, AllUsers(), true);
                // In simulation, if monitoring could not start, the download command is executed
                // instead.
                if (CommunicationEngine.IsSimulationActive && !this.MonitorActive)
                {
                    DownloadCommand.Execute(null);
                }
            }
            else
            {
                this.MonitorActive = false;
            }
        }

        /// <summary>
        /// Skips compilation and uses the same SetMonitoringMode arguments as the refresh after a
        /// download.
        /// </summary>
        private void ForceEnterMonitoringMode()
        {
            this.MonitorActive = DriveStateEngine.SetMonitoringMode(true, null, false);
        }

        #endregion Monitor

        #region Filter

        /// <summary>
        /// Collection-view filter for the template block palette. Non-blank search text overrides
        /// the tab selection and matches across all tabs, with match-case and whole-word both off.
        /// Otherwise a block shows only when its tab or sub-tab id equals the selected tab's id.
        /// SearchText must not be null, since it is trimmed directly.
        /// </summary>
        private bool TemplateBlocksByBlockTabsFilter(object obj)
        {
            var tb = obj as TemplateBlock;
            if (tb == null)
            {
                return false;
            }

            if (SearchText.Trim().Length > 0)
            {
                return QueryMatch(tb, SearchText, false, false);
            }

            if (SelectedTab is IBlockTab)
            {
                var tab = SelectedTab as IBlockTab;
                return tb.BlockTabId == tab.Id;
            }

            if (SelectedTab is Base.Data.IBlockSubTab)
            {
                var tab = SelectedTab as Base.Data.IBlockSubTab;
                return tb.BlockSubTabId == tab.Id;
            }

            // Any other selected tab type, and no selection, hides every block.
            return false;
        }

        /// <summary>
        /// Filter for the search results list. Blank search text hides every result. Block and
        /// comment results are matched using the current match-case and whole-word options, and any
        /// other kind is hidden.
        /// </summary>
        private bool SearchResultsByQueryStringFilter(object obj)
        {
            var sr = obj as SearchResult;
            if (sr == null || SearchViewModel.SearchText.Trim().Length <= 0)
            {
                return false;
            }

            if (sr.Block is BlockModel)
            {
                return QueryMatch((BlockModel)sr.Block, SearchViewModel.SearchText, SearchViewModel.IsMatchCase,
                    SearchViewModel.IsMatchWholeWord);
            }

            if (sr.Block is CommentModel)
            {
                return QueryMatch((CommentModel)sr.Block, SearchViewModel.SearchText, SearchViewModel.IsMatchCase,
                    SearchViewModel.IsMatchWholeWord);
            }

            return false;
        }

        /// <summary>
        /// Every whitespace-separated term must match at least one of the block's display name,
        /// description or either graphic text line. Hyphens are removed from the terms and from the
        /// display name only, so "ab-c" finds a display name of "a-bc". A null block, or text with
        /// no terms, yields true.
        /// </summary>
        private bool QueryMatch(TemplateBlock block, string searchText, bool matchCase, bool matchWholeWord)
        {
            bool match = true;

            if (block != null)
            {
                // Splitting on an empty separator array splits on whitespace, and
                // RemoveEmptyEntries keeps runs of spaces from producing empty terms.
                var queryStrings = searchText.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                queryStrings = queryStrings.Select(s => s.Replace("-", "")).ToArray();

                Regex[] regExps = new Regex[0];

                if (matchWholeWord)
                {
                    queryStrings = queryStrings.Select(s => @"\b" + s + @"\b").ToArray();
                }

                // Each term is passed through Regex.Escape, so characters such as '.' or '*' in
                // the search text are matched literally.
                regExps = matchCase
                    ? queryStrings.Select(s => new Regex(Regex.Escape(s), RegexOptions.None)).ToArray()
                    : queryStrings.Select(s => new Regex(Regex.Escape(s), RegexOptions.IgnoreCase)).ToArray();

                foreach (var regex in regExps)
                {
                    // match is overwritten for each term, and the loop breaks on the first term
                    // with no hit, so the result is the AND of all terms.
                    match =
                        (block.DisplayName != null && regex.IsMatch(block.DisplayName.Replace("-", ""))) ||
                        (block.Description != null && regex.IsMatch(block.Description)) ||
                        (block.GraphicTextLine1 != null && regex.IsMatch(block.GraphicTextLine1)) ||
                        (block.GraphicTextLine2 != null && regex.IsMatch(block.GraphicTextLine2));
                    if (!match)
                    {
                        break;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Uses the same term rules as the template overload, applied to the block's template texts
        /// plus its user comment. Hyphens are removed only from the terms and the template display
        /// name. block.TemplateBlock must be non-null whenever there is at least one term.
        /// </summary>
        private bool QueryMatch(BlockModel block, string searchText, bool matchCase, bool matchWholeWord)
        {
            bool match = true;

            if (block != null)
            {
                var queryStrings = searchText.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                // Terms are escaped before the word boundaries are added, so \b stays a boundary
                // anchor. With whole-word on, "pump" matches "pump 1" but not "pumps".
                queryStrings = queryStrings.Select(s => Regex.Escape(s.Replace("-", ""))).ToArray();

                Regex[] regExps = new Regex[0];

                if (matchWholeWord)
                {
                    queryStrings = queryStrings.Select(s => @"\b" + s + @"\b").ToArray();
                }

                regExps = matchCase
                    ? queryStrings.Select(s => new Regex(s, RegexOptions.None)).ToArray()
                    : queryStrings.Select(s => new Regex(s, RegexOptions.IgnoreCase)).ToArray();

                foreach (var regex in regExps)
                {
                    match =
                        (block.TemplateBlock.DisplayName != null &&
                         regex.IsMatch(block.TemplateBlock.DisplayName.Replace("-", ""))) ||
                        (block.TemplateBlock.Description != null &&
                         regex.IsMatch(block.TemplateBlock.Description)) ||
                        (block.TemplateBlock.GraphicTextLine1 != null &&
                         regex.IsMatch(block.TemplateBlock.GraphicTextLine1)) ||
                        (block.TemplateBlock.GraphicTextLine2 != null &&
                         regex.IsMatch(block.TemplateBlock.GraphicTextLine2)) ||
                        (block.UserComment != null &&
                         regex.IsMatch(block.UserComment));
                    if (!match)
                    {
                        break;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Matches a comment's content against every term, after converting the content to a string
        /// and removing its hyphens. Content must be non-null whenever there is at least one term,
        /// since ToString is called on it directly.
        /// </summary>
        private bool QueryMatch(CommentModel comment, string searchText, bool matchCase, bool matchWholeWord)
        {
            bool match = true;

            if (comment != null)
            {
                var queryStrings = searchText.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                queryStrings = queryStrings.Select(s => Regex.Escape(s.Replace("-", ""))).ToArray();

                Regex[] regExps = new Regex[0];

                if (matchWholeWord)
                {
                    queryStrings = queryStrings.Select(s => @"\b" + s + @"\b").ToArray();
                }

                regExps = matchCase
                    ? queryStrings.Select(s => new Regex(s, RegexOptions.None)).ToArray()
                    : queryStrings.Select(s => new Regex(s, RegexOptions.IgnoreCase)).ToArray();

                foreach (var regex in regExps)
                {
                    // Unlike the block overloads, hyphens are also stripped from the searched
                    // text, so "a-b" in the content matches the term "ab".
                    match = comment.Content
                                .ToString() != null &&
                            regex.IsMatch(comment.Content.ToString().Replace("-", ""));
                    if (!match)
                    {
                        break;
                    }
                }
            }

            return match;
        }

        #endregion Filter

        #region Zoom

        /// <summary>
        /// Runs on the UI thread through the dispatcher and raises the active diagram's zoom by
        /// 0.1, capped at 2.5. For example, 2.45 becomes 2.55 and is clamped to 2.5. It does
        /// nothing without an active diagram.
        /// </summary>
        private void ZoomIn(object obj)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (ActiveBlockDiagram != null)
                {
                    ActiveBlockDiagram.Zoom += 0.1;
                    if (ActiveBlockDiagram.Zoom >= 2.5)
                    {
                        ActiveBlockDiagram.Zoom = 2.5;
                    }
                }
            });
        }

        /// <summary>
        /// Lowers zoom by 0.1 with a floor of 0.1, so these steps never take zoom below 0.1. For
        /// example, 0.15 drops to about 0.05 and is clamped to 0.1.
        /// </summary>
        private void ZoomOut(object obj)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (ActiveBlockDiagram != null)
                {
                    ActiveBlockDiagram.Zoom -= 0.1;
                    if (ActiveBlockDiagram.Zoom <= .1)
                    {
                        ActiveBlockDiagram.Zoom = .1;
                    }
                }
            });
        }

        #endregion

        #region Help

        /// <summary>
        /// Accepts either an IBlock or a TemplateBlock, and a template block is resolved to the
        /// database block with the same id. Anything else, or an id with no match, opens nothing. A
        /// failure while opening the help topic is only logged.
        /// </summary>
        private void OpenHelp(object obj)
        {
            IBlock block = obj as IBlock;
            if (block == null)
            {
                var templateBlock = obj as TemplateBlock;
                block = DatabaseEngine.GetBlocks().FirstOrDefault(b => b.Id == templateBlock?.BlockId);
            }

            if (block != null)
            {
                try
                {
                    HelpProvider.ShowHelpTopic(block.HelpFileLink, GetHelpFilePath());
                }
                catch (Exception ex)
                {
                    EventLog.LogError("Failed to open help file. Exception: {0}", ex);
                }
            }
        }

        private void ProgrammingViewModel_ProjectPropertiesSaved(object sender, ProjectInfo projectInfo)
        {
            // Raising PropertyChanged for MaxAllowedConnections makes bindings re-read it after
            // the project properties are saved.
            base.FirePropertyChanged("MaxAllowedConnections");
        }

        #endregion Help

        #endregion Commands

        #region EventHandlers

        private void ProgrammingViewModel_UpdateMonitoringModeEnabled(object sender, bool isEnabled)
        {
            // Copies a monitoring state reported by another component into MonitorActive.
            MonitorActive = isEnabled;
        }

        /// <summary>
        /// Ignores null or blank text. Otherwise it collects one unfiltered SearchResult for every
        /// comment shape and block on every page, then attaches SearchResultsByQueryStringFilter to
        /// the default view. That filter reads its text and options from SearchViewModel, not from
        /// this method's parameters.
        /// </summary>
        public void ProgrammingViewModel_SearchCommand(object sender, EventArgs e, string searchText,
            bool isMatchCase, bool isMatchWholeWord)
        {
            if (searchText == null || searchText.Trim() == "")
            {
                return;
            }

            IEnumerable<CommentShape> comments;
            List<BlockModel> pageBlocks = new List<BlockModel>();
            List<SearchResult> searchResults = new List<SearchResult>();
            foreach (PageBase page in Pages)
            {
                comments = ProgrammingScreen.GetDiagramForPage(page).Shapes
                    .OfType<CommentShape>();
                pageBlocks = page.GetAllBlocks();

                foreach (CommentShape commentShape in comments)
                {
                    // A shape whose DataContext is not a CommentModel still gets a result, with a
                    // null block, which the filter then hides.
                    searchResults.Add(new SearchResult(page, commentShape.DataContext as CommentModel, 0));
                }

                searchResults.AddRange(
                    pageBlocks.Select(pageBlock => new SearchResult(page, pageBlock, 0)));
            }

            SearchResultsView = CollectionViewSource.GetDefaultView(searchResults);
            SearchResultsView.Filter = SearchResultsByQueryStringFilter;

            // Expands the console and selects tab index 2, then closes the sender. The sender must
            // be a PopupViewModel or null, because it is cast directly.
            ConsoleExpanded = true;
            ConsoleSelectedTabIndex = 2;

            ((PopupViewModel)sender)?.CloseCommand.Execute(null);
        }

        /// <summary>
        /// Copies the edited block's synced comment to every template block that shares its
        /// non-null pair group id, the edited block included. When the edited block has no group,
        /// nothing is changed.
        /// </summary>
        public void ProgrammingViewModel_UpdateTemplateBlockComments(object sender, TemplateBlock templateBlock)
        {
            foreach (var t in TemplateBlocks.Where(t => t.BlockPairGroupId.HasValue && t.BlockPairGroupId == templateBlock.BlockPairGroupId))
            {
                t.SyncedUserComment = templateBlock.SyncedUserComment;
            }
        }

        #endregion EventHandlers
    }
}
