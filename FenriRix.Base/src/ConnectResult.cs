namespace FenriRix.Base
{
    /// <summary>
    /// Result of attempting to connect to a drive
    /// </summary>
    public enum ConnectResult
    {
        /// <summary>
        /// Connection was successful
        /// </summary>
        Success,
        /// <summary>
        /// No proper initialization of connection parameters
        /// </summary>
        CommInitializationError,
        /// <summary>
        /// Connected drive is unsupported
        /// </summary>
        UnsupportedDrive,
        /// <summary>
        /// DWEZ on drive is not enabled
        /// </summary>
        DwezNotEnabled,
        /// <summary>
        /// Error opening comm connection
        /// </summary>
        ConnectionOpenFailure,
        /// <summary>
        /// Unknown error while trying to connect
        /// </summary>
        UnknownFailure,
        /// <summary>
        /// Unknown error while trying to connect, but comm didn't close either
        /// </summary>
        FailSilently,
        /// <summary>
        /// Triggers a platform selection dialog
        /// </summary>
        ScanPlatforms,
        /// <summary>
        /// No connection attempt has returned yet
        /// </summary>
        Undefined,
        WiFiNotInitialized,
        WiFiConnectFail,
        // Names used by the drive state engine and the program for the results above.
        VerifyConnectionSucceded = Success,
        ConnectionMethodValidationFailed = CommInitializationError,
        OpenCommunicationFailed = ConnectionOpenFailure,
        CommPortUnavailable = ConnectionOpenFailure,
        IncompatibleProduct = UnsupportedDrive,
        NotSupported = UnsupportedDrive,
        EnableDwezFailed = DwezNotEnabled
    }
}
