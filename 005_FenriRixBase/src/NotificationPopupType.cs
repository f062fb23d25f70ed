namespace FenriRix.Base
{
    /// <summary>
    /// Specifies the types of notification popups
    /// </summary>
    public enum NotificationPopupType
    {
        /// <summary>
        /// The members have no explicit values, so each gets its position number.
        /// </summary>
        UnknownError,
        CustomMessage,
        CorruptFile,
        /// <summary>
        /// Any code that stores or compares these as numbers depends on this order.
        /// </summary>
        CompilationFailed,
        ConnectionLost,
        InitializationFailed,
        UnsupportedDrive,
        DwezDisabled,
        DifferentProgramDetected,
        DifferentProgramDetectedForMonitoring,
        DifferentRelatedParametersDetected,
        ConnectionOpenFailed,
        DwezEnableFailed,
        DwezDisableFailed,
        ConnectionParametersWriteFailed,
        ProgramIdWriteFailed,
        Md5WriteFailed,
        EnterCommandWriteFailed,
        DwezReenableFailed,
        DownloadAborted,
        DownloadSuccessful,
        DownloadWithoutConnect,
        RelatedParametersReadFailed,
        UserIdWriteFailed,
        MissingFiles,
        InvalidPassword,
        NotAuthorizedToOpenProFile,
        NotAuthorizedToDecompile,
        DeletingLastProUser,
        CompileCheckFailed,
        /// <summary>
        /// The confirmation types ask the user for a choice rather than report a result.
        /// </summary>
        EraseDriveProgramConfirmation,
        EraseAndResetDriveProgramConfirmation,
        UnsavedChangesFound,
        UnsavedChangesOnProductConversion,
        MonitoringError,
        DriveWriteFailed,
        SetParameterFailed,
        SetSimulatedValueFailed,
        SelectedLanguageAlert,
        NoAvailableSubroutinePorts,
        ScanTimeWriteFailed,
        InvalidRegister,
        RegisterValueOutOfRange,
        DriveRunningWhileWrite,
        UnderVoltage,
        AnotherWriteInProgress,
        /// <summary>
        /// Also raised through ICommunicationEngine.GenericCommErrorNotificationPopupEvent with an
        /// int argument.
        /// </summary>
        GenericCommError, 
        ProjectUserNotRegistered,
        SubroutinesWithinSubroutines,
        SubroutineTypeChange,
        MaxConnectionsReached,
        /// <summary>
        /// Has a matching event, CmServerDeviceListNoUnavailableEvent.
        /// </summary>
        CmServerDeviceListNoUnavailable,
        EraseDriveProgramSuccessful,
        EraseDriveProgramFailed,
        SecondaryUserMustBePro,
        PdfExportFailed,
        CreateDirectoryFailed,
        InvalidPathDetected,
        InvalidSubroutinePathDetected,
        HelpFileNotFound,
        OverwriteSubroutine,
        DecompileFailed,
        ConnectionDriveModelMismatch,
        ConnectionPlatformMismatch,
        ConversionErrorsDetected,
        MissingDriveModelFiles,
        SimulationModeNoProject,
        DecompileFailedNoConnectors,
        RenameFile,
        RenameDirectory,
        /// <summary>
        /// The update types go with IUpdateEngine downloads.
        /// </summary>
        UpdateDownloading,
        ExternalFileOpen,
        UpdateFileDeleted,
        UnauthorizedFileAccess,
        /// <summary>
        /// The last member. Adding a new one at the end keeps the existing numbers unchanged.
        /// </summary>
        ExcelExportFailed
    }
}
