namespace FenriRix.Base
{
    /// <summary>
    /// Class that contains a number of options/values for setting up a Connection or Offline Simulation
    /// </summary>
    public class ConnectionInitializationProperties
    {
        /// <summary>
        /// The intended connection method.
        /// </summary>
        public ConnectionMethod ConnectionMethod { get; set; }
        /// <summary>
        /// Option for setting MEMOSOL Connection through COM port. This defaults to zero (0).
        /// </summary>
        public int SelectedComPort { get; set; }

        /// <summary>
        /// Option for setting MEMOSOL Connection through USB port. This defaults to zero (0).
        /// NOTE: Ixbeza does not manufacture USB cables, hence this feature is unsupported. However, the graph may still be coded to use USB connections. <br/>
        /// This should be set to the USB Baud Rate using and the USB port, and connection method params should be passed directly to `ConnectionDll.ConnectUsb(...)`
        /// </summary>
        public int BaudRate { get; set; }
        /// <summary>
        /// Option for setting Device Address on a MEMOSOL Connection. This value is defaulted to zero (0).
        /// </summary>
        public int DeviceAddress { get; set; }
        /// <summary>
        /// Option for Setting MEMOSOL Connection Timeout.
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// Option for setting the Device (PC) Network Address on a CIMR Series Connection.
        /// </summary>
        public string DeviceIpAddress { get; set; }
        /// <summary>
        /// Option for setting the Drive Network Address on a CIMR Series Connection.
        /// </summary>
        public string DriveIpAddress { get; set; }
        /// <summary>
        /// Option for indicating a Connection is being remade after changing the global speed. Defaulted to false.
        /// </summary>
        public bool IsRetry { get; set; }
        /// <summary>
        /// Option for indicating an existing opened project has been closed. Defaulted to false.
        /// </summary>
        public bool IsProjectClosed { get; set; }
        /// <summary>
        /// The drive series being connected to. e.g GA500, GA700...
        /// </summary>
        public string DriveSeries { get; set; }

        /// <summary>
        /// The platform (DWEZ or MP3300) of the project or simulation to be initialized.
        /// </summary>
        public string Platform { get; set; }
    }
}
