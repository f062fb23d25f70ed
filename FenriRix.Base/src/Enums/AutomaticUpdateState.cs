namespace FenriRix.Base.Enums
{
    /// <summary>
    /// Automatic update process state
    /// </summary>
    public enum AutomaticUpdateState
    {
        /// <summary>
        /// There is no available update. The software is up to date.
        /// </summary>
        NoUpdate,
        /// <summary>
        /// There is an update that has been downloaded and can be installed
        /// </summary>
        DownloadReady,
        /// <summary>
        /// There is an update in download progress
        /// </summary>
        Downloading,
        /// <summary>
        /// Some errors happened during update file download
        /// </summary>
        DownloadFailed,
        /// <summary>
        /// No internet or some other transport issue.
        /// </summary>
        CheckForUpdatesFailed,
        /// <summary>
        /// Update file downloaded and verified
        /// </summary>
        InstallReady,
        /// <summary>
        /// Existing update file is corrupt or has an invalid name and must be redownloaded from the web
        /// </summary>
        RedownloadRequired,
        /// <summary>
        /// Asking the update server for a newer version
        /// </summary>
        Checking,
        /// <summary>
        /// A newer version can be downloaded
        /// </summary>
        UpdateAvailable,
        // Names used by the program.
        UpToDate = NoUpdate,
        UpdateDownloading = Downloading,
        UpdateDownloadFailed = DownloadFailed,
        UpdateCheckFailed = CheckForUpdatesFailed,
        CheckFailed = CheckForUpdatesFailed,
        UpdateReady = InstallReady
    }
}
