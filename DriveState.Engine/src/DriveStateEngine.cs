/*
 * Keeps a link to a drive device through an injected communication engine: it connects and
 * verifies the product, downloads compiled parameters and connection registers, and polls live
 * monitor values on a background thread. Initialize starts a loop that every 100 ms acts on the
 * shared driveState field, which public calls such as Connect, Disconnect and SetMonitoringMode
 * set from the caller's thread. Long operations either set the state to Download, which the loop
 * ignores, or raise _downloadInProgress, which makes the Idle and Monitoring branches skip their
 * drive reads. Named entries in StatusRegisters locate special drive registers, and compiled data
 * stored by SaveCompilationData feeds the download, the checksum comparison and the live-data
 * display. Connect relies on the status registers given to Initialize, and Deinitialize stops the
 * loop.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RenvarelLib.Events;
using RenvarelLib.Logging;
using FenriRix.Base;
using FenriRix.Base.CustomExceptions;
using FenriRix.Base.Enums;
using FenriRix.Base.Serialize;
using FenriRix.Enums;
using FenriRix.UIHelperClasses;

#endregion

namespace DriveState.Engine
{
    // Inside this namespace the name DriveState would mean the namespace, not the state enum.
    using DriveState = FenriRix.Base.DriveState;

    public class DriveStateEngine : IDriveStateEngine
    {
        /// <summary>
        /// Size of the compiled checksum buffer in bytes. ExportDownloadParameters stores it as
        /// eight big-endian 16-bit registers, while DriveModel.ChecksumLength decides how many of
        /// these bytes are compared with and written to the drive.
        /// </summary>
        private const int CHECK_SUM_BYTES = 16;
        /// <summary>
        /// Tick of the state machine loop in milliseconds. WaitOne on the stop handle waits this
        /// long, so a stop request is seen after the current branch finishes and within one tick.
        /// </summary>
        private const int STATE_MACHINE_INTERVAL = 100;

        private bool _MonitoringModeEnabled;
        /// <summary>
        /// Manual-reset stop signal for the loop thread. It stays signalled until Initialize resets
        /// it, so the loop's WaitOne returns true and ends the loop. It is also the lock that keeps
        /// Initialize and Deinitialize from starting and joining the thread at the same time.
        /// </summary>
        private readonly EventWaitHandle stop = new EventWaitHandle(false, EventResetMode.ManualReset);

        private Thread stateMachineThread;

        /// <summary>
        /// True for the whole of Download. While it is set, the Idle and Monitoring branches skip
        /// drive reads and SuppressNotifications reports true.
        /// </summary>
        private bool _downloadInProgress;

        /// <summary>
        /// Set only while WriteEnterCommand runs its attempts, so SuppressNotifications also covers
        /// the drive's pauses after an enter command.
        /// </summary>
        private bool _writeEnterCommandInProgress;

        /// <summary>
        /// Filled in by MEF composition through the Import attributes. Every drive read and write
        /// goes through CommunicationEngine and every register lookup by name through
        /// ParameterEngine, so both must be composed before any public method runs.
        /// </summary>
        [Import] private IParameterEngine ParameterEngine { get; set; }
        [Import] private ICommunicationEngine CommunicationEngine { get; set; }
        [Import] private IOutputConsole OutputConsole { get; set; }

        /// <summary>
        /// Current state, read by the background loop on every tick and written both by that loop
        /// and by caller threads without a lock. The Monitoring branch re-checks it after drive
        /// reads, because those reads can change it.
        /// </summary>
        private DriveState driveState { get; set; }
        /// <summary>
        /// State seen on the previous tick. The Idle branch uses it to clear live data once after
        /// leaving Monitoring.
        /// </summary>
        private DriveState previousDriveState { get; set; }

        /// <summary>
        /// The setter raises MonitoringModeEnabledChanged on every assignment, including one that
        /// repeats the current value. Once this is false, the Monitoring branch falls back to Idle
        /// on its next tick.
        /// </summary>
        private bool MonitoringModeEnabled
        {
            get => _MonitoringModeEnabled;
            set
            {
                _MonitoringModeEnabled = value;
                EventHelper.FireEvent(this, MonitoringModeEnabledChanged, value);
            }
        }

        private DriveModel DriveModel { get; set; }

        /// <summary>
        /// Special drive registers keyed by short names such as SWID, CHKSUM, PRODCODE, DWEZEN or
        /// CONn. The indexer throws KeyNotFoundException for an absent key, so methods that treat a
        /// register as optional test ContainsKey first.
        /// </summary>
        private Dictionary<string, IParameter> StatusRegisters { get; set; } = new Dictionary<string, IParameter>();

        /// <summary>
        /// Stays -1 until VerifyConnection finds how many CONn registers the connected drive
        /// answers.
        /// </summary>
        private int NoOfSupportedConnections { get; set; } = -1;

        /// <summary>
        /// While true, a download that does not overwrite the program first requires the drive's
        /// checksum to match. VerifyConnection sets it and a successful download clears it.
        /// </summary>
        private bool IsFirstDownloadForConnection { get; set; } = true;

        private List<CompiledConnector> ConnectionParameters { get; set; } = new List<CompiledConnector>();

        private List<IParameter> RelatedParameters { get; set; } = new List<IParameter>();

        /// <summary>
        /// Maps each compiled link to the CONMONn status register whose value is shown as its live
        /// percentage. SaveCompilationData rebuilds it, and the Monitoring branch writes LiveData
        /// through its keys.
        /// </summary>
        private Dictionary<IBlockLink, IParameter> LiveDataMonitor { get; set; } =
            new Dictionary<IBlockLink, IParameter>();

        /// <summary>
        /// Register ranges covering the LiveDataMonitor registers. They are built when monitoring
        /// starts so that each tick can read them with block reads.
        /// </summary>
        private List<RegisterGroup> MonitoringRegisterGroups { get; set; } = new List<RegisterGroup>();

        /// <summary>
        /// Register name from the last compilation, which ExportDownloadParameters saves with the
        /// value 0. It is null when none was given.
        /// </summary>
        private string NextAvailableRegister { get; set; }
        private DownloadParameters LoadedDownloadParameters { get; set; }
        private byte[] CompiledCheckSum { get; set; }
        private DateTime LastCompileTime { get; set; }
        private int SoftwareId { get; set; }
        private uint UserId { get; set; }
        private ushort ScanTime { get; set; }
        private string ProductCode { get; set; }
        private int Platform { get; set; }

        /// <summary>
        /// True while a download or an enter command is running, so listeners can hold back popups
        /// caused by the drive's transient state.
        /// </summary>
        public bool SuppressNotifications => _writeEnterCommandInProgress || _downloadInProgress;

        public event EventHandler<bool> IsConnectedChanged;
        public event EventHandler<NotificationPopupType> NotificationPopupEvent;
        public event EventHandler<NotificationPopupEventArgs> CustomNotificationPopupEvent;
        public event EventHandler<bool> MonitoringModeEnabledChanged;
        public event EventHandler<double> CpuLoadUpdated;
        public event EventHandler<double> DownloadProgressChanged;
        public event EventHandler<DownloadStage> DownloadDescriptionChanged;
        public event EventHandler ConnectionLostEvent;
        public event EventHandler ConnectionOpenFailedEvent;
        public event EventHandler DifferentProgramDetectedEvent;
        public event EventHandler DifferentProgramDetectedForMonitoringEvent;
        public event EventHandler DifferentRelatedParametersDetectedEvent;
        public event EventHandler DwezIsDisabledEvent;

        public DriveStateEngine()
        {
            //Empty
        }

        /// <summary>
        /// Stores the model and status registers, resets every compiled and drive-derived value,
        /// then starts the loop thread if none is running. The checksum becomes 16 zero bytes and
        /// the compile time becomes now, so an export made before any compilation still has a
        /// timestamp. Calling this again keeps a thread that is already running.
        /// </summary>
        public void Initialize(DriveModel driveModel, Dictionary<string, IParameter> statusRegisters)
        {
            DriveModel = driveModel;
            StatusRegisters = statusRegisters;

            ConnectionParameters = new List<CompiledConnector>();
            RelatedParameters = new List<IParameter>();
            LiveDataMonitor = new Dictionary<IBlockLink, IParameter>();
            CompiledCheckSum = new byte[CHECK_SUM_BYTES];
            ProductCode = null;
            Platform = 0;
            LastCompileTime = DateTime.Now;
            LoadedDownloadParameters = null;

            //Init State Machine Thread
            lock (stop)
            {
                if (stateMachineThread == null)
                {
                    // The handle is reset before the thread starts because a previous Deinitialize
                    // left it signalled. Without the reset, the new loop would end on its first
                    // wait.
                    stop.Reset();
                    stateMachineThread = new Thread(RunStateMachine);
                    stateMachineThread.Start();
                }
            }
        }

        /// <summary>
        /// Clears connection state and stops the loop. With completeReset false, the drive model
        /// and status registers are kept, which Disconnect relies on. The compiled checksum, user
        /// id, software id and scan time are kept in both cases.
        /// </summary>
        public void Deinitialize(bool completeReset = true)
        {
            if (completeReset)
            {
                DriveModel = new DriveModel();
                StatusRegisters = new Dictionary<string, IParameter>();
            }

            RelatedParameters = new List<IParameter>();
            ConnectionParameters = new List<CompiledConnector>();
            LiveDataMonitor = new Dictionary<IBlockLink, IParameter>();
            ProductCode = null;
            Platform = 0;

            //Terminate State Machine Thread
            lock (stop)
            {
                // The handle is set before Join so the loop leaves its wait and ends. This must
                // not run on the loop thread itself, since a thread joining itself never returns.
                stop.Set();
                if (stateMachineThread != null)
                {
                    stateMachineThread.Join();
                    stateMachineThread = null;
                }
            }
        }

        public void Notify(NotificationPopupType type)
        {
            NotificationPopupEvent?.Invoke(this, type);
        }

        public void Notify(NotificationPopupEventArgs e)
        {
            CustomNotificationPopupEvent?.Invoke(this, e);
        }

        private void NotifyConnectionLost()
        {
            ConnectionLostEvent?.Invoke(this, null);
        }

        public void SetDriveStateOffline()
        {
            driveState = DriveState.Offline;
        }

        /// <summary>
        /// Body of the background thread: every 100 ms until stop is set, it acts on the current
        /// driveState. Offline only reports a connection the communication engine already has. Idle
        /// checks that the drive is still alive, and Monitoring also reads live values. Download
        /// does nothing, so other threads can use the device undisturbed. Each branch records
        /// previousDriveState for the next tick.
        /// </summary>
        private void RunStateMachine()
        {
            while (!stop.WaitOne(STATE_MACHINE_INTERVAL)) //Continue until state machine is terminated
                switch (driveState)
                {
                    case DriveState.Offline: //Offline
                        // GetIsConnected is queried twice, so the value raised is the one from the
                        // second call. The event repeats on every tick while the engine stays
                        // connected.
                        if (CommunicationEngine.GetIsConnected())
                            EventHelper.FireEvent(this, IsConnectedChanged, CommunicationEngine.GetIsConnected());
                        previousDriveState = DriveState.Offline;
                        break;
                    case DriveState.Idle: //Idle
                        // Clears stale percentages once, on the first Idle tick after monitoring.
                        if (previousDriveState == DriveState.Monitoring)
                            ClearLiveDataMonitor();
                        if (!_downloadInProgress)
                            MonitorConnectionStatus(DriveState.Idle);
                        previousDriveState = DriveState.Idle;
                        break;
                    case DriveState.Monitoring: //Monitoring

                        // When monitoring was turned off elsewhere, for example by a read failure
                        // or a count mismatch, the loop returns to Idle on this tick.
                        if (!MonitoringModeEnabled)
                        {
                            driveState = DriveState.Idle;
                            break;
                        }

                        if (!_downloadInProgress)
                        {
                            // This call may set the state to Offline when the drive stops
                            // responding, which is why the state is checked again before values
                            // are read.
                            MonitorConnectionStatus(DriveState.Monitoring);
                            if (driveState == DriveState.Monitoring)
                            {
                                var allRegValues = new int[0];
                                // Groups are read in ascending register order and their values
                                // concatenated, so index i lines up with the i-th LiveDataMonitor
                                // entry sorted by register number. A failed group read sets the
                                // state to Offline inside ReadLiveMonitoringRegisterGroupData but
                                // still returns a zero-filled array.
                                foreach (var group in MonitoringRegisterGroups)
                                {
                                    var values = ReadLiveMonitoringRegisterGroupData(group);
                                    if (values.Length != 0)
                                        allRegValues = allRegValues.Concat(values).ToArray();
                                }

                                if (allRegValues.Length != 0)
                                {
                                    var liveDataMonitor =
                                        LiveDataMonitor.OrderBy(l => l.Value.RegisterNumber).ToArray();

                                    // Values are shown only when every monitored link got exactly
                                    // one value. Each raw value is in hundredths of a percent:
                                    // 1234 becomes "12.34%". The invariant culture keeps the
                                    // decimal point independent of the user's locale. The loop
                                    // stops as soon as another thread leaves Monitoring.
                                    if (allRegValues.Length == liveDataMonitor.Length)
                                    {
                                        for (var i = 0; i < liveDataMonitor.Length; i++)
                                        {
                                            if (driveState != DriveState.Monitoring) break;

                                            liveDataMonitor[i].Key.LiveData =
                                                (allRegValues[i] / 100.0)
                                                .ToString("F2", CultureInfo.InvariantCulture) + "%";
                                        }
                                    }
                                    else if (driveState != DriveState.Offline)
                                    {
                                        //This is to prevent notifying monitoring fault, when user clicks On/Off really quickly
                                        Notify(NotificationPopupType.CommunicationMonitoringFault);
                                        // Disabling monitoring makes the next tick fall back to
                                        // Idle, so the fault popup is raised once rather than
                                        // every 100 ms. After a failed group read the state is
                                        // already Offline, which skips this branch.
                                        MonitoringModeEnabled = false;
                                        break;
                                    }
                                }
                            }
                        }

                        previousDriveState = DriveState.Monitoring;

                        break;
                    case DriveState.Download:
                        //Do nothing
                        break;
                }
        }

        #region State Machine Methods

        /// <summary>
        /// Opens the link to the drive, then verifies it. A first attempt parks the loop in
        /// Download, initializes communication and opens the connection, returning to Offline with
        /// a specific result on each failure. A retry (IsRetry) skips straight to verification on
        /// the existing link. With the project closed, the product must match the current model
        /// before VerifyConnection runs, and VerifyConnection then skips the DWEZ and monitoring
        /// setup.
        /// </summary>
        public ConnectResult Connect(ConnectionInitializationProperties connectionProperties, List<string> allUsers)
        {
            if (!connectionProperties.IsRetry)
            {
                // The Download state keeps the background loop away from the drive while
                // communication is being set up.
                driveState = DriveState.Download;

                //Enable communication
                var enableCommResult = CommunicationEngine.Initialize(connectionProperties);
                if (enableCommResult == CommunicationInitializeResult.WiFiNotYetInitialized)
                {
                    Notify(NotificationPopupType.WiFiNotYetInitialized);
                    driveState = DriveState.Offline;
                    return ConnectResult.WiFiNotInitialized;
                }

                if (enableCommResult == CommunicationInitializeResult.WiFiConnectFail)
                {
                    driveState = DriveState.Offline;
                    return ConnectResult.WiFiConnectFail;
                }
                
                if (enableCommResult == CommunicationInitializeResult.ConnectionMethodValidationFailed)
                {
                    driveState = DriveState.Offline;
                    return ConnectResult.ConnectionMethodValidationFailed;
                }
                
                //Wait until connection is enabled (otherwise an error might be thrown)
                if (connectionProperties.ConnectionMethod != ConnectionMethod.LocalSimulator)
                    Thread.Sleep(3000); //Sleep some time

                //Open connection to drive device (through OS driver settings); a failed
                //communication initialization opens none
                if (enableCommResult == CommunicationInitializeResult.Error || !CommunicationEngine.Connect(new ConnectionInfo(
                    connectionProperties.DriveIpAddress,
                    connectionProperties.DeviceAddress,
                    connectionProperties.Timeout)))
                {
                    //Don't notify connection lost as it is not a pre-established connection
                    ConnectionOpenFailedEvent?.Invoke(this, null);
                    driveState = DriveState.Offline;
                    return ConnectResult.OpenCommunicationFailed;
                }
            }
            // CheckProductSupport reloads the product code and platform from the drive, and
            // returns true under simulation without reading anything.
            if (connectionProperties.IsProjectClosed && !CheckProductSupport())
            {
                return ConnectResult.ConnectionMethodValidationFailed;
            }

            return VerifyConnection(allUsers, connectionProperties.IsProjectClosed);
        }

        /// <summary>
        /// Checks that the drive answers (its CPU load register can be read) and that its product
        /// code and platform fit the current model. Unless connecting without a project, it also
        /// requires DWEZ to be enabled, then turns monitoring on and leaves the state Idle. Each
        /// failure disconnects or raises its own event. A disabled DWEZ returns without
        /// disconnecting and leaves driveState as it was.
        /// </summary>
        public ConnectResult VerifyConnection(List<string> allUsers, bool connectWithoutProject = false)
        {
            if (!CheckDriveConnection())
            {
                CommunicationEngine.Disconnect();
                ConnectionOpenFailedEvent?.Invoke(this, null);
                driveState = DriveState.Offline;
                return ConnectResult.OpenCommunicationFailed;
            }

            if (!CheckProductSupport())
            {
                // Popups are chosen in priority order: no model, a different product code, a model
                // that needs a newer platform (only with a project open), a model that carries a
                // database name; otherwise a plain open failure is raised.
                if (DriveModel == null)
                {
                    ConnectionOpenFailedEvent?.Invoke(this, null);
                }
                else if (DriveModel.ProductCode != ProductCode)
                {
                    Notify(NotificationPopupType.DifferentProductDetected);
                }
                else if (DriveModel.DwezPlatform > Platform && !connectWithoutProject)
                {
                    Notify(NotificationPopupType.DifferentPlatformMajor);
                }
                else if (DriveModel.DatabaseName != null)
                {
                    Notify(NotificationPopupType.DriveModelMissing);
                }
                else
                {
                    ConnectionOpenFailedEvent?.Invoke(this, null);
                }
                CommunicationEngine.Disconnect();
                driveState = DriveState.Offline;
                return ConnectResult.IncompatibleProduct;
            }

            if (!connectWithoutProject)
            {
                //Enable DWEZ
                var dwezEnabled = GetDwezEnabled();

                // Under simulation the DWEZ enable value is written instead of only read, so a
                // simulated drive is always enabled before the check.
                if (CommunicationEngine.IsSimulationActive)
                    dwezEnabled = EnableDwez();

                if (!dwezEnabled)
                {
                    DwezIsDisabledEvent?.Invoke(this, null);
                    return ConnectResult.EnableDwezFailed;
                }

                // Passing downloadComplete as true makes SetMonitoringMode wait 2 s on a real
                // drive. It also enables monitoring even when related parameters differ, as long
                // as the checksum and the licensed user match.
                SetMonitoringMode(true, allUsers);

                // Probes the CONn registers to find how many connections the drive supports.
                NoOfSupportedConnections = GetNoOfSupportedConnections();
                IsFirstDownloadForConnection = true; //This is used only when its a new connection.
                driveState = DriveState.Idle;
            }
            else
            {
                driveState = DriveState.Idle;
            }

            return ConnectResult.VerifyConnectionSucceded;
        }

        public DriveModel GetDriveModel()
        {
            return DriveModel;
        }

        public int GetDrivePlatform()
        {
            return Platform;
        }

        /// <summary>
        /// Returns 1 when the drive has no DWEZPLTFRM register, and -1 when the parameter engine
        /// maps that register to no monitor register. Otherwise it returns the value read, which is
        /// 0 after a timed-out read.
        /// </summary>
        public int RetrieveDwezPlatformFromDrive()
        {
            var dwezPlatform = 1; // if 'DwezPlatform' register is not available, we return platform 1
            if (StatusRegisters.ContainsKey("DWEZPLTFRM"))
                try
                {
                    ReadLiveMonitorParameterValue(StatusRegisters["DWEZPLTFRM"], out dwezPlatform);
                }
                catch (ConnectionTimeoutException timeoutException)
                {
                    return 0; //If we timeout, we return platform 0
                }
            return dwezPlatform;
        }

        /// <summary>
        /// Parks the loop in Download, then treats the link as closed when the engine reports a
        /// disconnect or, failing that, when the drive no longer answers. On success, live data is
        /// cleared and Deinitialize(false) stops the loop while keeping the model. On failure the
        /// earlier state is restored so polling resumes.
        /// </summary>
        public bool Disconnect()
        {
            var savedState = driveState;
            driveState = DriveState.Download; //Block any further state transitions
            var result = CommunicationEngine.Disconnect() || !CheckDriveConnection();
            if (result)
            {
                driveState = DriveState.Offline;
                MonitoringModeEnabled = false;
                ClearLiveDataMonitor();
                Deinitialize(false);
            }
            else
            {
                driveState = savedState;
            }

            return result;
        }

        /// <summary>
        /// Runs the download with _downloadInProgress raised. The finally block clears it on every
        /// exit, exceptions included, so the Idle and Monitoring branches resume their checks.
        /// </summary>
        public DownloadResult Download(DownloadOption option, bool overwriteProgram)
        {
            _downloadInProgress = true;
            try
            {
                return DownloadInternal(option, overwriteProgram);
            }
            finally
            {
                _downloadInProgress = false;
            }
        }

        /// <summary>
        /// Re-enables monitoring and returns to Idle. The Idle branch never starts polling live
        /// values by itself, so Monitoring is only entered again through SetMonitoringMode.
        /// </summary>
        public void AbortDownload()
        {
            Notify(NotificationPopupType.DownloadAborted);
            MonitoringModeEnabled = true;
            driveState = DriveState.Idle;
        }

        #endregion

        #region Convenience Methods

        /// <summary>
        /// Divides the raw CPU load register value by 10000, so 2500 gives 0.25. Outside Idle and
        /// Monitoring, and after errors other than timeouts, CpuLoadUpdated is raised with 0. A
        /// timeout returns 0 without raising the event. The loop calls this on every tick through
        /// MonitorConnectionStatus, so listeners get regular updates.
        /// </summary>
        public double GetCpuLoad()
        {
            if (driveState == DriveState.Idle || driveState == DriveState.Monitoring)
                try
                {
                    var cpuLoad = ReadCpuLoad() / 10000.0;
                    EventHelper.FireEvent(this, CpuLoadUpdated, cpuLoad);
                    return cpuLoad;
                }
                catch (ConnectionTimeoutException timeoutException)
                {
                    return 0.0;
                }
                catch (Exception e)
                {
                    EventLog.LogError("Failed to read cpu load on drive. Exception:{0}", e);
                }

            EventHelper.FireEvent(this, CpuLoadUpdated, 0.0);
            return 0.0;
        }

        public decimal GetNoOfConnectionParameters()
        {
            return ConnectionParameters?.Count ?? 0;
        }

        public decimal GetMaxSupportedConnections()
        {
            return NoOfSupportedConnections;
        }

        /// <summary>
        /// Appends to the current list instead of replacing it. SaveCompilationData and
        /// Deinitialize are where the list is replaced.
        /// </summary>
        public void SetConnectionParameters(IEnumerable<CompiledConnector> compiledConnections)
        {
            ConnectionParameters.AddRange(compiledConnections);
        }

        public void SetRelatedParameters(IEnumerable<ParameterInfo> relatedParameters)
        {
            RelatedParameters.AddRange(relatedParameters);
        }

        /// <summary>
        /// Replaces all compiled data at once and rebuilds LiveDataMonitor. Each compiled
        /// connection and temp-register connection is keyed by its link and paired with the status
        /// register named CONMON plus its source connection number, so connection 7 pairs with
        /// CONMON7. When no such register exists the pair holds null, and a link that appears twice
        /// makes Dictionary.Add throw. The compile time is stamped for export.
        /// </summary>
        public void SaveCompilationData(CompilationResult compiledResult, IEnumerable<IParameter> relatedParameters)
        {
            ConnectionParameters = compiledResult.CompiledConnectors.ToList();
            CompiledCheckSum = compiledResult.CheckSum;
            NextAvailableRegister = compiledResult.NextAvailableRegister;
            RelatedParameters = relatedParameters.ToList();

            LiveDataMonitor = new Dictionary<IBlockLink, IParameter>();
            var monitorParametersList = StatusRegisters
                .Where(s => Regex.IsMatch(s.Key, @"CONMON[0-9]+")).ToList();
            foreach (var compiledConnection in compiledResult.CompiledConnections)
                LiveDataMonitor.Add(compiledConnection.Link, monitorParametersList
                    .FirstOrDefault(m => m.Key == "CONMON" + compiledConnection.SourceConnector.ConnectionNumber)
                    .Value);
            foreach (var tempRegisterConnection in compiledResult.TempRegisterConnections)
                LiveDataMonitor.Add(tempRegisterConnection.Link, monitorParametersList
                    .FirstOrDefault(m => m.Key == "CONMON" + tempRegisterConnection.SourceConnector.ConnectionNumber)
                    .Value);

            LastCompileTime = DateTime.Now;
        }

        public void SetSoftwareId(int softwareId)
        {
            SoftwareId = softwareId;
        }

        /// <summary>
        /// Reads SWID straight from the drive instead of returning the stored SoftwareId. A
        /// timed-out read returns 0.
        /// </summary>
        public int GetSoftwareId()
        {
            ReadLiveRegisterValue(StatusRegisters["SWID"].RegisterNumber, true, out var swId, false);
            return swId;
        }

        public void SetUserId(uint userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Builds the licence string from USERID padded to at least three digits and CUSTNO padded
        /// to at least five, so 123 and 456 give "12300456". Returns null when either register is
        /// absent. This reverses the split that ExportDownloadParameters and WriteUserIdAndCustNo
        /// apply to UserId.
        /// </summary>
        public string ReadUserIdAndCustNo()
        {
            if (!StatusRegisters.ContainsKey("USERID") || !StatusRegisters.ContainsKey("CUSTNO"))
                return null;
            ReadLiveRegisterValue(StatusRegisters["USERID"].RegisterNumber, true, out var licUserId, false);
            ReadLiveRegisterValue(StatusRegisters["CUSTNO"].RegisterNumber, true, out var custNo, false);
            return licUserId.ToString("D3") + custNo.ToString("D5");
        }

        public void SetScanTime(ushort scanTime)
        {
            ScanTime = scanTime;
        }

        public WriteParameterResult ParameterWrite(IParameter parameter, ushort value)
        {
            return ParameterWrite(parameter.RegisterNumber, value);
        }

        /// <summary>
        /// The drive's checksum must match the compiled one first, so writes only reach a drive
        /// running the compiled program; under simulation this check passes. Blank names are
        /// rejected without touching the drive.
        /// </summary>
        public WriteParameterResult ParameterWrite(string parameterName, ushort value)
        {
            if (!MatchCompileMd5())
                return WriteParameterResult.ExceptionCompileCheckSumMismatch;

            if (parameterName == null || parameterName.Trim() == "")
                return WriteParameterResult.ExceptionProtocolConflict;

            return WriteParameterValue(parameterName, false, value);
        }

        /// <summary>
        /// Unlike the name overload, this one follows the write with an enter command, using the
        /// DWEZ-enable delay because the register is not a connection parameter.
        /// </summary>
        public WriteParameterResult ParameterWrite(int registerNumber, ushort value)
        {
            if (!MatchCompileMd5())
                return WriteParameterResult.ExceptionCompileCheckSumMismatch;

            if (registerNumber <= 0)
                return WriteParameterResult.ExceptionProtocolConflict;

            return WriteParameterValue(registerNumber, false, value, true);
        }

        /// <summary>
        /// Writes the model's enable value to DWEZEN, followed by an enter command. A missing
        /// DWEZEN key or a null model lands in the catch and raises the same popup as a rejected
        /// write.
        /// </summary>
        public bool EnableDwez()
        {
            try
            {
                var result = WriteParameterValue(StatusRegisters["DWEZEN"], false, DriveModel.EnableValue, true);

                if (result != WriteParameterResult.Success)
                {
                    Notify(NotificationPopupType.EnableDwezFailed);
                    return false;
                }
            }
            catch (Exception)
            {
                Notify(NotificationPopupType.EnableDwezFailed);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Temporarily raises access to re-initialize the drive program. It saves the current
        /// password and access level, writes the model's password and factory access level, and
        /// writes the init code. It then restores both saved values, with an enter command after
        /// each step. The non-short-circuit &amp; operators run every step even after a failure, so
        /// the saved values are always written back. Because == binds tighter than &amp;, each
        /// write is compared with Success before the results are combined; the result is true only
        /// if every step succeeds.
        /// </summary>
        public bool EraseDriveProgram()
        {
            return ReadLiveParameterValue(StatusRegisters["DRVPASS"], false, out var prevPassword) &
                   WriteParameterValue(StatusRegisters["DRVPASS"], false, (ushort) DriveModel.Password) ==
                   WriteParameterResult.Success
                   & ReadLiveParameterValue(StatusRegisters["ACCESSLVL"], false, out var prevAccessLevel) &
                   WriteParameterValue(StatusRegisters["ACCESSLVL"], false, (ushort) DriveModel.FactoryAccessLevel) ==
                   WriteParameterResult.Success
                   & WriteEnterCommand(WriteEnterDelay.AfterPasswordOrAccesslevelUpdate)
                   & WriteParameterValue(StatusRegisters["DRVINIT"], false, (ushort) DriveModel.DriveInitCode) ==
                   WriteParameterResult.Success
                   & WriteEnterCommand(WriteEnterDelay.AfterDrivInitUpdate)
                   & WriteParameterValue(StatusRegisters["ACCESSLVL"], false, prevAccessLevel) ==
                   WriteParameterResult.Success
                   & WriteEnterCommand(WriteEnterDelay.AfterPasswordOrAccesslevelUpdate)
                   & WriteParameterValue(StatusRegisters["DRVPASS"], false, prevPassword) ==
                   WriteParameterResult.Success
                   & WriteEnterCommand(WriteEnterDelay.AfterPasswordOrAccesslevelUpdate);
        }

        /// <summary>
        /// Decides whether live monitoring may start. The licensed user matches when no user list
        /// is given, the drive reports none, the value starts with 0, or it is in the list. A
        /// user-triggered request under simulation compares the checksum for real. With a matching
        /// checksum and user, monitoring starts unless related parameters differ, which is
        /// tolerated right after a download; true is returned even when only the event is raised.
        /// Otherwise a download disables monitoring, and a plain request raises an event.
        /// </summary>
        public bool SetMonitoringMode(bool downloadComplete, List<string> allUsers = null, bool userTriggered = false)
        {
            // After a download, a real drive gets 2 s to apply the new values before they are read
            // back.
            if (downloadComplete && !CommunicationEngine.IsSimulationActive)
                Thread.Sleep(2000);

            var licUser = ReadUserIdAndCustNo();
            var userMatch = allUsers == null || string.IsNullOrWhiteSpace(licUser) ||
                            licUser.StartsWith("0") || licUser.Length == 7 ||
                            allUsers.Contains(licUser);

            if (userTriggered &&
                    CommunicationEngine.IsSimulationActive &&
                    !MatchCompileMd5(true))
                return false;

            if (MatchCompileMd5() && userMatch)
            {
                if (MatchRelatedParameters() || downloadComplete)
                {
                    MonitoringModeEnabled = true;
                    SetDriveStateMonitoring();
                }
                else
                {
                    DifferentRelatedParametersDetectedEvent?.Invoke(this, null);
                }

                return true;
            }

            if (downloadComplete)
                MonitoringModeEnabled = false;
            else
                DifferentProgramDetectedForMonitoringEvent?.Invoke(this, null);

            return false;
        }

        public bool SetIdleMode()
        {
            ExitDriveStateMonitoring();
            return true;
        }

        /// <summary>
        /// Accepts a drive that is already running only when its checksum matches. Differing
        /// related parameters still allow it but raise the event.
        /// </summary>
        public bool ConnectWhileDriveRunning()
        {
            if (!MatchCompileMd5())
            {
                Notify(NotificationPopupType.DifferentCompileDetected);
                return false;
            }

            if (!MatchRelatedParameters()) DifferentRelatedParametersDetectedEvent?.Invoke(this, null);
            return true;
        }

        /// <summary>
        /// Changes the first related parameter with that name in memory only. Nothing reaches the
        /// drive until the next download.
        /// </summary>
        public bool SetRelatedParameterValue(string name, int value)
        {
            if (RelatedParameters.FirstOrDefault(r => r.Name == name) != null)
            {
                RelatedParameters.FirstOrDefault(r => r.Name == name).CurrentValue = value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the drive is reachable (Idle or Monitoring), the read succeeds, and the
        /// drive's word equals the in-memory value, sign-extended first for signed types.
        /// </summary>
        public bool CheckParameterSyncStatus(IParameter parameter)
        {
            if (driveState == DriveState.Monitoring || driveState == DriveState.Idle)
                if (ReadLiveParameterValue(parameter, false, out var paramValue))
                {
                    if (ToParameterValue(parameter, paramValue) == parameter.CurrentValue)
                        return true;
                }

            return false;
        }

        /// <summary>
        /// When the values differ, copies the drive's value into both the parameter engine and the
        /// parameter object. In other states, or after a failed read, nothing changes.
        /// </summary>
        public void SyncParameterValue(IParameter parameter)
        {
            if (driveState == DriveState.Monitoring || driveState == DriveState.Idle)
                if (ReadLiveParameterValue(parameter, false, out var paramValue))
                {
                    var value = ToParameterValue(parameter, paramValue);
                    if (value == parameter.CurrentValue)
                        return;

                    ParameterEngine.SetParameterValue(parameter.Name, value);
                    parameter.CurrentValue = value;
                }
        }

        public void ImportDownloadParameters(DownloadParameters downloadParameters)
        {
            LoadedDownloadParameters = downloadParameters;
        }

        public DownloadParameters GetLoadedDownloadParameters()
        {
            return LoadedDownloadParameters;
        }


        /// <summary>
        /// Serializes what a download would write. Related parameters come from memory, and
        /// connection parameters are rebuilt from the compiled connectors with their register
        /// numbers. When both are empty, the previously imported set is returned as it is, possibly
        /// as null lists. Otherwise the special registers are appended: the next free register as
        /// 0, the user id split into USERID and CUSTNO, SWID, SCANTIME when the model uses it, and
        /// the checksum. An exception partway through is logged and the partly built list is still
        /// returned.
        /// </summary>
        public DownloadParameters ExportDownloadParameters()
        {
            var relatedParameters = RelatedParameters.Select(p => new SerialParameter(p)).ToList();
            var conParams = ConnectionParameters.Select(p => new SerialParameter
            {
                Address = p.ParameterId,
                Register = ParameterEngine.GetParameterInfo(p.ParameterId).RegisterNumber,
                Value = (ushort) p.RegisterValue
            }).ToList();

            if (relatedParameters.Count == 0 && conParams.Count == 0)
            {
                relatedParameters = LoadedDownloadParameters?.RelatedParameters;
                conParams = LoadedDownloadParameters?.ConnectionParameters;
            }
            else
            {
                try
                {
                    if (NextAvailableRegister != null)
                        conParams.Add(new SerialParameter
                        {
                            Address = NextAvailableRegister,
                            Register = ParameterEngine.GetParameterInfo(NextAvailableRegister).RegisterNumber,
                            Value = 0
                        });

                    if (StatusRegisters.ContainsKey("USERID") && StatusRegisters.ContainsKey("CUSTNO"))
                    {
                        // UserId is split at five decimal digits: 12300456 gives 123 for USERID
                        // and 456 for CUSTNO.
                        conParams.Add(new SerialParameter(StatusRegisters["USERID"])
                            {Value = (ushort) (UserId / 100000)});
                        conParams.Add(new SerialParameter(StatusRegisters["CUSTNO"])
                            {Value = (ushort) (UserId % 100000)});
                    }

                    conParams.Add(new SerialParameter(StatusRegisters["SWID"]) {Value = (ushort) SoftwareId});
                    if (DriveModel.IsScantimeEnabled)
                        conParams.Add(new SerialParameter(StatusRegisters["SCANTIME"]) {Value = ScanTime});

                    // The checksum's eight registers are named after CHKSUM's name: the part
                    // before '-' plus a two-digit number counting up from the number after it. A
                    // name X-05 at register 200 gives X-05 to X-12 at registers 200 to 207. A name
                    // without '-' throws IndexOutOfRangeException, which the catch below logs.
                    var checksumStartRegister = StatusRegisters["CHKSUM"];
                    var regNameSplit = checksumStartRegister.Name.Split('-');
                    var regNameStartPart = regNameSplit[0];

                    if (int.TryParse(regNameSplit[1], out var regNameNumStartPart))
                    {
                        var bigEndianCheckSum = new ushort[CHECK_SUM_BYTES / 2];
                        // Each pair of checksum bytes becomes one big-endian word: bytes 0x12 and
                        // 0x34 give 0x1234.
                        for (var i = 0; i < CHECK_SUM_BYTES; i += 2)
                        {
                            ushort c0 = CompiledCheckSum[i];
                            bigEndianCheckSum[i / 2] = (ushort) ((c0 << 8) | CompiledCheckSum[i + 1]);
                        }

                        conParams.AddRange(Enumerable.Range(0, 8).Select(i => new SerialParameter
                        {
                            Address = regNameStartPart + "-" + (i + regNameNumStartPart).ToString("D2"),
                            Register = checksumStartRegister.RegisterNumber + i,
                            Value = bigEndianCheckSum[i]
                        }));
                    }
                }
                catch (Exception e)
                {
                    EventLog.LogError($"An error occurred while saving: {e}");
                }
            }

            return new DownloadParameters
            {
                Timestamp = GetLastCompileTimeString(),
                RelatedParameters = relatedParameters,
                ConnectionParameters = conParams
            };
        }

        /// <summary>
        /// The local compile time is converted to UTC and written in the "u" universal sortable
        /// format, which ends in Z.
        /// </summary>
        public string GetLastCompileTimeString()
        {
            return LastCompileTime.ToUniversalTime().ToString("u");
        }

        /// <summary>
        /// Bundles the special registers a download needs. DWEZPLTFRM and DRVSTAT carry the monitor
        /// register the parameter engine maps them to, not their own number. DWEZPLTFRM is null
        /// when absent, while the other keys must exist or the indexer throws.
        /// </summary>
        public ProjectSpecialParameters GetProjectSpecialParameters()
        {
            return new ProjectSpecialParameters
            {
                ProductCode = new SerialSpecialParameter(StatusRegisters["PRODCODE"]) {Value = DriveModel.ProductCode},
                DwezEnable = new SerialSpecialParameter(StatusRegisters["DWEZEN"]),
                DwezPlatform = StatusRegisters.ContainsKey("DWEZPLTFRM")
                    ? new SerialSpecialParameter(StatusRegisters["DWEZPLTFRM"])
                    {
                        Register = ParameterEngine.GetMonitorParameterRegister(StatusRegisters["DWEZPLTFRM"].Name)
                    }
                    : null,
                ProgramEnable = new SerialSpecialParameter(StatusRegisters["PROGEN"]),
                RomEnter = new SerialSpecialParameter(StatusRegisters["ROMENTER"]),
                DriveStatus = new SerialSpecialParameter(StatusRegisters["DRVSTAT"])
                {
                    Register = ParameterEngine.GetMonitorParameterRegister(StatusRegisters["DRVSTAT"].Name)
                }
            };
        }

        #endregion

        #region Private Methods

        #region State Machine Engine Methods

        /// <summary>
        /// Runs the download steps in a fixed order: an optional checksum check on a first
        /// non-overwriting download, then stopping the DWEZ program if it runs. Related parameters
        /// are then written or uploaded as the option says, followed by the connection registers,
        /// program id, user id, scan time and checksum, and a final enter command. Each failing
        /// step returns its own result, and later steps raise their popup with notifications no
        /// longer suppressed.
        /// </summary>
        private DownloadResult DownloadInternal(DownloadOption option, bool overwriteProgram)
        {
            if (!overwriteProgram && IsFirstDownloadForConnection)
            {
                DownloadDescriptionChanged?.Invoke(this, DownloadStage.Preprocessing);
                if (!MatchCompileMd5())
                {
                    DifferentProgramDetectedEvent?.Invoke(this, null);
                    return DownloadResult.UserDownloadCancel;
                }
            }

            DownloadDescriptionChanged?.Invoke(this, DownloadStage.UpdatingDataBlocks);

            // PROGEN must be cleared and entered before registers change. A drive whose PROGEN
            // cannot be looked up is treated as enabled and gets the write anyway.
            if (IsDwezEnabled())
            {
                var disableDwezResult = DisableDwezProgram();
                if (disableDwezResult) disableDwezResult = WriteEnterCommand(WriteEnterDelay.AfterProgEnUpdate);
                if (!disableDwezResult)
                {
                    Notify(NotificationPopupType.DisableDwezDownloadFailed);

                    return DownloadResult.DisableDwezDownloadFailed;
                }
            }

            var uploadSuccess = false;
            switch (option)
            {
                // LogicOnly writes no parameters, and CompleteSetup and SimulationMode push memory
                // values without comparing. The Parameters options need the drive to agree with
                // memory first. UploadRelatedParameters reads values from the drive instead.
                case DownloadOption.LogicOnly:
                    uploadSuccess = true;
                    break;
                case DownloadOption.CompleteSetup:
                case DownloadOption.SimulationMode:
                    uploadSuccess = WriteRelatedParameters();
                    break;
                case DownloadOption.ParametersOnly:
                case DownloadOption.ParametersAndLogic:
                    if (MatchRelatedParameters())
                    {
                        DownloadDescriptionChanged?.Invoke(this, DownloadStage.UpdatingParameters);
                        uploadSuccess = WriteRelatedParameters();
                    }
                    else
                    {
                        // Cleared early so listeners see notifications unsuppressed when the event
                        // fires; Download's finally clears the flag again.
                        _downloadInProgress = false;
                        DifferentRelatedParametersDetectedEvent?.Invoke(this, null);
                        return DownloadResult.DifferentRelatedParametersDetected;
                    }

                    break;
                case DownloadOption.EraseAndSetupNew:
                    DownloadDescriptionChanged?.Invoke(this, DownloadStage.UpdatingParameters);
                    uploadSuccess = WriteRelatedParameters();
                    break;
                case DownloadOption.UploadRelatedParameters:
                    DownloadDescriptionChanged?.Invoke(this, DownloadStage.Uploading);
                    uploadSuccess = UploadRelatedParameters();
                    break;
                default:
                    return DownloadResult.OptionNotFound;
            }


            if (!uploadSuccess)
                return DownloadResult.WriteRelatedParametersFailed;


            DownloadDescriptionChanged?.Invoke(this, DownloadStage.UpdatingConnections);
            // A logic-only download gives the connections the full progress budget. An empty
            // connection list fails here.
            if (!WriteConnectionParameters(option == DownloadOption.LogicOnly))
            {
                NotifyDownloadInternal(NotificationPopupType.WriteConnectionParametersFailed);
                return DownloadResult.WriteConnectionParametersFailed;
            }

            DownloadDescriptionChanged?.Invoke(this, DownloadStage.Finalizing);

            if (!WriteProgramId())
            {
                NotifyDownloadInternal(NotificationPopupType.WriteProgramIdFailed);
                return DownloadResult.WriteProgamIdFailed;
            }

            if (!WriteUserIdAndCustNo())
            {
                NotifyDownloadInternal(NotificationPopupType.WriteUserIdAndCustNoFailed);
                return DownloadResult.WriteUserIdAndCustNoFailed;
            }

            if (DriveModel.IsScantimeEnabled && !WriteScanTime())
            {
                NotifyDownloadInternal(NotificationPopupType.WriteScantimeFailed);
                return DownloadResult.WriteScanTimeFailed;
            }

            if (!WriteCompileMd5())
            {
                NotifyDownloadInternal(NotificationPopupType.WriteCompileMd5Failed);
                return DownloadResult.WriteCompileCheckSumFailed;
            }

            if (!WriteEnterCommand(WriteEnterDelay.AfterDownload))
            {
                NotifyDownloadInternal(NotificationPopupType.WriteEnterFailed);
                return DownloadResult.WriteEnterCommandFailed;
            }

            // Later downloads on this connection skip the checksum check.
            IsFirstDownloadForConnection = false;
            MonitoringModeEnabled = true;

            return DownloadResult.Success;
        }

        /// <summary>
        /// Clears the flag before notifying, so SuppressNotifications is false when listeners
        /// receive the popup.
        /// </summary>
        private void NotifyDownloadInternal(NotificationPopupType popupType)
        {
            _downloadInProgress = false;
            Notify(popupType);
        }

        /// <summary>
        /// Treats the drive as lost when its status bit 5 is clear and its CPU load reads as zero
        /// (at most 0.001); GetCpuLoad returns 0 after failed reads. The state moves to Offline
        /// only if it still equals the state the caller saw, so a transition made meanwhile by
        /// another thread is not overwritten. Monitoring is disabled and live data cleared in
        /// either case.
        /// </summary>
        private void MonitorConnectionStatus(DriveState driveState)
        {
            var cpuLoad = GetCpuLoad();
            if (!GetDriveStatus() && cpuLoad <= 0.001)
            {
                if (this.driveState == driveState)
                {
                    this.driveState = DriveState.Offline;
                    CommunicationEngine.Disconnect();
                    NotifyConnectionLost();
                }

                MonitoringModeEnabled = false;
                ClearLiveDataMonitor();
            }
        }

        #endregion

        #region Drive Communication Methods

        private WriteParameterResult WriteParameterValue(IParameter parameter, bool isConnectionParameter,
            ushort value, bool writeEnter = false)
        {
            return WriteParameterValue(parameter.RegisterNumber, isConnectionParameter, value, writeEnter);
        }

        private WriteParameterResult WriteParameterValue(string parameterName, bool isConnectionParameter, ushort value,
            bool writeEnter = false)
        {
            var param = ParameterEngine.GetParameterInfo(parameterName);
            return WriteParameterValue(param.RegisterNumber, isConnectionParameter, value, writeEnter);
        }

        /// <summary>
        /// The register write happens first. With writeEnter, the enter command follows even if the
        /// write failed, and an enter failure is reported before the write failure.
        /// Connection-parameter writes use the connection delay; all others use the DWEZ-enable
        /// delay.
        /// </summary>
        private WriteParameterResult WriteParameterValue(int registerNumber, bool isConnectionParameter, ushort value,
            bool writeEnter = false)
        {
            var result = CommunicationEngine.SetRegisterValue(registerNumber, isConnectionParameter, value);

            if (writeEnter)
                if (!WriteEnterCommand(isConnectionParameter
                    ? WriteEnterDelay.AfterConnectionUpdate
                    : WriteEnterDelay.AfterDwezEnUpdate))
                    return WriteParameterResult.WriteEnterCommandFailed;

            if (!result)
                return WriteParameterResult.ExceptionProtocolConflict;

            return WriteParameterResult.Success;
        }

        /// <summary>
        /// Reads a parameter through its monitor register, which the parameter engine looks up by
        /// name. A lookup of -1 means there is none and gives false with a value of -1. A
        /// successful read returns the single 16-bit register as an int.
        /// </summary>
        private bool ReadLiveMonitorParameterValue(IParameter parameter, out int value)
        {
            var monitorParamRegNumber = ParameterEngine.GetMonitorParameterRegister(parameter.Name);

            if (monitorParamRegNumber != -1)
            {
                var result = ReadLiveRegisterValue(monitorParamRegNumber, false, out var intVal, false);
                value = intVal;
                return result;
            }

            value = -1;
            return false;
        }

        /// <summary>
        /// Unnamed parameters are read by register number, and named ones through the engine's
        /// parameter info.
        /// </summary>
        private bool ReadLiveParameterValue(IParameter parameter, bool isConnectionParameter, out ushort value)
        {
            if (parameter.Name == null || parameter.Name.Trim() == "")
                return ReadLiveRegisterValue(parameter.RegisterNumber, isConnectionParameter, out value, false);

            return ReadLiveParameterValue(parameter.Name, isConnectionParameter, out value);
        }

        /// <summary>
        /// A timeout becomes a false result with the value 0; other exceptions propagate to the
        /// caller.
        /// </summary>
        private bool ReadLiveParameterValue(string parameterName, bool isConnectionParameter, out ushort value)
        {
            try
            {
                return CommunicationEngine.GetParameterValue(ParameterEngine.GetParameterInfo(parameterName),
                    isConnectionParameter, out value);
            }
            catch (ConnectionTimeoutException e)
            {
                value = 0;
                return false;
            }
        }

        private bool ReadLiveRegisterValue(int registerAddress, bool isConnectionParameter, out ushort value,
            bool suppressComErrors = false)
        {
            try
            {
                return CommunicationEngine.GetRegisterValue(registerAddress, isConnectionParameter, out value,
                    suppressComErrors);
            }
            catch (ConnectionTimeoutException e)
            {
                value = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns an empty array on timeout, so callers can still check its length.
        /// </summary>
        private bool ReadContinuousLiveRegisterValues(int registerAddress, bool areConnectionParameters,
            uint noOfRegisters, out byte[] data)
        {
            try
            {
                return CommunicationEngine.GetContinuousRegisterValues(registerAddress, areConnectionParameters,
                    noOfRegisters, out data);
            }
            catch (ConnectionTimeoutException e)
            {
                data = new byte[0];
                return false;
            }
        }

        private bool ReadLiveMonitorValue(int registerAddress, out int value)
        {
            if (ReadLiveRegisterValue(registerAddress, false, out var r0, false) &&
                ReadLiveRegisterValue(registerAddress + 1, false, out var r1, false))
            {
                // Two 16-bit registers form one 32-bit monitor value: high word r0 shifted by 16,
                // plus low word r1. For example r0=1, r1=2 gives 65538.
                value = (r0 << 16) + r1;
                return true;
            }

            value = -1;
            return false;
        }

        /// <summary>
        /// Reads noOfMonitors 32-bit values from twice as many registers and decodes each four-byte
        /// group big-endian: bytes 00 00 09 C4 give 2500. More bytes than expected fails with all
        /// zeros, and fewer leaves the missing monitors at 0. The returned array has noOfMonitors
        /// entries even on failure.
        /// </summary>
        private bool ReadContinuousLiveMonitorValues(int registerAddress, int noOfMonitors,
            out int[] values)
        {
            var monitors = new int[noOfMonitors];
            //Each monitor is 32 bit => 4 bytes
            var dataLength = noOfMonitors * 2 > 0 ? noOfMonitors * 2 : 0;
            if (ReadContinuousLiveRegisterValues(registerAddress, false, (uint) dataLength, out var data))
            {
                if (data.Length > noOfMonitors * 4)
                {
                    values = monitors;
                    return false;
                }

                for (var i = 0; i < data.Length; i += 4)
                    if (data.Length > i + 3)
                    {
                        var hiWord = (ushort) ((data[i] << 8) + data[i + 1]);
                        var loWord = (ushort) ((data[i + 2] << 8) + data[i + 3]);
                        monitors[i / 4] = (hiWord << 16) + loWord;
                    }

                values = monitors;
                return true;
            }
            values = monitors;
            return false;
        }

        /// <summary>
        /// Takes the liveness flag from bit 5 of the DRVSTAT monitor value, so 0x20 or 0x21 gives
        /// true. Simulation always counts as alive, and any exception counts as not alive.
        /// </summary>
        private bool GetDriveStatus()
        {
            if (CommunicationEngine.IsSimulationActive)
                return true;
            try
            {
                if (ReadLiveMonitorParameterValue(StatusRegisters["DRVSTAT"], out var res) &&
                    ((res >> 5) & 1) > 0)
                    return true;
            }
            catch (Exception e)
            {
                //Ignore exception if any
                return false;
            }

            return false;
        }

        /// <summary>
        /// Bit 0 of the same DRVSTAT value means running: 0x21 and 0x01 give true, 0x20 gives
        /// false. Simulation always reports not running.
        /// </summary>
        public bool IsDriveRunning()
        {
            if (CommunicationEngine.IsSimulationActive)
                return false;
            try
            {
                if (ReadLiveMonitorParameterValue(StatusRegisters["DRVSTAT"], out var res) && (res & 1) == 1)
                    return true;
            }
            catch (Exception e)
            {
                //Ignore exception if any
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 after a failed read, which MonitorConnectionStatus counts as a dead drive when
        /// the status bit is also clear.
        /// </summary>
        private int ReadCpuLoad()
        {
            if (ReadLiveMonitorParameterValue(StatusRegisters["DRVCPULOAD"], out var liveCpuLoad))
                return liveCpuLoad;
            return 0;
        }

        /// <summary>
        /// Reads ChecksumLength/2 connection registers holding the drive's checksum and compares
        /// them byte for byte with the first ChecksumLength bytes of the compiled checksum. Under
        /// simulation it passes without reading unless the request comes from the user.
        /// </summary>
        private bool MatchCompileMd5(bool userTriggered = false)
        {
            if (CommunicationEngine.IsSimulationActive && !userTriggered)
                return true;

            return ReadContinuousLiveRegisterValues(StatusRegisters["CHKSUM"].RegisterNumber,
                       true, DriveModel.ChecksumLength / 2, out var checkSum) &&
                   checkSum.SequenceEqual(TruncateChecksum());
        }

        /// <summary>
        /// The drive counts as alive when its CPU load monitor register can be read. The result is
        /// false when no DRVCPULOAD register exists or the read throws a timeout or index error.
        /// </summary>
        private bool CheckDriveConnection()
        {
            if (StatusRegisters.ContainsKey("DRVCPULOAD"))
                try
                {
                    return ReadLiveMonitorParameterValue(StatusRegisters["DRVCPULOAD"], out var liveCpuLoad);
                }
                catch (ConnectionTimeoutException e)
                {
                    //Ignore exception
                }
                catch (IndexOutOfRangeException e)
                {
                    //Ignore exception
                }

            return false;
        }

        /// <summary>
        /// Reads the product code one register at a time and the platform from its monitor
        /// register. Each register holds two ASCII characters, high byte first, so on a
        /// little-endian host the bytes copied out of the ushort array are swapped within each
        /// word: 0x4142 gives "AB". ProductCode and Platform change only when every code register
        /// was read. Any exception is logged and the old values stay.
        /// </summary>
        private void LoadProductCodeAndPlatform()
        {
            try
            {
                var dwezPlatform = 1; // if 'DwezPlatform' register is not available, we return platform 1
                if (StatusRegisters.ContainsKey("DWEZPLTFRM"))
                    ReadLiveMonitorParameterValue(StatusRegisters["DWEZPLTFRM"], out dwezPlatform);

                var result = true;
                var rawProduct = new ushort[DriveModel.ProductCodeLength];

                var productCodeRegister = StatusRegisters["PRODCODE"].RegisterNumber;
                for (var i = 0; i < DriveModel.ProductCodeLength; i++)
                    result &= ReadLiveRegisterValue(productCodeRegister + i, false, out rawProduct[i], false);
                
                if (result)
                {
                    var productCodeBytes = new byte[rawProduct.Length * 2];
                    Buffer.BlockCopy(rawProduct, 0, productCodeBytes, 0, productCodeBytes.Length);

                    if (BitConverter.IsLittleEndian)
                        for (var i = 0; i < productCodeBytes.Length; i += 2)
                        {
                            var t = productCodeBytes[i];
                            productCodeBytes[i] = productCodeBytes[i + 1];
                            productCodeBytes[i + 1] = t;
                        }

                    ProductCode = Encoding.ASCII.GetString(productCodeBytes);
                    Platform = dwezPlatform;
                }
            }
            catch (Exception e)
            {
                EventLog.LogError(
                    $"An error occurred while retrieving the product code and platform version from the drive: {e}");
            }
        }

        /// <summary>
        /// Adopts the new model only when its product code matches the drive's, but takes the
        /// platform from the model either way.
        /// </summary>
        public void UpdateDriveStateModel(DriveModel driveModel)
        {
            if (driveModel.ProductCode == ProductCode)
                DriveModel = driveModel;
            Platform = driveModel.DwezPlatform;
        }

        /// <summary>
        /// Supported means the same product code and a model platform no newer than the drive's: a
        /// model at 2 with a drive at 3 passes, a model at 3 with a drive at 2 does not. Under
        /// simulation nothing is read and support is assumed.
        /// </summary>
        public bool CheckProductSupport()
        {
            if (CommunicationEngine.IsSimulationActive)
            {
                return true;
            }

            LoadProductCodeAndPlatform();

            return DriveModel.ProductCode == ProductCode && DriveModel.DwezPlatform <= Platform;
        }

        /// <summary>
        /// DWEZ counts as enabled only when DWEZEN equals the model's enable value. A timed-out
        /// read gives 0, and any exception gives false.
        /// </summary>
        private bool GetDwezEnabled()
        {
            try
            {
                ReadLiveParameterValue(StatusRegisters["DWEZEN"], false, out var dwezEnableValue);
                return DriveModel.EnableValue == dwezEnableValue;
            }
            catch (Exception e)
            {
                //Ignore exception
                return false;
            }
        }

        /// <summary>
        /// A nonzero PROGEN means the DWEZ program runs; a timed-out read gives 0 and therefore
        /// false.
        /// </summary>
        private bool IsDwezEnabled()
        {
            try
            {
                ushort progEn = 0;
                ReadLiveParameterValue(StatusRegisters["PROGEN"], false, out progEn);
                return progEn != 0;
            }
            catch (Exception e)
            {
                return true; //Return true if for some reason the PROGEN is not there, assume platform 1 or above
            }
        }

        /// <summary>
        /// Writing 0 to PROGEN stops the program; the caller sends the enter command that applies
        /// it.
        /// </summary>
        private bool DisableDwezProgram()
        {
            try
            {
                return WriteParameterValue(StatusRegisters["PROGEN"], false, 0) == WriteParameterResult.Success;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private bool WriteRegisterValue(int register, bool isConnectionParameter, ushort value)
        {
            return CommunicationEngine.SetRegisterValue(register, isConnectionParameter, value);
        }

        /// <summary>
        /// Rejects empty data, and a length that differs from the byte count, before anything is
        /// sent. The length counts bytes, so a 16-byte checksum covers 8 registers.
        /// </summary>
        private bool WriteContinuousRegisterValues(int startRegisterAddress, uint length, bool areConnectionParameters,
            byte[] data)
        {
            return length > 0 && data.Length == length && CommunicationEngine.SetContinuousRegisterValues(
                startRegisterAddress, areConnectionParameters, data);
        }


        /// <summary>
        /// Sends 0 to ROMENTER up to four times, until one write succeeds. On a real drive it waits
        /// after every attempt, the successful one included, using the enum value as milliseconds.
        /// The flag keeps notifications suppressed during these pauses and is cleared even when an
        /// exception escapes.
        /// </summary>
        private bool WriteEnterCommand(WriteEnterDelay delay)
        {
            _writeEnterCommandInProgress = true;
            var result = false;
            try
            {
                for (var retryCnt = 0; retryCnt <= 3 && !result; retryCnt++)
                {
                    result = WriteRegisterValue(StatusRegisters["ROMENTER"].RegisterNumber, false, 0);
                    if (!CommunicationEngine.IsSimulationActive)
                        Thread.Sleep((int) delay);
                }

                return result;
            }
            finally
            {
                _writeEnterCommandInProgress = false;
            }
        }


        /// <summary>
        /// Every related parameter must read back from the drive and match memory either as an
        /// unsigned word or as a signed 16-bit value, so -3000 in memory matches the word 0xF448.
        /// Hidden parameters compare the hidden set value unsigned, or the current value signed. A
        /// failed read counts as a difference, and All stops at the first difference.
        /// </summary>
        private bool MatchRelatedParameters()
        {
            //If we don't have any related params, return true since there are no differences
            if (RelatedParameters == null || RelatedParameters.Count == 0)
                return true;

            return RelatedParameters.All(parameter =>
                ReadLiveRegisterValue(parameter.RegisterNumber, false, out var val, false) &&
                (parameter.IsHidden
                    ? parameter.HiddenSetValue == val || parameter.CurrentValue == (short) val
                    : parameter.CurrentValue == val || parameter.CurrentValue == (short) val));
        }

        /// <summary>
        /// The indexer throws when the model has no SCANTIME register.
        /// </summary>
        public int GetDefaultScantime()
        {
            return StatusRegisters["SCANTIME"].DefaultValue;
        }

        /// <summary>
        /// Copies the drive's control method and region into the parameter engine. Returns false
        /// when CTRLMTD is missing, before anything is read, or when REGION is missing, after
        /// CTRLMTD was already applied. Otherwise it returns true only if both engine updates
        /// succeed.
        /// </summary>
        public bool ResetSpecialParameters()
        {
            var result = true;
            StatusRegisters.TryGetValue("CTRLMTD", out var controlMethod);
            if (controlMethod == null)
                return false;

            ReadLiveParameterValue(controlMethod, false, out var controlMethodValue);
            result &= ParameterEngine.SetParameterValue(controlMethod.Name, controlMethodValue);

            StatusRegisters.TryGetValue("REGION", out var region);
            if (region == null)
                return false;

            ReadLiveParameterValue(region, false, out var regionValue);
            result &= ParameterEngine.SetParameterValue(region.Name, regionValue);
            return result;
        }

        /// <summary>
        /// Reads every related parameter in parallel and stores the drive's value, sign-extended
        /// for signed types, in memory and in the parameter engine. Each success reports an equal
        /// part of this phase's share: with 10 related and 30 connection parameters the share is
        /// 25, so each event carries 2.5. A failed read or engine update makes the result false but
        /// does not stop the others. Progress events may be raised from worker threads.
        /// </summary>
        public bool UploadRelatedParameters()
        {
            var downloadProgressFraction = (double)(100 * RelatedParameters.Count) / (RelatedParameters.Count + ConnectionParameters.Count);

            var uploadSuccess = true;

            Parallel.ForEach(RelatedParameters, relatedParameter =>
            {
                if (ReadLiveRegisterValue(relatedParameter.RegisterNumber, false, out var value, false))
                {
                    relatedParameter.CurrentValue = ToParameterValue(relatedParameter, value);
                    if (!ParameterEngine.SetParameterValue(relatedParameter.Name, relatedParameter.CurrentValue))
                        uploadSuccess = false;
                    EventHelper.FireEvent(this, DownloadProgressChanged,
                    (1 / (double)RelatedParameters.Count) * downloadProgressFraction);
                }
                else
                {
                    uploadSuccess = false;
                }
            });

            return uploadSuccess;
        }

        /// <summary>
        /// A register's word as the parameter's value: the signed types (SignedInteger, Decimal)
        /// take it as a signed 16-bit number (0xF448 is -3000), the others as it is.
        /// </summary>
        private static int ToParameterValue(IParameter parameter, ushort word)
        {
            return parameter.ValueDisplayType == ValueDisplayType.SignedInteger || parameter.ValueDisplayType == ValueDisplayType.Decimal
                ? (short) word
                : word;
        }

        /// <summary>
        /// Writes each valid related parameter, using the hidden set value for hidden ones, and
        /// stops at the first rejected write. Negative values are sent as their 16-bit two's
        /// complement, so -3000 becomes 0xF448. Invalid parameters are not written; the drive's
        /// value is read and copied into memory and the parameter engine instead. Each parameter
        /// reports an equal part of this phase's progress.
        /// </summary>
        private bool WriteRelatedParameters()
        {
            if (RelatedParameters == null)
                return false;

            var downloadProgressFraction = (double) (100 * RelatedParameters.Count) /
                                           (RelatedParameters.Count + ConnectionParameters.Count);

            foreach (var parameter in RelatedParameters)
            {
                if (parameter.IsValid())
                {
                    var val = parameter.IsHidden ? parameter.HiddenSetValue : parameter.CurrentValue;
                    if (!WriteRegisterValue(parameter.RegisterNumber, false, (ushort) val)) return false;
                }
                else
                {
                    ReadLiveRegisterValue(parameter.RegisterNumber, false, out var driveWord, false);
                    var driveValue = ToParameterValue(parameter, driveWord);
                    RelatedParameters.First(r => r.Name == parameter.Name).CurrentValue = driveValue;

                    if (!ParameterEngine.SetParameterValue(parameter.Name, driveValue)) return false;
                }

                EventHelper.FireEvent(this, DownloadProgressChanged,
                    (1 / (double) RelatedParameters.Count) * downloadProgressFraction);
            }

            return true;
        }

        private bool WriteConnectionParameters(bool isProgramOnlyDownload)
        {
            if (ConnectionParameters.Count > 0)
            {
                // The progress budget of 100 is split between related and
                // connection parameters by count. For example 10 related and 30 connections give
                // 75 for this phase. In a logic-only download connections get the full 100.
                var downloadProgressFraction = (double) (100 * ConnectionParameters.Count) /
                    ((isProgramOnlyDownload ? 0 : RelatedParameters.Count) + ConnectionParameters.Count);

                // Maps register number to value; Add throws if two connectors resolve to the same
                // register. Sorting by key keeps the values in address order for the group writes.
                var parameterRegisterValues = new Dictionary<int, ushort>();
                foreach (var parameter in ConnectionParameters)
                    parameterRegisterValues.Add(ParameterEngine.GetParameterInfo(parameter.ParameterId).RegisterNumber,
                        (ushort) parameter.RegisterValue);
                parameterRegisterValues = parameterRegisterValues.OrderBy(t => t.Key)
                    .ToDictionary(a => a.Key, a => a.Value);

                // Registers at most two apart share a group, and each group is sent as one
                // continuous write starting at its first register.
                var sortedRegisterGroups = GetRegisterGroups(parameterRegisterValues.Keys.ToList());

                foreach (var group in sortedRegisterGroups)
                {
                    var registerValues = new List<ushort>();
                    registerValues.AddRange(parameterRegisterValues.Where(t =>
                        t.Key >= group.StartAddress && t.Key <= group.EndAddress).Select(a => a.Value));
                    var byteValues = new byte[0];

                    // Each value is sent high byte first. BitConverter gives host byte order,
                    // which is little-endian on common hosts, so reversing yields big-endian:
                    // 0x1234 becomes the bytes 12 34.
                    foreach (var value in registerValues)
                    {
                        var valueBytes = BitConverter.GetBytes(value);
                        byteValues = byteValues.Concat(valueBytes.Reverse()).ToArray();
                    }

                    // A group the drive does not take fails the whole write.
                    if (!WriteContinuousRegisterValues(group.StartAddress, (uint) byteValues.Length,
                        true, byteValues))
                        return false;

                    EventHelper.FireEvent(this, DownloadProgressChanged,
                        (1 / (double) sortedRegisterGroups.Count) * downloadProgressFraction);
                }

                WriteTerminationParameters();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the connector with the highest connection number and writes 0, without an enter
        /// command, to the two connection registers after its parameter register. Returns false
        /// when there are no connectors or either write fails.
        /// </summary>
        private bool WriteTerminationParameters()
        {
            if (ConnectionParameters.Count > 0)
            {
                var connector = ConnectionParameters.OrderBy(c => c.ConnectionNumber).Last();
                var p = ParameterEngine.GetParameterInfo(connector.ParameterId);
                if (WriteParameterValue(p.RegisterNumber + 1, true, 0) != WriteParameterResult.Success ||
                    WriteParameterValue(p.RegisterNumber + 2, true, 0) != WriteParameterResult.Success)
                    return false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// SWID is written as a connection register, matching how GetSoftwareId reads it.
        /// </summary>
        private bool WriteProgramId()
        {
            return WriteRegisterValue(StatusRegisters["SWID"].RegisterNumber, true, (ushort) SoftwareId);
        }

        /// <summary>
        /// A missing USERID or CUSTNO register counts as success. UserId is split into the two
        /// registers the same way as in ExportDownloadParameters.
        /// </summary>
        private bool WriteUserIdAndCustNo()
        {
            if (!StatusRegisters.ContainsKey("USERID") || !StatusRegisters.ContainsKey("CUSTNO"))
                return true;
            return WriteRegisterValue(StatusRegisters["USERID"].RegisterNumber, true, (ushort) (UserId / 100000)) &&
                   WriteRegisterValue(StatusRegisters["CUSTNO"].RegisterNumber, true, (ushort) (UserId % 100000));
        }

        /// <summary>
        /// A missing SCANTIME register counts as success; otherwise the result is that of a plain
        /// write without an enter command.
        /// </summary>
        private bool WriteScanTime()
        {
            return !StatusRegisters.ContainsKey("SCANTIME") ||
                   WriteParameterValue(StatusRegisters["SCANTIME"], false, ScanTime) == WriteParameterResult.Success;
        }

        private bool WriteCompileMd5()
        {
            // Without a compiled checksum there is nothing to write, which counts as success.
            if (CompiledCheckSum != null)
                return WriteContinuousRegisterValues(StatusRegisters["CHKSUM"].RegisterNumber, DriveModel.ChecksumLength,
                    true, TruncateChecksum());
            return true;
        }

        /// <summary>
        /// The groups must exist before the state changes, because the loop reads
        /// MonitoringRegisterGroups as soon as it sees Monitoring. Every LiveDataMonitor value
        /// needs a status register here.
        /// </summary>
        private void SetDriveStateMonitoring()
        {
            MonitoringRegisterGroups =
                GetRegisterGroups(LiveDataMonitor.Values.Select(s => s.RegisterNumber).ToList());
            driveState = DriveState.Monitoring;
        }

        /// <summary>
        /// Passing through Download keeps the loop from reading live values while the placeholders
        /// are written. Idle then resumes the connection checks.
        /// </summary>
        private void ExitDriveStateMonitoring()
        {
            driveState = DriveState.Download;
            ClearLiveDataMonitor();
            driveState = DriveState.Idle;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Finds the highest n among the CONn status register keys and returns it when that
        /// register is readable, with errors suppressed. Otherwise it binary-searches 1 to n for
        /// the highest readable one. Max throws when there is no CONn key.
        /// </summary>
        private int GetNoOfSupportedConnections()
        {
            var noOfSysCon = StatusRegisters
                .Where(s => Regex.IsMatch(s.Key, @"CON[0-9]+")).Max(c =>
                    int.TryParse(Regex.Match(c.Key, @"\d+").Value, out var tempOut) ? tempOut : 0);


            var lastSystemCon = StatusRegisters["CON" + noOfSysCon];
            if (ReadLiveRegisterValue(lastSystemCon.RegisterNumber, false, out _, true))
                return noOfSysCon;

            return SupportedConnectionsBinarySearch(1, noOfSysCon);
        }

        public int SupportedConnectionsBinarySearch(int start, int end)
        {
            // Binary search for the highest readable CON register in start..end, those below start
            // being readable; 0 when none is. Each probe is a suppressed-error read, and a
            // successful read moves the search up.
            var mid = (start + end) / 2;
            if (end < start)
                return end;

            var currentSysCon = StatusRegisters["CON" + mid];
            // With end 8 and CON1 to CON5 readable: mid 4 reads, so the search moves to 5..8; mid
            // 6 fails, giving 5..5; mid 5 equals end and reads, so the result is 5.
            if (mid == end)
                return ReadLiveRegisterValue(currentSysCon.RegisterNumber, false, out _, true) ? mid : mid - 1;
            if (ReadLiveRegisterValue(currentSysCon.RegisterNumber, false, out _, true))
                return SupportedConnectionsBinarySearch(mid + 1, end);
            return SupportedConnectionsBinarySearch(start, mid - 1);
        }

        /// <summary>
        /// Sorts the caller's list in place, then walks it, keeping a register in the current group
        /// while it lies within 2 of the previous one. The registers 10, 12, 14, 20 and 21 give the
        /// groups 10-14 and 20-21. Groups come out in ascending order, and an empty list gives
        /// none.
        /// </summary>
        private List<RegisterGroup> GetRegisterGroups(List<int> registerList)
        {
            var registerGroups = new List<RegisterGroup>();
            if (registerList.Count > 0)
            {
                registerList.Sort();
                var sorted = registerList.ToList();
                var currentRegister = sorted[0];
                var currentGroup = new RegisterGroup {StartAddress = sorted[0], EndAddress = -1};
                for (var i = 1; i < sorted.Count; i++)
                    if (sorted[i] <= currentRegister + 2)
                    {
                        currentRegister = sorted[i];
                    }
                    else
                    {
                        currentGroup.EndAddress = currentRegister;
                        // A new instance is added because currentGroup is reused for the next
                        // range.
                        registerGroups.Add(new RegisterGroup
                        {
                            StartAddress = currentGroup.StartAddress,
                            EndAddress = currentGroup.EndAddress
                        });
                        currentRegister = sorted[i];
                        currentGroup.StartAddress = currentRegister;
                        currentGroup.EndAddress = -1;
                    }

                // Closes the last range, which the loop never closes itself.
                currentGroup.EndAddress = sorted[sorted.Count - 1];
                registerGroups.Add(currentGroup);
            }

            return registerGroups;
        }

        /// <summary>
        /// A group from StartAddress to EndAddress holds (End - Start + 2) / 2 monitor values of
        /// two registers each, so 10 to 14 gives 3. A failed read tears the connection down,
        /// raising connection lost only if the state was still Monitoring, and still returns the
        /// zero-filled array.
        /// </summary>
        private int[] ReadLiveMonitoringRegisterGroupData(RegisterGroup group)
        {
            var startAddress = group.StartAddress;
            var noOfValues = (group.EndAddress - startAddress + 2) / 2;
            var rawValues = new int[0];
            if (!ReadContinuousLiveMonitorValues(startAddress, noOfValues, out rawValues))
            {
                if (driveState == DriveState.Monitoring)
                    NotifyConnectionLost();
                CommunicationEngine.Disconnect();
                driveState = DriveState.Offline;
                MonitoringModeEnabled = false;
                ClearLiveDataMonitor();
            }

            return rawValues;
        }

        /// <summary>
        /// Puts the placeholder text on every monitored link, so the display stops showing live
        /// values.
        /// </summary>
        private void ClearLiveDataMonitor()
        {
            if (LiveDataMonitor != null)
                foreach (var keyValue in LiveDataMonitor)
                    keyValue.Key.LiveData = "xxx.xx%";
        }

        /// <summary>
        /// Returns the first ChecksumLength bytes of the 16-byte compiled checksum, the part stored
        /// on the drive. Array.Copy throws if ChecksumLength exceeds the compiled array's length.
        /// </summary>
        private byte[] TruncateChecksum()
        {
            var checkSum = new byte[DriveModel.ChecksumLength];
            Array.Copy(CompiledCheckSum, checkSum, DriveModel.ChecksumLength);
            return checkSum;
        }

        #endregion

        #endregion
    }
}
