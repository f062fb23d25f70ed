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
        SimulationMode = 5,
        /// <summary>
        /// Check that the related parameters on the drive match, then write them; no download of
        /// the program passes this one.
        /// </summary>
        ParametersOnly = 6,
        // The program's names: Program | RelatedParameters gives DownloadAndMonitor.
        Program = MatchRelatedParameters,
        RelatedParameters = ProgramAndParameters,
        ControllerRunMode = RelatedParametersUpload,
        Simulation = SimulationMode,
        // The drive state engine's names, one for each case it handles.
        LogicOnly = ProgramOnly,
        ParametersAndLogic = MatchRelatedParameters,
        CompleteSetup = ProgramAndParameters,
        EraseAndSetupNew = DownloadAndMonitor,
        UploadRelatedParameters = RelatedParametersUpload
    }
}
