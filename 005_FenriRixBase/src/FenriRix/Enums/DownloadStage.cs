namespace FenriRix.Enums
{
    /// <summary>
    /// Declared in the order the download steps run.
    /// </summary>
    public enum DownloadStage
    {
        CheckExistingProgram,
        PrepareForDownload,
        ReadRelatedParameters,
        WriteRelatedParameters,
        WriteConnectionParameters,
        FinishingSteps
    }
}
