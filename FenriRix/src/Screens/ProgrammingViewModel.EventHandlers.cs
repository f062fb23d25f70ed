/*
 * Handles events for the programming screen's view model. It keeps a map from each analog output
 * parameter id to the template block that feeds it, and passes force and simulated values for
 * blocks to the communication engine. It compares the project file on disk with the current pages,
 * EEPROM and project info to decide whether changes need a save or a recompile. It copies
 * download, upload and auto-update progress into bound properties, and exports pages as images or
 * a PDF and block parameters as an Excel or PDF table. InitializeAnalogOutputLinkages must fill
 * analogOutputLinkages before ProgrammingViewModel_UpdateAnalogOutputLinkages reads or writes it.
 */
using RenvarelLib;
using RenvarelLib.Logging;
using RenvarelLib.Threading;
using WPFLocalizeExtension.Engine;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Composer;
using FenriRix.Core;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.Properties;
using FenriRix.Utilities;
using System.IO;

using FenriRix.UIHelperClasses;
using DownloadProgressEventArgs = FenriRix.Base.UIHelperClasses.DownloadProgressEventArgs;
using ClosedXML.Excel;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;
using Telerik.Windows.Documents.FormatProviders.Pdf;
using Communication.Engine;
using Ixbeza.App;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Constants = FenriRix.Base.Constants;
namespace FenriRix.Screens
{
    public partial class ProgrammingViewModel : ScreenViewModel
    {
        /// <summary>
        /// Re-links analog outputs after a block's output selection changes, and does nothing for a
        /// null block. Every output linked to the block is first unlinked and reset to its default.
        /// Choosing the localized default send-to entry also resets the parameters related to those
        /// outputs and stops there. Any other choice links the chosen output to the block and
        /// writes the block's stored value. The project is marked dirty only when that write
        /// changes the value.
        /// </summary>
        public void ProgrammingViewModel_UpdateAnalogOutputLinkages(object sender, string analogOutputSelectValueString, TemplateBlock block)
        {
            // take template block either by using ShowOutputs or Analog 
            // input select (unit conversion)
            if (block != null)
            {
                // The localized default entry passes this check even when it has no parameter id.
                string parameterId = DatabaseEngine.GetAnalogOutputParameterId(analogOutputSelectValueString);
                if (!String.IsNullOrWhiteSpace(parameterId) || analogOutputSelectValueString == (CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo")))
                {
                    // dw-3354 : get the current value for dirty check
                    var pi = ParameterEngine.GetParameterInfo(parameterId);
                    // ToList takes a snapshot of the matching entries, so the loop can write into
                    // the same dictionary it filters.
                    foreach (var linkage in analogOutputLinkages.Where(kv => kv.Value == block).ToList())
                    {
                        analogOutputLinkages[linkage.Key] = null;
                        // Unlinking means the map entry becomes null and the output parameter
                        // falls back to its database default.
                        ParameterEngine.SetParameterValue(linkage.Key, ParameterEngine.GetParameterInfo(linkage.Key).DefaultValue);

                        if (analogOutputSelectValueString == CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"))
                        {
                            // Relationship rows for this output's id name the parameters tied to
                            // it. They are reset only when the default entry was chosen.
                            foreach (var parameter in DatabaseEngine.GetAnalogOutputParameterRelationships().Where(r => r.AnalogOutputParameterId == linkage.Key).ToList())
                            {
                                ParameterEngine.SetParameterValue(parameter.ParameterId, ParameterEngine.GetParameterInfo(parameter.ParameterId).DefaultValue);
                            }
                        }
                    }

                    if (analogOutputSelectValueString == CultureManager.GetLocalizedString("BlockProperties_DefaultSendTo"))
                    {
                        // Returning here leaves the block refreshed but with no output linked.
                        UpdateTemplateBlockParameters(block);
                        return;
                    }

                    if (parameterId != null)
                    {
                        // dw-3354 :
                        // use the key to check so that we wont use cached unit conversion block
                        // use [] setter and it don't mess up the last element of selectedblock, since in the user control the combo box is 
                        // got the TryGetOutputValueName from highlighted block which is now been cached. when it switches, it will set to 
                        // a default value of unit conversion block, we need to revert it back.
                        if (analogOutputLinkages.ContainsKey(parameterId) && block.AnalogOutputParameterIdsAndValues.ContainsKey(parameterId))
                        {
                            analogOutputLinkages[parameterId] = block;
                            // For example, if the output held 250 before this call and the block
                            // also holds 250, the write succeeds but nothing is marked unsaved.
                            if (ParameterEngine.SetParameterValue(parameterId, block.AnalogOutputParameterIdsAndValues[parameterId]) &&
                                pi.CurrentValue != block.AnalogOutputParameterIdsAndValues[parameterId])
                            {
                                MainWindowViewModel.HasUnsavedChanges = true;
                                Session.ProjectInfo.LastChangeTime = DateTime.Now;
                            }
                        }
                    }
                    // flash if block has sends to assignment
                    UpdateTemplateBlockParameters(block);
                }
            }
        }

        /// <summary>
        /// Writes a new simulated value for a forced block to its first output port. This only
        /// happens while connected, while simulation is active and while the block is forced. A
        /// block with no output port is ignored.
        /// </summary>
        public void ProgrammingViewModel_SimulatedValueChanged(object sender, int simulatedValue, TemplateBlock block)
        {
            if (IsConnected && CommunicationEngine != null && CommunicationEngine.IsSimulationActive && block.ForceEnabled)
            {
                var port = block.OutputPorts.FirstOrDefault();

                if (port == null)
                    return;
                int currentValue;
                // The return value of GetSimulatedValue is the value (the out value is a status),
                // so an unchanged value skips the write. A write that fails shows a notification.
                if (CommunicationEngine.GetSimulatedValue(port.Value, out currentValue) == simulatedValue)
                {
                    return;
                }
                else
                {
                    if (!CommunicationEngine.SetSimulatedValue(port.Value, simulatedValue))
                        Notify(NotificationPopupType.ForceSimulationFail);
                }
            }
        }

        /// <summary>
        /// Applies or releases a force on the block's first output port while connected with
        /// simulation active. Enabling the force sends the block's current simulated value.
        /// Disabling it resets the port and reads the drive's value back into the block.
        /// </summary>
        public void ProgrammingViewModel_ForceEnabledChanged(object sender, bool forceEnabledValue, TemplateBlock block)
        {
            if (IsConnected && CommunicationEngine != null && CommunicationEngine.IsSimulationActive)
            {
                var port = block.OutputPorts.FirstOrDefault();

                if (port == null)
                    return;

                if (forceEnabledValue)
                {
                    // Logic blocks send the value as it is. Other blocks send hundredths, so 12.34
                    // is sent as 1234, and Convert.ToInt32 rounds any leftover fraction to a whole
                    // number.
                    int simValue = block.IsLogicBlock ? Convert.ToInt32(block.SimulatedValue) : Convert.ToInt32(block.SimulatedValue * 100);
                    CommunicationEngine.SetSimulatedValue(port.Value, simValue);
                }
                else
                {
                    // After the force is released, the block shows the value read back from the
                    // drive rather than the last forced value. The value is the return (the out
                    // value is the status), in hundredths for all but logic blocks.
                    CommunicationEngine.ResetSimulatedValue(port.Value);
                    int simulatedValue = CommunicationEngine.GetSimulatedValue(port.Value, out _);
                    // Dividing by 100.0 keeps the fraction, so a read of 1234 becomes 12.34, where
                    // integer division would give 12.
                    block.SimulatedValue = block.IsLogicBlock ? simulatedValue : simulatedValue / 100.0;
                }
            }
        }

        /// <summary>
        /// Rebuilds analogOutputLinkages from the database's analog outputs and skips null ids. An
        /// output whose current value differs from its default is linked to the first assignable
        /// template block that holds exactly that value under that id, and that block's selection
        /// is set to match. Every other output maps to null, and so does a changed output that no
        /// block matches.
        /// </summary>
        private void InitializeAnalogOutputLinkages()
        {
            analogOutputLinkages = new Dictionary<string, TemplateBlock>();
            foreach (var id in DatabaseEngine.GetAnalogOutputs().Select(a => a.ParameterId).Where(i => i != null))
            {
                // The raw parameter info is converted to a RegularParameter so that CurrentValue
                // and DefaultValue can be compared directly.
                var param = UIHelperClasses.RegularParameter.Convert(ParameterEngine.GetParameterInfo(id));

                if (param.CurrentValue != param.DefaultValue)
                {
                    // The block must hold this value under this output id.
                    TemplateBlock block = TemplateBlocks.FirstOrDefault(t => t.IsAnalogOutputAssignable && t.AnalogOutputParameterIdsAndValues.ContainsKey(id) && t.AnalogOutputParameterIdsAndValues[id] == param.CurrentValue);
                    if (block != null)
                    {
                        // Picks the select entry whose value equals the output's select value from
                        // the database. If no entry matches, the selection becomes null.
                        block.AnalogOutputSelectedValue = block.AnalogOutputSelectValues.FirstOrDefault(a => a.Value == DatabaseEngine.GetAnalogOutputSelectValue(id));
                    }
                    // If an id is listed more than once, its first entry is kept instead of Add
                    // throwing for a duplicate key.
                    if (!analogOutputLinkages.ContainsKey(id))
                    {
                        analogOutputLinkages.Add(id, block);
                    }
                }
                else
                {
                    if (!analogOutputLinkages.ContainsKey(id))
                    {
                        analogOutputLinkages.Add(id, null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns CompilationUpdate when the EEPROM backup, the project info, the page count or
        /// any page's content differs from the saved file. Returns UnsavedChanges when the first
        /// differing page differs only in comment data. Returns NoChanges otherwise, and also when
        /// there is no project path or no active diagram. If the saved file cannot be loaded, the
        /// project is saved and NoChanges is returned. With includeEepromData false, the EEPROM
        /// comparison is skipped.
        /// </summary>
        internal ModificationType IsProjectModified(bool includeEepromData = true)
        {
            if (Session.ProjectInfo == null || Session.ProjectInfo.Directory == null || Session.ProjectInfo.Name == null)
            {
                return ModificationType.NoChanges;
            }
            // The saved file is the project name plus FileManager.FILE_EXTENSION, inside the
            // project directory.
            var projectData = FileManager.Load(Path.Combine(Session?.ProjectInfo?.Directory, Session?.ProjectInfo?.Name + FileManager.FILE_EXTENSION));
            if(projectData == null)
            {
                // This call writes the project to disk as a side effect before reporting no
                // changes.
                SaveProject();
                return ModificationType.NoChanges;
            }
            if (ActiveBlockDiagram == null)
            {
                return ModificationType.NoChanges;
            }

            //Sort list to make compare easier

            projectData.Pages = projectData.Pages.OrderBy(p => (p is FenriRix.Models.Page ? 1 : 2)).ThenBy(p => p.Number);
            // The loaded pages were just ordered with Page objects first and the rest after, each
            // group by Number, so that ElementAt(i) below pairs them by position with the current
            // pages.
            var projectDataNow = new ProjectData { ProjectInfo = Session.ProjectInfo, Pages = Pages, EepromData = (includeEepromData ? ParameterEngine.BackupEeprom() : new byte[0]) };

            // The diagrams are read through the application dispatcher, and Invoke blocks until
            // GetSerializedDiagrams has returned.
            var currentSerializedDiagrams = System.Windows.Application.Current.Dispatcher.Invoke(() => ProgrammingScreen.GetSerializedDiagrams());

            //If the EEPROM does not match return compilationupdate
            if (projectDataNow.EepromData != null && includeEepromData)
            {
                // A missing saved EEPROM counts as a difference, and so does any differing byte.
                if (projectData.EepromData == null || !projectData.EepromData.SequenceEqual(projectDataNow.EepromData))
                {
                    return ModificationType.CompilationUpdate;
                }
            }

            //Check if project info is up to date
            if (!new ProjectInfoEqualityComparer().Equals(projectData.ProjectInfo, projectDataNow.ProjectInfo))
            {
                return ModificationType.CompilationUpdate;
            }

            //Happens when a new page is added
            if (Pages.Count() != projectData.Pages.Count())
            {
                return ModificationType.CompilationUpdate;
            }

            //If amount of pages is the same compare pages
            if (currentSerializedDiagrams.Count() == projectData.Pages.Count())
            {
                // Page counts were checked as equal above, so Pages.Count also indexes the saved
                // pages. The method returns at the first page that differs, so later pages are not
                // examined.
                for (int i = 0; i < Pages.Count; i++)
                {
                    //First test for recompilation conditions
                    String oldPage = StripSerializedPage(projectData.Pages.ElementAt(i).SerializedDiagram, false);
                    String newPage = StripSerializedPage(currentSerializedDiagrams.ElementAt(i).Value, false);

                    // An ordinal compare of the save-mode text finds any difference. The page is
                    // then stripped again in recompilation mode, which also removes comment shapes
                    // and comment attributes. If the pages still differ, a recompile is needed. If
                    // they now match, only comments changed, which needs a save alone.
                    if (String.Compare(oldPage, newPage, StringComparison.Ordinal) != 0)
                    {
                        //found difference, now check if other than xml attribute order differences
                        String oldPage2 = StripSerializedPage(projectData.Pages.ElementAt(i).SerializedDiagram, true);
                        String newPage2 = StripSerializedPage(currentSerializedDiagrams.ElementAt(i).Value, true);
                        if (String.Compare(oldPage2, newPage2, StringComparison.Ordinal) != 0)
                        {
                            return ModificationType.CompilationUpdate;
                        }
                        return ModificationType.UnsavedChanges;
                    }
                }


            }

            // This is also reached when the number of serialized diagrams differs from the saved
            // page count, because the page loop is then skipped.
            return ModificationType.NoChanges;
        }

        /// <summary>
        /// Turns serialized diagram text into a form that ignores layout-only differences. Spaces
        /// inside matches of _findQuoteEscapedSpaces become a placeholder character, so removing
        /// all whitespace does not merge quoted words. The numeric NodeUniqueKey, NodeUniqueIdKey,
        /// SourceUniqueId and TargetUniqueId attributes are then removed, so `NodeUniqueKey="17"`
        /// disappears and two saves that differ only in those keys compare equal.
        /// </summary>
        private string StripSerializedPage(string serializedPage, bool recompilationCheckOnly)
        {
            //taken serialized page and strip out as little as possible to differentiate difference between recompilation and saving
            // also use lambda expressions to ignore spaces inside quoted strings (descriptions, for example)
            string recompileStripped = Regex.Replace(
                Regex.Replace(
                    _findQuoteEscapedSpaces.Replace(serializedPage, m => m.Value.Replace(' ', '\x06')),
                    @"\s", ""), @"NodeUniqueKey=""\d+""|NodeUniqueIdKey=""\d+""|SourceUniqueId=""\d+""|TargetUniqueId=""\d+""", "", RegexOptions.CultureInvariant);


            var xd = Regex.Matches(recompileStripped, "BlockConnection\"Id=\"(.*?)\"");

            //This replaces the GUID's for the blockconnections.
            string saveModeStripped = Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(recompileStripped, "BlockConnection\"Id=\"(.*?)\"", ""), "Version=\\d+.\\d+.\\d+.\\d+", ""), "Diagram\\[...+\\]", "Diagram[]"), "<MetadataType[^>]*>", "");
            if (recompilationCheckOnly)
            {
                // Recompilation mode also drops CommentShapeType tags and SyncedComment and
                // UniqueComment attributes, so a change to comments alone is not a recompile.
                return (Regex.Replace(Regex.Replace(Regex.Replace(saveModeStripped, "<CommentShapeType[^>]*>", ""), "SyncedComment=\"(.*?)\"", ""), "UniqueComment=\"(.*?)\"", ""));
            }
            else
            {
                //None to strip extra;
                return saveModeStripped;
            }


        }
        /// <summary>
        /// Raises change notifications for both properties so their bindings read the new values.
        /// </summary>
        private void UpdateMaxAllowedConnections(object sender, EventArgs eventArgs)
        {
            FirePropertyChanged("MaxAllowedConnections");
            FirePropertyChanged("MemoryUsage");
        }

        /// <summary>
        /// Swaps in a new collection built from the session's secondary users. SelectedUserIndex -1
        /// leaves no user selected in the new list.
        /// </summary>
        private void UpdateSecondaryUserList(object sender, EventArgs e)
        {
            var userNames = new SynchronizedObservableCollection<string>();
            userNames.AddRange(Session.UserInfo.SecondaryUsers);
            SecondaryUserNames = userNames;
            SelectedUserIndex = -1;
        }

        private void UpdateCpuLoad(object sender, double cpuLoad)
        {
            CpuLoad = cpuLoad;
        }

        /// <summary>
        /// MonitorActive simply follows the connection state.
        /// </summary>
        private void UpdateIsConnected(object sender, Boolean isConnected)
        {
            IsConnected = isConnected;
            if(isConnected == true)
            {
                MonitorActive = true;
            }
            else
            {
                MonitorActive = false;
            }
        }

        /// <summary>
        /// Progress adds up across events, and ResetDownloadProgress sets it back to 0. For
        /// example, four events of 25 bring it to 100.
        /// </summary>
        private void UpdateDownloadProgress(object sender, double increment)
        {
            MainWindowViewModel.DownloadProgress += increment;
        }

        /// <summary>
        /// AutoUpdateInProgress is true only strictly between 0 and 100, so progress of exactly 0
        /// or exactly 100 both read as not running.
        /// </summary>
        private void UpdateAutoUpdateProgress(object sender, DownloadProgressEventArgs e)
        {
            AutoUpdatePercent = e.ProgressValue;
            DownloadSpeed = e.DownloadSpeed;
            AutoUpdateInProgress = 0 < e.ProgressValue && e.ProgressValue < 100;
        }

        private void UpdateUploadProgress(object sender, double increment)
        {
            MainWindowViewModel.UploadProgress += increment;
        }

        /// <summary>
        /// Shows a localized text for the download stage in the busy popup. A stage not listed here
        /// leaves the body empty.
        /// </summary>
        private void UpdateDownloadDescription(object sender, DownloadStage stage)
        {
            string text = ""; 
            switch (stage)
            {
                case DownloadStage.CheckingExistingParameters:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_CheckExisting");
                    break;
                case DownloadStage.Preperation:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_Prepare");
                    break;
                case DownloadStage.ReadRelatedParameter:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_ReadRelated");
                    break;
                case DownloadStage.WritingRelatedParameter:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_WriteRelated");
                    break;
                case DownloadStage.WritingConnectionParameter:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_WriteConnection");
                    break;
                case DownloadStage.FinalisingDownload:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_Finish");
                    break;
            }
            MainWindowViewModel.BusyPopupBody = text;
        }

        /// <summary>
        /// Upload stages are shown with the same localized keys as download stages. A stage not
        /// listed here leaves the body empty.
        /// </summary>
        private void UpdateUploadDescription(object sender, UploadStage stage)
        {
            string text = ""; 
            switch (stage)
            {
                case UploadStage.CheckingExistingParameters:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_CheckExisting");
                    break;
                case UploadStage.Preperation:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_Prepare");
                    break;
                case UploadStage.ReadRelatedParameter:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_ReadRelated");
                    break;
                case UploadStage.WritingRelatedParameter:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_WriteRelated");
                    break;
                case UploadStage.WritingConnectionParameter:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_WriteConnection");
                    break;
                case UploadStage.FinalisingDownload:
                    text = CultureManager.GetLocalizedString("Busy_Downloading_Finish");
                    break;
            }
            MainWindowViewModel.BusyPopupBody = text;
        }

        /// <summary>
        /// Clears the selected block on every page when the project becomes locked.
        /// </summary>
        private void ProjectProperties_ProjectLocked(object sender, EventArgs e)
        {
            foreach (var page in Pages)
            {
                page.SelectedBlock = null;
            }
        }

        private void ResetDownloadProgress()
        {
            MainWindowViewModel.DownloadProgress = 0;
        }

        private void ResetUploadProgress()
        {
            MainWindowViewModel.UploadProgress = 0;
        }
        /// <summary>
        /// The dialog opens at the saved project directory. If it is cancelled, DefaultDirectory
        /// keeps its value.
        /// </summary>
        private void BrowseForDirectory()
        {
            var browser = new FolderBrowserDialog { SelectedPath = Settings.Default.ProjectDirectory };

            if (browser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.DefaultDirectory = browser.SelectedPath;
            }
        }

        /// <summary>
        /// Replaces the whole menu on each call, with one item per page. Each item runs
        /// GoToPageCommand with that page's ID.
        /// </summary>
        public void UpdatePageSelectionMenu()
        {
            
            this.PageSelectionMenu = new System.Windows.Controls.ContextMenu();
            foreach (var page in Pages)
            {
                System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem { Header = page.Name, Command = GoToPageCommand, CommandParameter = page.ID };
                this.PageSelectionMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// obj must be a boxed Int32 page ID. An ID that no page has leaves ActivePage unchanged.
        /// </summary>
        private void GoToPage(Object obj)
        {
            foreach (var page in Pages)
            {
                if (page.ID == (Int32)obj)
                {
                    this.ActivePage = page;
                    break;
                }
            }

        }

        /// <summary>
        /// Runs the subroutine save or load on the application dispatcher. Invoke blocks the caller
        /// until it finishes.
        /// </summary>
        public void ProgrammingViewModel_SaveOrLoadSubroutineCommand(object sender, String subroutineFileName, String directory, SubroutinePage page, bool isExportCommand)
        {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                { ProgrammingScreen.ExecuteSaveOrLoadSubroutine(subroutineFileName, directory, page, isExportCommand); }));
        }

        /// <summary>
        /// Exports pages as images. "CurrentPage" exports the active page, "Range" exports the
        /// pages GetPagesInRange parses, and any other value exports all pages. Each page that has
        /// a diagram is rendered to a BMP in memory and kept as an image under its page name. For
        /// PNG, JPEG, BMP or GIF, one file per page is written right away. For PDF, all kept images
        /// go into one file after the loop. The popup is closed only if every step succeeds.
        /// </summary>
        public void ProgrammingViewModel_SaveExportFilesCommand(object sender, EventArgs eventArgs, String exportFileName, String fileExtension, String directory, String pageRange, String radioButtonSelection)
        {
            PageCollection pagesToExport;
            switch (radioButtonSelection)
            {
                case "CurrentPage":
                    pagesToExport = new PageCollection {ActivePage};
                    break;
                case "Range":
                    pagesToExport = GetPagesInRange(pageRange);
                    break;
                default:   // Entire program
                    pagesToExport = Pages;
                    break;
            }
            
            // An unparseable range gives null, and an empty selection gives nothing, so both end
            // the export with no files written.
            if (pagesToExport == null || !pagesToExport.Any())
            {
                return;
            }
            // `&=` still calls SaveImageToFolder for each page, but after one declined or failed
            // save the result stays false.
            bool needToActuallySave = true;
            var images = new Dictionary<string, System.Drawing.Image>();
            foreach (var page in pagesToExport)
            {
                var diagram = ProgrammingScreen.GetDiagramForPage(page);

                if (diagram != null)
                {
                    diagram.DeselectAll();
                    using (var stream = new MemoryStream())
                    {
                        var enclosingBounds = diagram.CalculateEnclosingBounds();
                        // Adds 30 to a non-zero height, so a 400-high diagram is rendered 430
                        // high. An empty diagram with height 0 is left as it is.
                        if (enclosingBounds.Height > 0)
                        {
                            enclosingBounds.Height = enclosingBounds.Height + 30;
                        }
                        //The scaling factor is the ratio of the device pixel resolution to the 96 DPI resolution
                        var dpiScalingFactor = 96;
                        diagram.ExportToImage(stream, new BmpBitmapEncoder(), enclosingBounds, new System.Windows.Size(0, 0), System.Windows.Media.Brushes.White, new Thickness(20), dpiScalingFactor);

                        try
                        {
                            if (stream.Length > 0)
                            {
                                // The file name uses the cleaned page name, but images is keyed by
                                // the raw name. A second page with the same name makes Add throw,
                                // the catch below logs it, and that page is left out.
                                String pageName = CleanFileName(page.Name);

                                // The image reads its own copy of the bytes, which it keeps, since
                                // the PDF is drawn from it after this stream is disposed.
                                var image = System.Drawing.Image.FromStream(new MemoryStream(stream.ToArray()));
                                images.Add(page.Name, image);

                                // Any other extension, PDF included, leaves imageFormat null, so
                                // no per-page file is written.
                                ImageFormat imageFormat = null;
                                if (fileExtension == Constants.ExportTypes.PNG)
                                {
                                    imageFormat = ImageFormat.Png;
                                }
                                else if (fileExtension == Constants.ExportTypes.JPEG)
                                {
                                    imageFormat = ImageFormat.Jpeg;
                                }
                                else if (fileExtension == Constants.ExportTypes.BMP)
                                {
                                    imageFormat = ImageFormat.Bmp;
                                }
                                else if (fileExtension == Constants.ExportTypes.GIF)
                                {
                                    imageFormat = ImageFormat.Gif;
                                }
                                if (imageFormat != null)
                                {
                                    needToActuallySave &= SaveImageToFolder(directory, exportFileName, imageFormat, new KeyValuePair<string, System.Drawing.Image>(pageName, image));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // The error is logged and the loop goes on to the next page.
                            RenvarelLib.Logging.EventLog.LogError("Failed to export to image. Exception: {0}", e);
                        }
                    }
                }
            }

            // If no page rendered, or any per-page save was declined or failed, the method returns
            // here without writing a PDF or closing the popup.
            if (!images.Any() || !needToActuallySave)
            {
                return;
            }

            if (fileExtension == Constants.ExportTypes.PDF)
            {
                // The PDF path is the directory, a backslash, the export name and the extension.
                string filePath = string.Format("{0}\\{1}.{2}", directory, exportFileName, fileExtension);
                // If the user declines to overwrite, the method returns and the popup stays open.
                if (OverwriteFileCheck(filePath))
                {
                    if (!Directory.Exists(directory))
                    {
                        try
                        {
                            Directory.CreateDirectory(directory);
                        }
                        catch (IOException)
                        {
                            MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ExportLocationReadOnly);
                            return;
                        }
                    }
                    try
                    {
                        // An IOException while writing is reported as the file being open
                        // elsewhere. An access error is reported as the location being denied.
                        PdfManager.SaveImagesToPdf(exportFileName, filePath, images);
                    }
                    catch (IOException)
                    {
                        MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ExportFileAlreadyOpen);
                        return;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ExportLocationAccessDeniedError);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            // Closing the popup is the last step. It is reached only when the steps above
            // succeeded, and it expects sender to be the export popup's view model.
            var viewModel = (ExportPopupViewModel)sender;
            if (viewModel == null)
            {
                return;
            }
            viewModel.CloseCommand.Execute(null);
        }

        /// <summary>
        /// Pages by their 1-based place among the tabs, e.g. "1-3,5"; null when any part is not a
        /// number or a from-to pair. Places past the last page are skipped.
        /// </summary>
        private PageCollection GetPagesInRange(string range)
        {
            // The SortedSet removes duplicates and orders the places. For example, "3-1,5,2" gives
            // 1, 2, 3, 5. "7" alone gives from = to = 7. "1-2-3" or "x" gives null.
            var places = new SortedSet<int>();
            foreach (var part in (range ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var bounds = part.Split('-');
                if (bounds.Length > 2 || !int.TryParse(bounds[0].Trim(), out var from) || !int.TryParse(bounds[bounds.Length - 1].Trim(), out var to))
                {
                    return null;
                }
                // Min and Max let a reversed pair such as "3-1" cover the same pages as "1-3".
                for (int place = Math.Min(from, to); place <= Math.Max(from, to); place++)
                {
                    places.Add(place);
                }
            }

            var pages = new PageCollection();
            foreach (var place in places.Where(p => p >= 1 && p <= Pages.Count))
            {
                // A place is 1-based, so place 1 is Pages[0]. With four pages, "1-3,5" yields the
                // first three pages and drops 5.
                pages.Add(Pages[place - 1]);
            }
            return pages;
        }

        /// <summary>
        /// Replaces each character a file name cannot hold with an underscore.
        /// </summary>
        private string CleanFileName(string name)
        {
            // Each invalid character splits the name and becomes an underscore, so "Pump/Main"
            // becomes "Pump_Main". Two invalid characters in a row give two underscores, and null
            // gives "".
            return string.Join("_", (name ?? "").Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// Writes one page image as "{fileName}_{page}.{format}" in the folder, creating it if
        /// needed; false when the user keeps an existing file or the file cannot be written.
        /// </summary>
        private bool SaveImageToFolder(string directory, string fileName, ImageFormat imageFormat, KeyValuePair<string, System.Drawing.Image> image)
        {
            // The extension is the lower-cased name of the format, so fileName "Plan", page "Main"
            // and Png give "Plan_Main.png".
            string filePath = Path.Combine(directory, string.Format("{0}_{1}.{2}", fileName, image.Key, imageFormat.ToString().ToLower()));
            if (!OverwriteFileCheck(filePath))
            {
                return false;
            }

            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(directory);
                SaveImageToFile(filePath, image.Value, imageFormat);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ExportLocationAccessDeniedError);
            }
            catch (IOException)
            {
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ExportFileAlreadyOpen);
            }
            // Both caught errors show a notification first and then return false.
            return false;
        }

        /// <summary>
        /// True when the file does not exist yet or the user agrees to overwrite it.
        /// </summary>
        private bool OverwriteFileCheck(string filePath)
        {
            // `||` stops early, so the confirmation box appears only when the file already exists.
            return !File.Exists(filePath) ||
                System.Windows.MessageBox.Show(string.Format(CultureManager.GetLocalizedString("CreateProject_Overwrite_Text"), filePath),
                    CultureManager.GetLocalizedString("CreateProject_Overwrite_Caption"), MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Writes the program's blocks and their parameter settings, one row per parameter, to
        /// "{fileName}.xlsx" or, when PDF is chosen, "{fileName}.pdf" in the folder the popup
        /// checked.
        /// </summary>
        public void ProgrammingViewModel_SaveExcelFilesCommand(object sender, EventArgs e, string fileName, string fileExtension, string directory, string radioButtonSelection)
        {
            // A template's parameters hold only their names until a block is selected, compiled
            // or linked: they are filled here as compiling fills them.
            foreach (var templateBlock in Pages.SelectMany(p => p.GetAllBlocks()).Select(b => b.TemplateBlock).Where(t => t != null).Distinct())
            {
                // Distinct means a template shared by several blocks is filled only once.
                UpdateTemplateBlockParameters(templateBlock);
            }

            // The header row has eight localized columns, and every row below is padded or filled
            // to match them.
            var rows = new List<string[]> { new[] { "Info_Page", "ExcelExport_Number", "ExcelExport_Block", "ExcelExport_Comment", "ExcelExport_Parameter", "ExcelExport_Description", "ExcelExport_Value", "ExcelExport_Units" }.Select(CultureManager.GetLocalizedString).ToArray() };
            foreach (var page in Pages)
            {
                foreach (var block in page.GetAllBlocks().OrderBy(b => b.Number))
                {
                    // These four page and block cells are repeated at the start of each parameter
                    // row for the block.
                    var blockCells = new[] { page.Name, block.Number.ToString(), block.TemplateBlock?.DisplayName, block.UserComment };
                    var parameters = block.TemplateBlock?.Parameters?.ToList() ?? new List<Parameter>();
                    if (!parameters.Any())
                    {
                        // A block without parameters still gets one row, with four null cells
                        // padding it to eight columns.
                        rows.Add(blockCells.Concat(new string[4]).ToArray());
                    }
                    foreach (var parameter in parameters)
                    {
                        var regular = parameter as RegularParameter;
                        // A regular parameter shows its display value and a bit parameter shows
                        // its selected bit string. Any other kind of parameter leaves the value
                        // null.
                        var value = regular != null ? regular.DisplayValue : (parameter as BitParameter)?.SelectedValue?.BitSelectionString;
                        rows.Add(blockCells.Concat(new[] { parameter.Name, parameter.Description, value, regular?.Units }).ToArray());
                    }
                }
            }

            // Only the exact selection "PDF" writes a PDF. Any other value writes an .xlsx file,
            // and neither path asks before overwriting.
            bool isPdf = radioButtonSelection == "PDF";
            string filePath = Path.Combine(directory, fileName + "." + (isPdf ? Constants.ExportTypes.PDF : Constants.ExportTypes.EXCEL));
            try
            {
                if (isPdf)
                {
                    // Returning here skips the workbook, and the catch below still covers errors
                    // from writing the PDF.
                    PdfManager.SaveTableToPdf(fileName, filePath, rows);
                    return;
                }

                using (var workbook = new XLWorkbook())
                {
                    var sheet = workbook.Worksheets.Add(CultureManager.GetLocalizedString("ExcelExport_SheetName"));
                    for (int r = 0; r < rows.Count; r++)
                    {
                        for (int c = 0; c < rows[r].Length; c++)
                        {
                            // ClosedXML cells are 1-based, so list row r and column c go to cell
                            // (r+1, c+1), which makes the header row 1, the row set in bold.
                            sheet.Cell(r + 1, c + 1).Value = rows[r][c];
                        }
                    }
                    sheet.Row(1).Style.Font.Bold = true;
                    workbook.SaveAs(filePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing is logged with the target path and shown to the user.
                RenvarelLib.Logging.EventLog.LogError("Failed to export the program to {0}. Exception: {1}", filePath, ex);
                MainWindowViewModel?.ShowNotificationPopup(NotificationPopupType.ExcelFailedToExport);
            }
        }

        /// <summary>
        /// Scan time is visible only when the drive model enables it and the project lists more
        /// than one connection limit. A missing drive model or a missing limits list gives false.
        /// </summary>
        public bool IsScanTimeVisible()
        {
            var driveModelInfo = DatabaseEngine.GetDriveModelInfo();
            var connectionLimits = Session.ProjectInfo?.Properties?.ScanTimeConnectionLimits;
            if (driveModelInfo == null || connectionLimits == null)
            {
                return false;
            }
            return driveModelInfo.IsScantimeEnabled && connectionLimits.Count() > 1;
        }
    }
}
