namespace FenriRix.Base
{
    /// <summary>
    /// Specifies different types of busy popups
    /// </summary>
    public enum BusyPopupType
    {
        /// <summary>
        /// No specific operation
        /// </summary>
        Loading,
        /// <summary>
        /// During downloading of the program to drive
        /// </summary>
        Downloading,
        /// <summary>
        /// During establishing connection with the drive
        /// </summary>
        Connecting,
        /// <summary>
        /// When disconnecting with drive asynchronously
        /// </summary>
        Disconnecting,
        /// <summary>
        /// During compilation of model blocks into parameters
        /// </summary>
        Compiling,
        /// <summary>
        /// During erasing drive program
        /// </summary>
        Erasing,
        /// <summary>
        /// During erasing and resetting drive program
        /// </summary>
        ErasingAndResettingProgram,
        /// <summary>
        /// During writing parameter value to drive
        /// </summary>
        WritingParameterToDrive,
        /// <summary>
        /// During uploading program from drive
        /// </summary>
        Uploading,
        // Names used by the program.
        General = Loading,
        LoadingProject = Loading,
        Download = Downloading,
        DownloadProgram = Downloading,
        DriveDownload = Downloading,
        CommAction = Connecting,
        Compile = Compiling,
        EraseProgram = Erasing,
        ErasingAndResetting = ErasingAndResettingProgram,
        EraseAndResetProgram = ErasingAndResettingProgram,
        DriveParameterWrite = WritingParameterToDrive,
        UploadWriteToDrive = WritingParameterToDrive,
        Upload = Uploading,
    }
}
