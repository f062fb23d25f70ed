namespace FenriRix.Base
{
    /// <summary>
    /// The result of attempting to enter monitoring mode
    /// </summary>
    public enum MonitoringModeResult
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success,

        /// <summary>
        /// Program couldn't compile.
        /// </summary>
        CompilationFailed,

        /// <summary>
        /// Program create in the FenriRix software doesn't match the program on the drive.
        /// </summary>
        DifferentProgramDetected
    }
}
