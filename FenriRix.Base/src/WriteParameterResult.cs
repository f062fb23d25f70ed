namespace FenriRix.Base
{
    /// <summary>
    /// Success is 0, the default value of the enum.
    /// </summary>
    public enum WriteParameterResult
    {
        Success,
        DownloadRequired,
        EnterCommandFail,
        WriteFail,
        // Names used by the drive state engine.
        ExceptionCompileCheckSumMismatch = DownloadRequired,
        WriteEnterCommandFailed = EnterCommandFail,
        ExceptionProtocolConflict = WriteFail
    }
}
