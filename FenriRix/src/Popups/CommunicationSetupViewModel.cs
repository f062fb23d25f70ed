/*
 * Backs the communication settings popup: drive series and platform, connection method, COM port,
 * baud rate, hex device address, timeout, network adapter and drive IP. The constructor restores
 * these values from Properties.Settings.Default through the property setters, and most setters
 * write their value back and save at once. SaveAndClose writes the values again before closing.
 * Initialize lets an open project override series and platform, starts a background COM port scan
 * and refreshes adapters. Deinitialize stops and joins that thread. Changing DriveSeries or
 * Platform reloads the connection methods, which are queued onto the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Communication.Engine.Driver.DataStructures.PortInfoSerialization;
using Database.Engine;
using RenvarelLib.Logging;
using RenvarelLib.Threading;
using RenvarelLib.Wpf;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Core;
using FenriRix.Screens;
using FenriRix.Utilities;
using FenriRix.Utilities.Networking;
using Telerik.Windows.Diagrams.Core;

namespace FenriRix.Popups
{
    /// <summary>
    /// MEF sets the [Import] properties only after the constructor has run, so DatabaseEngine is
    /// still null while the constructor assigns DriveSeries; the null-conditional calls in the
    /// setters keep that from throwing.
    /// </summary>
    [Export]
    public class CommunicationSetupViewModel : PopupViewModel
    {
        #region Fields

        /// <summary>
        /// Filled once in the constructor from the databases found in the drive models directory.
        /// </summary>
        private SynchronizedObservableCollection<string> _DriveSeriesCollection = new SynchronizedObservableCollection<string> { };

        private string _DriveSeries;

        private string _Platform;

        private SynchronizedObservableCollection<ConnectionMethodInfo> _ConnectionMethods = new SynchronizedObservableCollection<ConnectionMethodInfo>();

        private ConnectionMethod _ConnectionMethod;

        private SynchronizedObservableCollection<ComPort> _ComPorts = new SynchronizedObservableCollection<ComPort>();

        /// <summary>
        /// -1 means no port is selected; the settings value or the scan thread replaces it.
        /// </summary>
        private int _SelectedComPort = -1;

        /// <summary>
        /// The fixed choices offered for BaudRate; the 9600 default is the first entry.
        /// </summary>
        private readonly SynchronizedObservableCollection<int> _BaudRates = new SynchronizedObservableCollection<int>
        {
            9600,
            19200,
            38400,
            57600,
            115200
        };

        private int _BaudRate = 9600;

        /// <summary>
        /// Default used only if the saved address text fails validation in the constructor.
        /// </summary>
        private int _DeviceAddress = 31;

        /// <summary>
        /// Upper bound in the DeviceAddressString setter: "FF" parses to 255 and is kept, while
        /// "100" parses to 256 and is ignored.
        /// </summary>
        private const int DEVICE_ADDRESS_MAX_VALUE = 255;

        /// <summary>
        /// Only used to tell whether any address text was entered; the getter formats
        /// _DeviceAddress instead of returning this text.
        /// </summary>
        private string _DeviceAddressString = "";

        private int _Timeout = 3000;

        private string _DeviceAdapterId;

        private SynchronizedObservableCollection<NetworkAdapterInfo> _NetworkAdapters = new SynchronizedObservableCollection<NetworkAdapterInfo>();

        private string _DriveIpAddress;

        /// <summary>
        /// The clear command sets this back to null.
        /// </summary>
        private bool? _SettingsAppliedStatus;

        private bool _IsDisconnected;

        /// <summary>
        /// A manual-reset handle stays signaled once Set, so every later WaitOne in the scan loop
        /// returns true and the loop ends. It is also the lock object in Initialize.
        /// </summary>
        private readonly System.Threading.EventWaitHandle stop = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);

        /// <summary>
        /// Null while no scan is running; Initialize checks it under lock(stop) before starting a
        /// new thread.
        /// </summary>
        private System.Threading.Thread ComPortScanThread;

        /// <summary>
        /// The delay in milliseconds between scanning for new com ports.
        /// </summary>
        private const int COM_PORT_SCAN_RATE = 5000;

        #endregion Fields

        #region Properties

        [Import]
        ICommunicationEngine CommunicationEngine { get; set; }

        [Import]
        IDatabaseEngine DatabaseEngine { get; set; }

        public SynchronizedObservableCollection<string> DriveSeriesCollection
        {
            get
            {
                return _DriveSeriesCollection;
            }
            set
            {
                SetProperty(ref _DriveSeriesCollection, value);
            }
        }

        public string DriveSeries
        {
            get
            {
                return _DriveSeries;
            }
            set
            {
                // With a project open, the methods are reloaded from the database engine as it
                // stands. Otherwise the engine is first initialized with the new series and the
                // current Platform, and only a true result reloads them; a null engine gives null,
                // which skips the reload.
                SetProperty(ref _DriveSeries, value);

                // reload connection methods if the user changed the drive series at any point.
                if ((Session?.IsProjectOpen == true) || (DatabaseEngine?.Initialize(Directories.GetAppDriveModelsDirectoryPath(), value, Platform) == true))
                {
                    LoadConnectionMethods();
                }
            }
        }

        public string Platform
        {
            get
            {
                return _Platform;
            }
            set
            {
                // Same rule as DriveSeries. Initialize sets DriveSeries and then Platform, so with
                // no project open the engine is initialized twice, the second time with both new
                // values.
                SetProperty(ref _Platform, value);

                // reload connection methods if the user changed the platform at any point.
                if ((Session?.IsProjectOpen == true) || (DatabaseEngine?.Initialize(Directories.GetAppDriveModelsDirectoryPath(), DriveSeries, value) == true))
                {
                    LoadConnectionMethods();
                }
            }
        }

        public SynchronizedObservableCollection<ConnectionMethodInfo> ConnectionMethods
        {
            get
            {
                return _ConnectionMethods;
            }
            set
            {
                SetProperty(ref _ConnectionMethods, value);
                FirePropertyChanged("ConnectionMethods");
            }
        }

        public ConnectionMethod ConnectionMethod
        {
            get
            {
                return _ConnectionMethod;
            }
            set
            {
                SetProperty(ref _ConnectionMethod, value);
                // Persisted on every assignment, including the automatic pick in
                // LoadConnectionMethods, so that pick overwrites the saved method.
                Properties.Settings.Default.ConnectionMethod = value;
                Properties.Settings.Default.Save();
                FirePropertyChanged("ConnectionMethod");
            }
        }

        public SynchronizedObservableCollection<ComPort> ComPorts
        {
            get
            {
                return _ComPorts;
            }
            set
            {
                SetProperty(ref _ComPorts, value);
            }
        }

        public int SelectedComPort
        {
            get
            {
                return _SelectedComPort;
            }
            set
            {
                // May also be assigned from the scan thread, which then saves the setting from
                // that thread.
                SetProperty(ref _SelectedComPort, value);
                Properties.Settings.Default.SelectedComPort = value;
                Properties.Settings.Default.Save();
            }
        }

        public SynchronizedObservableCollection<int> BaudRates
        {
            get
            {
                return _BaudRates;
            }
        }

        public int BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                SetProperty(ref _BaudRate, value);
                Properties.Settings.Default.BaudRate = value;
                Properties.Settings.Default.Save();
            }
        }

        public int DeviceAddress
        {
            get
            {
                return _DeviceAddress;
            }
            set
            {
                SetProperty(ref _DeviceAddress, value);
            }
        }

        public string DeviceAddressString
        {
            get
            {
                // Returns "" when no text was entered; otherwise returns the stored number as
                // uppercase hex, so typed "1f" reads back as "1F".
                if (string.IsNullOrEmpty(_DeviceAddressString))
                    return "";
                else
                    return _DeviceAddress.ToString("X");
            }
            set
            {
                // Empty text sets the address to 0 and saves 0.
                if (string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _DeviceAddressString, value);
                    SetProperty(ref _DeviceAddress, 0);

                    Properties.Settings.Default.DeviceAddress = 0;
                    Properties.Settings.Default.Save();
                }
                else if (int.TryParse(value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int parseResult) && parseResult <= DEVICE_ADDRESS_MAX_VALUE)
                {
                    // Reached only for text that parses as invariant-culture hex and is no more
                    // than 255; "1F" stores 31. Text failing either check is dropped without an
                    // error, and the previous text and address stay.
                    SetProperty(ref _DeviceAddressString, value);
                    SetProperty(ref _DeviceAddress, parseResult);

                    Properties.Settings.Default.DeviceAddress = parseResult;
                    Properties.Settings.Default.Save();
                }
            }
        }

        public int Timeout
        {
            get
            {
                return _Timeout;
            }
            set
            {
                SetProperty(ref _Timeout, value);
                // Persisted on every assignment.
                Properties.Settings.Default.Timeout = _Timeout;
                Properties.Settings.Default.Save();
            }
        }

        public string DeviceAdapterId
        {
            get
            {
                return _DeviceAdapterId;
            }
            set
            {
                SetProperty(ref _DeviceAdapterId, value);
                Properties.Settings.Default.DeviceAdapterID = value;
                Properties.Settings.Default.Save();
            }
        }

        public SynchronizedObservableCollection<NetworkAdapterInfo> NetworkAdapters
        {
            get
            {
                return _NetworkAdapters;
            }
            set
            {
                SetProperty(ref _NetworkAdapters, value);
            }
        }

        public string DriveIpAddress
        {
            get
            {
                return _DriveIpAddress;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || (value.Split('.').Length != 4 && value.Split(':').Length != 8) || !IPAddress.TryParse(value, out IPAddress dummy))
                    throw new ArgumentException(CultureManager.GetLocalizedString("CommunicationSetup_InvalidDriveIp"));

                SetProperty(ref _DriveIpAddress, value);
                Properties.Settings.Default.DriveIPAddress = value;
                Properties.Settings.Default.Save();

                // The adapter serving this address becomes the selected adapter, which the
                // DeviceAdapterId setter also saves; if none matches, the previous id stays.
                NetworkAdapterInfo driveAdapter = NetworkAdapterInfo.GetAdapterForAddress(value);
                if (driveAdapter != null)
                    DeviceAdapterId = driveAdapter.Id;
            }
        }

        public bool? SettingsAppliedStatus
        {
            get
            {
                return _SettingsAppliedStatus;
            }
            set
            {
                SetProperty(ref _SettingsAppliedStatus, value);
            }
        }

        #endregion Properties

        #region Commands

        public ICommand RefreshComPortsCommand { get; private set; }

        public ICommand ClearSettingsAppliedStatusCommand { get; private set; }

        public ICommand SaveAndCloseCommand { get; private set; }

        #endregion

        public bool IsDisconnected
        {
            get
            {
                return _IsDisconnected;
            }
            set
            {
                SetProperty(ref _IsDisconnected, value);
            }
        }

        public CommunicationSetupViewModel()
        {
            DriveSeriesCollection.AddRange(DatabaseEngineUtilities.GetAvailableDatabases(Directories.GetAppDriveModelsDirectoryPath()));

            // Null is the cleared state of the applied-status indicator.
            ClearSettingsAppliedStatusCommand = new RelayCommand((a) => SettingsAppliedStatus = null);

            SaveAndCloseCommand = new AsyncRelayCommand((a) => SaveAndClose());

            // Initial port list; the scan thread keeps it current from then on.
            ComPorts.AddRange(StaticMethods.GetComPorts());

            // Each restore goes through its setter, so each value is also saved back to the
            // settings.
            DriveSeries = Properties.Settings.Default.DriveModel;
            BaudRate = Properties.Settings.Default.BaudRate;
            // The saved number becomes hex text and passes the setter's range check; a saved value
            // above 255 is ignored, and the address stays 31.
            DeviceAddressString = Properties.Settings.Default.DeviceAddress.ToString("X");
            // The saved port may be absent; the first scan pass then selects the first detected
            // port instead.
            SelectedComPort = Properties.Settings.Default.SelectedComPort;
            DeviceAdapterId = Properties.Settings.Default.DeviceAdapterID;
            Timeout = Properties.Settings.Default.Timeout;
            // An invalid saved IP throws, and the address keeps its default.
            try
            {
                DriveIpAddress = Properties.Settings.Default.DriveIPAddress;
            }
            catch (ArgumentException)
            {
                // Invalid drive address setting, use default.
            }
        }

        /// <summary>
        /// Writes every value again and saves. If DeviceAddressString is empty, int.Parse throws;
        /// the exception is only logged, and the later assignments in the block are skipped.
        /// </summary>
        private void SaveAndClose()
        {
            try
            {
                Properties.Settings.Default.ConnectionMethod = ConnectionMethod;
                Properties.Settings.Default.DriveModel = DriveSeries;
                Properties.Settings.Default.BaudRate = BaudRate;
                Properties.Settings.Default.DeviceAddress = int.Parse(DeviceAddressString, System.Globalization.NumberStyles.HexNumber);
                Properties.Settings.Default.SelectedComPort = SelectedComPort;
                Properties.Settings.Default.DeviceAdapterID = DeviceAdapterId;
                Properties.Settings.Default.DriveIPAddress = DriveIpAddress;
                Properties.Settings.Default.Timeout = Timeout;
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                EventLog.LogError("Failed to update/save project properties. Exception: {0}", e);
            }

            // Runs whether or not saving succeeded.
            CloseCommand.Execute(null);
        }

        public override void Initialize()
        {
            base.Initialize();

            // The open project's drive model takes precedence over the saved one; Platform comes
            // only from the project and is null without one.
            DriveSeries = Session?.ProjectInfo != null ? Session.ProjectInfo.DriveModel : Properties.Settings.Default.DriveModel;
            Platform = Session?.ProjectInfo?.SelectedPlatform;

            // The lock and the null check keep repeated Initialize calls from starting a second
            // thread. Reset clears the signal left by an earlier Deinitialize, which would
            // otherwise end the new loop after its first pass.
            lock (stop)
            {
                if (ComPortScanThread == null)
                {
                    stop.Reset();
                    ComPortScanThread = new Thread(ScanForNewComPorts);
                    ComPortScanThread.Start();
                }
            }

            UpdateAdapters();

            // A missing CommunicationEngine also counts as disconnected.
            IsDisconnected = CommunicationEngine?.GetIsConnected() != true;
        }

        public override void Deinitialize()
        {
            base.Deinitialize();

            // Signaling before Join makes the loop's wait return so the thread exits; Join then
            // waits for any scan pass in progress.
            stop.Set();
            if (ComPortScanThread != null)
            {
                ComPortScanThread.Join();
                ComPortScanThread = null;
            }

            // The engine stays initialized while a project is open, matching the setters, which
            // initialize it only when no project is open.
            if (!Session.IsProjectOpen)
            {
                DatabaseEngine.Deinitialize();
            }
        }

        /// <summary>
        /// Reads the methods from the database engine. It queues removal of the current entries
        /// whose Name is missing from that list, then queues the replacement collection and a
        /// selection. BeginInvoke runs them on the UI thread in queued order, after this method
        /// returns. Errors in either dispatch are logged and rethrown on the dispatcher.
        /// </summary>
        public void LoadConnectionMethods()
        {
            List<ConnectionMethodInfo> connMethods = DatabaseEngine.GetDriveModelInfo().ConnectionMethods.ToList();
            // Iterates over a snapshot because the removals happen later on the dispatcher.
            foreach (ConnectionMethodInfo method in ConnectionMethods.ToList())
            {
                if (connMethods.FirstOrDefault(c => c.Name == method.Name) == null)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            ConnectionMethods.Remove(method);
                        }
                        catch (Exception e)
                        {
                            EventLog.LogError("Failed to load connection methods. Exception: {0}", e);
                            throw;
                        }
                    }));
                }
            }

            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    SynchronizedObservableCollection<ConnectionMethodInfo> SOConnMethods = new SynchronizedObservableCollection<ConnectionMethodInfo>();
                    SOConnMethods.AddRange(connMethods);
                    ConnectionMethods = SOConnMethods;

                    // The saved method is kept if the new list has it; otherwise the first entry
                    // is chosen and, through the setter, saved over it. An empty list leaves
                    // ConnectionMethod unchanged.
                    if (ConnectionMethods.Count >= 1)
                    {
                        if (ConnectionMethods.Any(c => c.ConnectionMethod == Properties.Settings.Default.ConnectionMethod))
                        {
                            ConnectionMethod = Properties.Settings.Default.ConnectionMethod;
                        }
                        else
                        {
                            ConnectionMethod = ConnectionMethods.ElementAt(0).ConnectionMethod;
                        }
                    }
                }
                catch (Exception e)
                {
                    EventLog.LogError("Failed to load connection methods (second dispatch). Exception: {0}", e);
                    throw;
                }
            }));
        }

        /// <summary>
        /// Syncs NetworkAdapters with the current adapters by Id. It removes adapters that are
        /// gone, refreshes the addresses of those kept, and adds new ones, so existing adapter
        /// objects are kept rather than replaced.
        /// </summary>
        private void UpdateAdapters()
        {
            List<NetworkAdapterInfo> adapters = NetworkAdapterInfo.GetAdapters().ToList();

            // ToList copies the matches so removal does not modify the collection being
            // enumerated.
            foreach (NetworkAdapterInfo oldAdapter in NetworkAdapters.Where(adapter => adapters.All(a => a.Id != adapter.Id)).ToList())
                NetworkAdapters.Remove(oldAdapter);

            foreach (NetworkAdapterInfo cachedAdapter in NetworkAdapters)
                cachedAdapter.RefreshAddress();

            foreach (NetworkAdapterInfo newAdapter in adapters.Where(adapter => NetworkAdapters.All(a => a.Id != adapter.Id)))
                NetworkAdapters.Add(newAdapter);
        }

        /// <summary>
        /// Runs on the scan thread. Because scannedOnce short-circuits the condition, the first
        /// pass runs at once; each later pass waits up to COM_PORT_SCAN_RATE ms and ends when stop
        /// is signaled.
        /// </summary>
        private void ScanForNewComPorts()
        {
            bool scannedOnce = false;
            while (!scannedOnce || !stop.WaitOne(COM_PORT_SCAN_RATE))    // If the wait returns true this means the handle has been set and we exit.
            {
                scannedOnce = true;
                List<ComPort> detectedPorts = StaticMethods.GetComPorts();
                // The query is deferred and runs at ToList after the additions. Newly added ports
                // appear in detectedPorts, so they are never treated as removed.
                IEnumerable<ComPort> removedPorts =
                    from cp in ComPorts
                    where detectedPorts.All(dp => dp.Number != cp.Number)
                    select cp;

                // Add new Ports
                detectedPorts
                    .Where(dp => ComPorts.All(cp => cp.Number != dp.Number))
                    .ForEach(p => ComPorts.Add(p));


                // Remove previously detected ports.
                (from p in removedPorts select p).ToList().ForEach(p => ComPorts.Remove(ComPorts.FirstOrDefault(c => c.Number == p.Number)));


                // With ports present, a selection not among their numbers is replaced by the first
                // port. This covers -1 at startup and an unplugged port, and the setter saves the
                // replacement. With no ports, the selection is left as is.
                if (ComPorts.Count > 0)
                {
                    if (!ComPorts.Select(p => p.Number).Contains(SelectedComPort))
                    {
                        SelectedComPort = ComPorts.First().Number;
                    }
                }
            }
        }
    }
}
