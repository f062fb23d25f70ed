/*
 * Runs the update popup as a state machine over AutomaticUpdateState. Assigning UpdateMetadata
 * sets the state to one of four cases: failed check, a finished download of the same file, update
 * available, or up to date. StartDownload refreshes stale metadata, downloads through
 * IUpdateEngine, and on success saves the ready flag, file name and hash to Settings.
 * LaunchInstall later reads those settings back to check the installer, then raises
 * CloseAndInstallUpdate. Initialize must run so that the engine's progress events reach
 * DownloadProgress, and Deinitialize unhooks them.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenvarelLib.Wpf.Commands;
using FenriRix.Base;
using FenriRix.Base.Data;
using FenriRix.Base.Enums;
using FenriRix.Base.UIHelperClasses;
using FenriRix.Base.Utilities;
using FenriRix.Core;
using FenriRix.Properties;
using FenriRix.Screens;
using FenriRix.Utilities;

namespace FenriRix.Popups
{
    [Export]
    public class AutomaticUpdateViewModel : PopupViewModel
    {
        private AutomaticUpdateState _CurrentState;
        private double _DownloadProgress;
        private IUpdateMetadata _UpdateMetadata;
        private string _UpdateAvailableHeader;
        private string _UpdateDownloadingHeader;

        /// <summary>
        /// Initialize and Deinitialize skip their engine calls when this import is null.
        /// </summary>
        [Import]
        private IUpdateEngine UpdateEngine;

        public ICommand DownloadCommand { get; }

        public ICommand CheckForUpdatesCommand { get; }

        public ICommand CancelDownloadCommand { get; }

        public ICommand InstallCommand { get; }

        /// <summary>
        /// Each assignment comes from the UpdateMetadata setter, StartDownload, or the cancel path.
        /// </summary>
        public AutomaticUpdateState CurrentState
        {
            get => _CurrentState;
            set => SetProperty(ref _CurrentState, value);
        }

        /// <summary>
        /// a read/write <see cref="double"/> value object for tracking the most recently read value from <see cref="DownloadProgressEventArgs.ProgressValue"/>
        /// </summary>
        public double DownloadProgress
        {
            get => _DownloadProgress;
            set
            {
                // Progress can only rise, except for a reset to 0. For example, after 40, a late
                // 35 is ignored, while 0 is accepted so a new download starts from empty.
                if (value > _DownloadProgress || value == 0)
                {
                    SetProperty(ref _DownloadProgress, value);
                }
            }
        }

        public IUpdateMetadata UpdateMetadata
        {
            get => _UpdateMetadata;
            set
            {
                // The metadata is stored first, and then the state is derived from it.
                SetProperty(ref _UpdateMetadata, value);
                // A failed metadata request gives either null or an object without a FileName;
                // both count as a failed check.
                if (value == null || value.FileName == null)
                {
                    CurrentState = AutomaticUpdateState.UpdateCheckFailed;
                }
                else if (value.FileName == Settings.Default.UpdateFileName && Settings.Default.IsUpdateReady)
                {
                    // The same file was already downloaded and marked ready in Settings, so the
                    // popup offers install instead of a new download.
                    CurrentState = AutomaticUpdateState.UpdateReady;
                }
                else if (value.IsUpdateAvailable)
                {
                    // Both headers are filled with the version before the state changes, so they
                    // are ready when the view switches to UpdateAvailable.
                    this.UpdateAvailableHeader = String.Format(CultureManager.GetLocalizedString("Update_Available_Header"), this.UpdateMetadata?.LatestVersion);
                    this.UpdateDownloadingHeader = String.Format(CultureManager.GetLocalizedString("Update_Downloading_Header"), this.UpdateMetadata?.LatestVersion);
                    CurrentState = AutomaticUpdateState.UpdateAvailable;
                }
                else
                {
                    CurrentState = AutomaticUpdateState.UpToDate;
                }
            }
        }

        public string UpdateAvailableHeader
        {
            get => _UpdateAvailableHeader;
            set => SetProperty(ref _UpdateAvailableHeader, value);
        }

        public string UpdateDownloadingHeader
        {
            get { return _UpdateDownloadingHeader; }
            set { SetProperty(ref _UpdateDownloadingHeader, value); }
        }

        /// <summary>
        /// Event raised to close drive works and install update
        /// </summary>
        public event EventHandler<InstallUpdateEventArgs> CloseAndInstallUpdate;

        /// <summary>
        /// Ten minutes; StartDownload fetches the metadata again when it is older than this.
        /// </summary>
        private readonly TimeSpan MetadataTimeout = new TimeSpan(0, 10, 0);

        public AutomaticUpdateViewModel()
        {
            DownloadCommand = new RelayCommand(async (o) => await StartDownload().ConfigureAwait(false));
            // Only asks the engine to stop; StartDownload sees this through WasCancelled once
            // DownloadUpdate returns.
            CancelDownloadCommand = new RelayCommand((_) => UpdateEngine.CancelDownload());
            CheckForUpdatesCommand = new RelayCommand(async (o) =>
            {
                // The popup closes before the check runs, and MainWindowViewModel is asked to show
                // the result.
                ClosePopup();
                await MainWindowViewModel.CheckForUpdate(showPopup: true).ConfigureAwait(false);
            });
            // Only offered once CurrentState is UpdateReady, which is when the hash and file name
            // are in Settings.
            InstallCommand = new RelayCommand((o) => LaunchInstall());
        }

        public override void Initialize()
        {
            base.Initialize();
            if (UpdateEngine != null)
            {
                UpdateEngine.Initialize(Settings.Default.WebServerAddress);
                // Each Initialize adds a handler, and the matching Deinitialize removes it, so the
                // two must stay paired.
                UpdateEngine.DownloadProgressUpdated += OnProgressChanged;
            }
            FirePropertyChanged("UpdateAvailableMessage");
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
            if (UpdateEngine != null)
            {
                UpdateEngine.DownloadProgressUpdated -= OnProgressChanged;
            }
        }

        /// <summary>
        /// The popup closes first, and progress and the final state are reported through
        /// CurrentState and DownloadProgress.
        /// </summary>
        private async Task StartDownload()
        {
            ClosePopup();
            // Example: if the metadata was fetched 12 minutes ago, that exceeds the 10-minute
            // limit, so it is fetched again.
            if ((DateTime.Now.Subtract(UpdateMetadata.Retrieved)) > MetadataTimeout)
            {
                // Setting UpdateMetadata here runs the setter again; the download goes ahead only
                // while it still finds an update available.
                UpdateMetadata = await this.UpdateEngine.GetUpdateMetadata(Session.UserInfo.PrimaryUser, Session.UsageData, FenriRix.Properties.Settings.Default.UseBetaVersion, Session.SelectedLanguage, supressNotifications: false);
                // The fresh metadata may report up to date or a failed check; then no download
                // starts.
                if (CurrentState != AutomaticUpdateState.UpdateAvailable)
                {
                    return;
                }
            }
            CurrentState = AutomaticUpdateState.UpdateDownloading;
            // A non-null result is the downloaded file's hash. Null means the download failed or
            // was cancelled.
            var result = await UpdateEngine.DownloadUpdate(useBetaVersion: FenriRix.Properties.Settings.Default.UseBetaVersion);
            if (result != null)
            {
                CurrentState = AutomaticUpdateState.UpdateReady;
                Settings.Default.IsUpdateReady = true;
                Settings.Default.UpdateFileName = UpdateMetadata?.FileName;
                // BitConverter.ToString stores the hash as hyphen-separated hex pairs, such as
                // "0A-1B". This same string is later passed to VerifyInstaller.
                Settings.Default.UpdateFileHash = BitConverter.ToString(result);
                Settings.Default.Save();
            }
            else if (UpdateEngine.WasCancelled)
            {
                ClosePopup();
                // After a cancel, the state returns to UpdateAvailable so the user can start the
                // download again.
                CurrentState = AutomaticUpdateState.UpdateAvailable;
            }
            else
            {
                // Nothing is saved to Settings on failure, so an earlier ready flag is left as it
                // was.
                CurrentState = AutomaticUpdateState.UpdateDownloadFailed;
            }
        }

        private void LaunchInstall()
        {
            ClosePopup();
            // The installer path is rebuilt from the app temp directory plus the file name saved
            // by StartDownload.
            string installerPath = Path.Combine(Directories.GetAppTempDirectoryPath(), Settings.Default.UpdateFileName);

            bool verified = FileUtilities.VerifyInstaller(installerPath, Settings.Default.UpdateFileHash);
            // The verification result goes to the handler in the event args; this method does not
            // stop an unverified install itself.
            CloseAndInstallUpdate?.Invoke(this, new InstallUpdateEventArgs(verified, installerPath));
        }

        private void OnProgressChanged(object sender, DownloadProgressEventArgs e)
        {
            // Progress events may arrive off the UI thread, so the property is set through the
            // dispatcher. BeginInvoke queues the update without waiting for it.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Null args give 0, which the setter treats as a reset.
                this.DownloadProgress = e?.ProgressValue ?? 0;
            }));
        }
    }
}
