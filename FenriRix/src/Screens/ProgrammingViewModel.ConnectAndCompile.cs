using RenvarelLib;
using RenvarelLib.Threading;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Core;
using FenriRix.CustomControls;
using FenriRix.Enums;
using FenriRix.Models;
using FenriRix.Popups;
using FenriRix.UIHelperClasses;
using FenriRix.Utilities;
using FenriRix.Utilities.Networking;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace FenriRix.Screens
{
    using System.ComponentModel.Composition;

    public partial class ProgrammingViewModel : ScreenViewModel
    {
        #region Private Methods

        /// <summary>
        /// Trigger a connection to a drive.
        /// </summary>
        private void ConnectToDrive()
        {
            // Show connection properties dialog box if it has not been invoked yet.
            if (CommunicationSetupViewModel != null)
            {
                CommunicationSetupViewModel.Initialize();
            }

            // This is captured once, before any step below runs, and then decides every branch and
            // goes into the connection properties.
            bool projectClosed = !Session.IsProjectOpen;

            // If connecting to a drive where the project has not been opened
            if (projectClosed)
            {
                // Retrieve available database names
                Session.DatabaseNames = DatabaseEngine.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath())
                    .ToList();

                // Retrieve available platforms
                Session.PlatformCollection =
                    DatabaseEngine.GetAvailablePlatforms(Session.DatabaseNames, Directories.GetAppDriveModelsDirectoryPath());

                // Select the latest available platform
                SelectLatestPlatform();

                // This sets CompilationStatus to CompiledSuccessfully when the model loads. That
                // is what lets a closed project pass the check below without compiling any pages.
                InitializeConnectionProperties();
            }
            else
            {
                // Irrespective of selected database during the disconnect process,
                // The database assets need to be updated.
                // Update driveStateEngine settings based on selected series, Platform.
                // Update parameter engine settings based on selected series, platform
                InitializeDriveStateEngine();
                // Compile sets CompilationStatus. If it fails, the connect is refused and
                // DownloadPriorToConnect is shown.
                Compile();
            }

            if (CompilationStatus == CompilationStatus.CompiledSuccessfully)
            {
                var connectionInitializationProperties = new ConnectionInitializationProperties()
                {
                    ConnectionMethod = CommunicationSetupViewModel.ConnectionMethod,
                    SelectedComPort = CommunicationSetupViewModel.SelectedComPort,
                    BaudRate = CommunicationSetupViewModel.BaudRate,
                    DeviceAddress = CommunicationSetupViewModel.DeviceAddress,
                    Timeout = CommunicationSetupViewModel.Timeout,
                    DeviceIpAddress = NetworkAdapterInfo.GetAdapterAddress(
                        CommunicationSetupViewModel.DeviceAdapterId, false),
                    DriveIpAddress = CommunicationSetupViewModel.DriveIpAddress,
                    IsRetry = false,
                    IsProjectClosed = projectClosed,
                    DriveSeries = CommunicationSetupViewModel.DriveSeries,
                    Platform = CommunicationSetupViewModel.Platform ?? "1"
                };

                // Simulation needs an open project. With it closed, the user is notified and no
                // connection is attempted.
                if (CommunicationSetupViewModel.ConnectionMethod == ConnectionMethod.Simulation && projectClosed)
                {
                    Notify(NotificationPopupType.SimulationOnDisconnect);
                    return;
                }

                var connectResult = ConnectResult.Undefined;
                try
                {
                    connectResult = DriveStateEngine.Connect(connectionInitializationProperties, AllUsers());
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Occurs when attempting to access a protected comm port.
                    connectResult = ConnectResult.CommPortUnavailable;
                    // The port error is mapped to CommPortUnavailable, so IsConnected ends up
                    // false below and the message is shown to the user.
                    MessageBox.Show(ex.Message);
                }
                catch (IOException ex)
                {
                    // Occurs when attempting to access an unavailable comm port.
                    connectResult = ConnectResult.CommPortUnavailable;
                    MessageBox.Show(ex.Message);
                }

                IsConnected = connectResult == ConnectResult.Success;
                // NotSupported means the drive rejected the chosen platform. A lower platform the
                // drive accepts is selected and the connection is verified again.
                if (connectResult == ConnectResult.NotSupported)
                {
                    SelectSupportedConnectionPlatform();

                    IsConnected = DriveStateEngine.VerifyConnection(AllUsers(), projectClosed) == ConnectResult.Success;
                }

                // Download, simulation and monitoring only run with an open project. A closed
                // project only establishes the link.
                if (IsConnected == true && !projectClosed)
                {
                    if (CommunicationEngine.IsSimulationActive)
                    {
                        Download(DownloadOption.Simulation, true);
                        // Simulated block values are written after the simulation download.
                        WriteCurrentSimulatedValues();

                        // A pending simulation reset suppresses a single automatic start, and the
                        // flag is cleared so the next connect starts normally.
                        if (!SimulationResetInvoked)
                        {
                            SimulationStart();
                        }
                        else
                        {
                            SimulationResetInvoked = false;
                        }
                    }

                    MonitorActive = DriveStateEngine.SetMonitoringMode(false, AllUsers());

                    if (DriveStateEngine.IsDriveRunning())
                    {
                        // A drive that is already running is checked before the session is kept.
                        ConnectWhileDriveRunning();
                    }
                }
                FirePropertyChanged(nameof(MemoryUsage));
            }
            else
            {
                Notify(NotificationPopupType.DownloadPriorToConnect);
            }
        }

        private void ConnectWhileDriveRunning()
        {
            var isDriveRunning = DriveStateEngine.ConnectWhileDriveRunning();

            // If the drive-running handshake returns false, the session is dropped instead of
            // being left half connected.
            if (!isDriveRunning)
            {
                DisconnectFromDrive();
            }
        }

        /// <summary>
        /// Retrieves a strongly typed list containing the Primary and secondary users.
        /// </summary>
        /// <returns>A generic list representing a distinct set of users currently logged onto the drive</returns>
        private List<string> AllUsers()
        {
            // Union drops duplicate names. The primary user comes after the secondary users and is
            // left out if it is already among them.
            return (new List<string>(SecondaryUserNames.ToList())).Union(new List<string> { PrimaryUserName }).ToList();
        }

        /// <summary>
        /// Writes the simulation values of the drive.
        /// </summary>
        private void WriteCurrentSimulatedValues()
        {
            var shapesInUse = Pages.SelectMany(p => p.GetAllBlocks()).Distinct();

            foreach (var block in TemplateBlocks.Where(b => shapesInUse.Select(sh => sh.TemplateBlock.BlockId).Contains(b.BlockId)))
            {
                var outputPort = block.OutputPorts.FirstOrDefault();

                if (outputPort != null)
                {
                    // Logic blocks send their value unchanged. Other blocks are scaled by 100, so
                    // 12.34 is sent as 1234. Convert.ToInt32 rounds halves to even and throws on
                    // values outside the int range.
                    var value = block.IsLogicBlock ? Convert.ToInt32(block.SimulatedValue) : Convert.ToInt32(block.SimulatedValue * 100);
                    CommunicationEngine.SetSimulatedValue(outputPort.Value, value);
                }
            }
        }

        /// <summary>
        /// Initializes the DriveState Engine with the selected drive model.
        /// </summary>
        private void InitializeDriveStateEngine()
        {
            var driveModelInfo = DatabaseEngine.GetDriveModelInfo();
            var statusParameters = new Dictionary<string, IParameter>();
            foreach (var parameterName in DatabaseEngine.GetStatusParameterNames())
            {
                // A status entry whose value parses as an integer is a raw register number. Any
                // other value is a parameter name looked up in the parameter library.
                if (int.TryParse(parameterName.Value, out var registerNumber))
                {
                    // the parameter represents a register number so create a regular parameter without pulling it from the library
                    statusParameters.Add(parameterName.Key, new RegularParameter { RegisterNumber = registerNumber });
                }
                else
                {
                    statusParameters.Add(parameterName.Key, ParameterEngine.GetParameterInfo(parameterName.Value));
                }
            }
            DriveStateEngine.Initialize(driveModelInfo, statusParameters);
        }

        /// <summary>
        /// Selects the latest platform, based on the selected drive series.
        /// </summary>
        private void SelectLatestPlatform()
        {
            // Select the latest available platform, compared as numbers so that "10" is above "9"
            Session.PlatformCollection.TryGetValue(CommunicationSetupViewModel.DriveSeries, out var driveSeriesPlatformCollection);
            CommunicationSetupViewModel.Platform = driveSeriesPlatformCollection?.OrderByDescending(s => Convert.ToInt32(s)).FirstOrDefault() ?? CommunicationSetupViewModel.Platform;
        }

        /// <summary>
        /// Select the highest referencable connection platform, based on the drive's platform.
        /// </summary>
        private void SelectSupportedConnectionPlatform()
        {
            var drivePlatform = DriveStateEngine.RetrieveDwezPlatformFromDrive();
            var model = DriveStateEngine.GetDriveModel();
            var prevPlatform = CommunicationSetupViewModel.Platform;

            // Select the highest available platform that does not exceed that of the drive.
            // List is retrieved from session, allowing the user to select newly added platforms.
            Session.PlatformCollection.TryGetValue(CommunicationSetupViewModel.DriveSeries,
                out var driveSeriesPlatforms);

            // Platforms are parsed to int so that "10" sorts above "9". A non-numeric platform
            // string makes Convert.ToInt32 throw a FormatException.
            var orderedPlatforms = driveSeriesPlatforms?.Select(s => Convert.ToInt32(s)).OrderByDescending(s => s).ToList();

            // Only the first value no greater than the drive's platform is taken, which is the
            // highest one because the list is sorted descending.
            int? calculatedPlatform = orderedPlatforms?.FirstOrDefault(a => a <= drivePlatform);

            // Example: platforms "3","5","7" with a drive at 6 give 5. A drive at 2 has no match,
            // so FirstOrDefault returns 0 and the previous platform is kept. A missing series
            // collection gives null and also keeps it. In both cases the model's DwezPlatform
            // becomes 0.
            CommunicationSetupViewModel.Platform = calculatedPlatform > 0 && calculatedPlatform.HasValue ? calculatedPlatform.ToString() : prevPlatform;
            model.DwezPlatform = calculatedPlatform.GetValueOrDefault();

            DriveStateEngine.UpdateDriveStateModel(model);
        }

        /// <summary>
        /// Initialized the necessary components for a frequency downcht drive connection.
        /// </summary>
        private void InitializeConnectionProperties()
        {
            CommunicationSetupViewModel.Initialize();
            // The parameter engine and drive state engine are only set up if the database loads
            // for the chosen series and platform. Either failure leaves CompilationStatus
            // unchanged and shows the same notification.
            if (DatabaseEngine.Initialize(Directories.GetAppDriveModelsDirectoryPath(), CommunicationSetupViewModel.DriveSeries, CommunicationSetupViewModel.Platform))
            {
                var driveModelInfo = DatabaseEngine.GetDriveModelInfo();
                // Initialize the parameter engine with the selected drive model's parameters.
                if (ParameterEngine.Initialize(DatabaseEngine.GetDriveModelDirectory(), driveModelInfo?.ParameterDllName))
                {
                    // Initialize the drive state engine with the selected drive model's info.
                    var statusParameters = new Dictionary<string, IParameter>();

                    foreach (var parameterName in DatabaseEngine.GetStatusParameterNames())
                    {
                        if (int.TryParse(parameterName.Value, out var registerNumber))
                        {
                            // the parameter represents a register number so create a regular parameter without pulling it from the library
                            statusParameters.Add(parameterName.Key, new RegularParameter { RegisterNumber = registerNumber });
                        }
                        else
                        {
                            statusParameters.Add(parameterName.Key, ParameterEngine.GetParameterInfo(parameterName.Value));
                        }
                    }

                    DriveStateEngine.Initialize(driveModelInfo, statusParameters);

                    CompilationStatus = CompilationStatus.CompiledSuccessfully;
                }
                else
                {
                    Notify(NotificationPopupType.DriveModelInitializationFailure);
                }
            }
            else
            {
                Notify(NotificationPopupType.DriveModelInitializationFailure);
            }
        }

        private string GetDllName(DriveModel driveModelInfo)
        {
            var connectionMethodInfo = driveModelInfo.ConnectionMethods.FirstOrDefault(cm => cm.ConnectionMethod == CommunicationSetupViewModel.ConnectionMethod);
            // The simulation parameter library is used only when the configured connection method
            // is Simulation. If no entry matches, the regular library is used.
            if (connectionMethodInfo?.ConnectionMethod == ConnectionMethod.Simulation)
                return driveModelInfo.ParameterSimulationDllName;
            else
                return driveModelInfo.ParameterDllName;
        }

        /// <summary>
        /// Attempts to reverify a connection to the drive, if the connection was not initially
        /// valid.
        /// </summary>
        private void ReverifyConnectionToDrive()
        {
            var connectionInitializationProperties = new ConnectionInitializationProperties()
            {
                ConnectionMethod = CommunicationSetupViewModel.ConnectionMethod,
                SelectedComPort = CommunicationSetupViewModel.SelectedComPort,
                BaudRate = CommunicationSetupViewModel.BaudRate,
                DeviceAddress = CommunicationSetupViewModel.DeviceAddress,
                Timeout = CommunicationSetupViewModel.Timeout,
                DeviceIpAddress = NetworkAdapterInfo.GetAdapterAddress(
                        CommunicationSetupViewModel.DeviceAdapterId, false),
                DriveIpAddress = CommunicationSetupViewModel.DriveIpAddress,
                IsRetry = true,
                IsProjectClosed = false
            };

            IsConnected = DriveStateEngine.Connect(connectionInitializationProperties, AllUsers()) == ConnectResult.Success;

            if (IsConnected)
            {
                // On a retry, the simulation restarts only if it was on before.
                if (CommunicationEngine.IsSimulationActive && SimulationStatus == SimulationStatus.On)
                {
                    SimulationStart();
                }
                MonitorActive = DriveStateEngine.SetMonitoringMode(false, AllUsers());
            }

            FirePropertyChanged(nameof(MemoryUsage));
        }

        /// <summary>
        /// Trigger a disconnection from a drive.
        /// </summary>
        private void DisconnectFromDrive()
        {
            // Disconnect returns true on success, so a successful disconnect clears IsConnected
            // and monitoring follows it.
            IsConnected = !DriveStateEngine.Disconnect();
            MonitorActive = IsConnected;
        }

        /// <summary>
        /// Performs the compilation of the connections on each page.
        /// </summary>
        private void Compile()
        {
            // Remove any existing compilation errors
            CompilationErrors.Clear();

            // Remove any existing print
            OutputConsole.Clear();

            var blockGroups = new List<BlockGroup>();


            foreach (PageBase page in Pages)
            {
                // Subroutine pages that no block calls are left out of compilation and are not
                // checked for errors.
                if (page is SubroutinePage && !IsSubroutineInUse((SubroutinePage)page))
                    continue;

                //Telerik has == order of blocks depending on how they are viewed 'while building'
                var blocks = page.GraphSource.InternalItems.OfType<BlockModel>().ToList();
                var blockLinks = page.GraphSource.InternalLinks
                    .OrderBy(l => l.Target.Position.Y)
                    .ThenBy(l => l.Target.Position.X); //This is leftover from old solution.  ALL Blocks DO have default parameters!
                // Distinct makes each template block's parameters update once per page, however
                // many instances it has.
                foreach (var block in blocks.Select(b => b.TemplateBlock).Distinct())
                {
                    UpdateTemplateBlockParameters(block);
                }

                // Each page goes in as its own group, tagged with its ID and whether it is a
                // subroutine.
                blockGroups.Add(new BlockGroup(page.ID, page is SubroutinePage, blocks, blockLinks));
            }

            // Pre-compile pages for errors
            OutputConsole.Print(CultureManager.GetLocalizedString("Compile_PreCompile"));
            // Pre-compilation errors stop compilation before any connections are built.
            var compilationErrors = CompilationEngine.PreCompile(blockGroups).ToList();

            CompilationResult compResult;

            // If no errors, compile connections => if no issues with their connector compilations,
            if (!compilationErrors.Any())
            {
                compResult = CompilationEngine.CompileConnections(blockGroups, MaxAllowedConnections, SelectedScanTime);
                if (compResult.Successful == true)
                {
                    // if connector compilation was good
                    NumConnections = compResult.CompiledConnectors.Count() / 2;

                    CompilationStatus = CompilationStatus.CompiledSuccessfully;
                    OutputConsole.Print(CultureManager.GetLocalizedString("Compile_Success"));
                    ConsoleExpanded = true;
                    ConsoleSelectedTabIndex = 0;

                    // The console is enlarged to at least 200 so the success message is visible,
                    // and a taller console is left as it is.
                    if (ConsoleHeight.Value < 200)
                    {
                        ConsoleHeight = new GridLength(200);
                    }
                }
                else
                {
                    // Will happen because of recursion limit
                    if (compResult.CompiledConnectors != null)
                    {
                        NumConnections = compResult.CompiledConnectors.Count() / 2;
                    }

                    var compilationErrorMessage = GetCompliationErrorMessage(compResult.CompilationErrorType);

                    CompilationStatus = CompilationStatus.CompiledWithErrors;
                    OutputConsole.Print(string.Format("{0} {1}", CultureManager.GetLocalizedString("Compile_Failed"), compilationErrorMessage));
                    ConsoleExpanded = true;
                    ConsoleSelectedTabIndex = 0;
                    // On failure the method returns before saving, so the previous compilation
                    // data stays in the drive state engine.
                    return;
                }
            }
            else
            {
                CompilationStatus = CompilationStatus.CompiledWithErrors;
                OutputConsole.Print(string.Format(CultureManager.GetLocalizedString("Compile_PreCompile_Error"), compilationErrors.Count));
                AddCompilationErrors(compilationErrors);
                ConsoleExpanded = true;
                // Tab 1 lists the individual pre-compile errors, while tab 0 is the output
                // console.
                ConsoleSelectedTabIndex = 1;
                return;
            }

            // Gather all the parameters in use, those without an input port are considered default
            var parametersInUse = Pages.SelectMany(p => p.GraphSource.InternalItems.OfType<BlockModel>()).SelectMany(b => b.TemplateBlock.Parameters.OfType<RegularParameter>()).Distinct(new ParameterEqualityComparer());

            //Get a list of all analog outputs
            IEnumerable<IAnalogOutput> analogOuputs = DatabaseEngine.GetAnalogOutputs().Where(a => IsAnalogOutputInUse(a.SelectValueString));

            //Remove parameters that are covered by analog outputs
            var parametersToIgnore = DatabaseEngine.GetAnalogOutputParameterRelationships().Where(a => analogOuputs.Any(ao => ao.ParameterId == a.AnalogOutputParameterId) == false);
            // A parameter is kept unless it belongs to an analog output relationship whose output
            // is not in use. Parameters driven by an analog output that is in use are always kept.
            parametersInUse = parametersInUse.Where(r => parametersToIgnore.Any(p => p.ParameterId == r.Name || p.AnalogOutputParameterId == r.Name) == false || analogOuputs.Any(ao => ao.ParameterId == r.Name)); ;

            // Save compilation data, maintain as is if unsuccessful.
            OutputConsole.Print(CultureManager.GetLocalizedString("Compile_Saving"));
            // This is reached only after a successful compilation.
            DriveStateEngine.SaveCompilationData(compResult, parametersInUse);
            OutputConsole.Print(CultureManager.GetLocalizedString("Compile_Complete"));
            FirePropertyChanged(nameof(MemoryUsage));
        }
        #endregion
    }
}
