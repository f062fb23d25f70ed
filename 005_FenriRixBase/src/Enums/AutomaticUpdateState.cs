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
        RedownloadRequired
    }
}
