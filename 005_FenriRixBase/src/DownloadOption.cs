namespace FenriRix.Base
{
    /// <summary>
    /// Specifies variations of downloading a program to drive
    /// </summary>
    public enum DownloadOption
    {
        /// <summary>
        /// Program only (all block &amp; with those that have default value AND related parameters)
        /// </summary>
        ProgramOnly = 0,
        /// <summary>
        /// Program and parameters that match values in software (NOT WHOLE EEPROM)
        /// </summary>
        MatchRelatedParameters = 1,
        /// <summary>
        /// Program and all related parameters
        /// </summary>
        ProgramAndParameters=2,
        /// <summary>
        /// Program and monitor 
        /// </summary>
        DownloadAndMonitor=3,
        /// <summary>
        /// Upload only related parameters thus overwriting existing values to software
        /// </summary>
        RelatedParametersUpload = 4,
        /// <summary>
        /// Does essentially the same as program and parameters, but then
        /// activates simulation mode instead of monitoring mode.
        /// </summary>
        SimulationMode = 5
    }
}
