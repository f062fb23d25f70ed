namespace FenriRix.Base
{
    /// <summary>
    /// Result of attempting to download program to drive
    /// </summary>
    public enum DownloadResult
    {
        /// <summary>
        /// Download to drive has been successfully completed
        /// </summary>
        Success,
        /// <summary>
        /// Different program found on drive. See DownloadOption for dealing with this.
        /// </summary>
        DifferentProgramDetected,
        /// <summary>
        /// Download was aborted.
        /// </summary>
        ProgramAborted,
        /// <summary>
        /// Invalid DownloadOption specified
        /// </summary>
        DownloadOptionNotRecognized,
        /// <summary>
        /// Download operation failed
        /// </summary>
        DownloadUnsucessful,
        /// <summary>
        /// The command to disable DWEZ failed.
        /// </summary>
        DwezDisableFailed,
        /// <summary>
        /// Connection parameter write failed.
        /// </summary>
        ConnectionParameterWriteFail,
        /// <summary>
        /// Program ID register write failed.
        /// </summary>
        ProgramIdWriteFail,
        /// <summary>
        /// MD5 register write failed.
        /// </summary>
        Md5WriteFail,
        /// <summary>
        /// The enter command to DWEZ failed.
        /// </summary>
        EnterCommandWriteFail,
        /// <summary>
        /// Different related parameters found on drive.
        /// </summary>
        DifferentRelatedParametersDetected,
        /// <summary>
        /// Failed to re-enable DWEZ after downloading process was complete.
        /// </summary>
        DwezNotReenabled,
        /// <summary>
        /// Failed to write the user ID register.
        /// </summary>
        UserIdWriteFail,
        /// <summary>
        /// Failed to write the scan time register.
        /// </summary>
        ScanTimeWriteFail,
        /// <summary>
        /// Failed to write (or read back) the related parameters.
        /// </summary>
        WriteRelatedParametersFailed,
        // Names used by the drive state engine and the program for the results above.
        UserDownloadCancel = DifferentProgramDetected,
        ErrorDifferentProgramDetected = DifferentProgramDetected,
        ErrorDifferentParametersDetected = DifferentRelatedParametersDetected,
        DisableDwezDownloadFailed = DwezDisableFailed,
        OptionNotFound = DownloadOptionNotRecognized,
        WriteConnectionParametersFailed = ConnectionParameterWriteFail,
        WriteProgamIdFailed = ProgramIdWriteFail,
        WriteUserIdAndCustNoFailed = UserIdWriteFail,
        WriteScanTimeFailed = ScanTimeWriteFail,
        WriteCompileCheckSumFailed = Md5WriteFail,
        WriteEnterCommandFailed = EnterCommandWriteFail
    }
}
