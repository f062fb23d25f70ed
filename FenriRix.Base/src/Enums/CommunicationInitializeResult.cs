namespace FenriRix.Base.Enums
{
    /// <summary>
    /// Result of initializing a 'CommManager' instance
    /// </summary>
    public enum CommunicationInitializeResult
    {
        /// <summary>
        /// Initialize was successful
        /// </summary>
        Success,
        /// <summary>
        /// Initialize was not successful
        /// </summary>
        Failed,
        /// <summary>
        /// Initialize was not successful, but instance still requires a "Deinitialize" call
        /// </summary>
        FailSilently,
        /// <summary>
        /// Initialize of the simulation was not successful
        /// </summary>
        SimulationFailed,
        /// <summary>
        /// The communication server has no free device list slot for the port
        /// </summary>
        PortInUse,
        WiFiNotYetInitialized,
        WiFiConnectFail,
        ConnectionMethodValidationFailed,
        Error = Failed
    }
}
