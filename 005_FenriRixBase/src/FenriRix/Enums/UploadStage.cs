namespace FenriRix.Enums
{
    /// <summary>
    /// Uses the same member names as DownloadStage.
    /// </summary>
    public enum UploadStage
    {
        CheckExistingProgram,
        PrepareForDownload,
        ReadRelatedParameters,
        WriteRelatedParameters,
        WriteConnectionParameters,
        FinishingSteps
    }
}
