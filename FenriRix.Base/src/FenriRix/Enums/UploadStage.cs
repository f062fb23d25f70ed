/*
 * Upload stages with the same six names and values, 0 to 5, as DownloadStage; the aliases below
 * reuse those values, so each stage has two names.
 */
namespace FenriRix.Enums
{
    public enum UploadStage
    {
        CheckExistingProgram,
        PrepareForDownload,
        ReadRelatedParameters,
        WriteRelatedParameters,
        WriteConnectionParameters,
        FinishingSteps,
        // Names used by the program.
        CheckingExistingParameters = CheckExistingProgram,
        Preperation = PrepareForDownload,
        ReadRelatedParameter = ReadRelatedParameters,
        WritingRelatedParameter = WriteRelatedParameters,
        WritingConnectionParameter = WriteConnectionParameters,
        FinalisingDownload = FinishingSteps
    }
}
