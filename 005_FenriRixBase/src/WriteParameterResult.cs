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
        WriteFail
    }
}
