/*
 * Stages of a download, numbered 0 to 5 in declared order; the names after them are aliases for
 * the same six values.
 */
namespace FenriRix.Enums
{
    public enum DownloadStage
    {
        CheckExistingProgram,
        PrepareForDownload,
        ReadRelatedParameters,
        WriteRelatedParameters,
        WriteConnectionParameters,
        FinishingSteps,
        // Names used by the drive state engine and the program.
        Preprocessing = CheckExistingProgram,
        /// <summary>
        /// Because aliases share values, ToString may print any of the names for a stage, and a
        /// switch cannot list two names that have one value.
        /// </summary>
        CheckingExistingParameters = CheckExistingProgram,
        UpdatingDataBlocks = PrepareForDownload,
        Preperation = PrepareForDownload,
        Uploading = ReadRelatedParameters,
        ReadRelatedParameter = ReadRelatedParameters,
        UpdatingParameters = WriteRelatedParameters,
        WritingRelatedParameter = WriteRelatedParameters,
        UpdatingConnections = WriteConnectionParameters,
        WritingConnectionParameter = WriteConnectionParameters,
        Finalizing = FinishingSteps,
        FinalisingDownload = FinishingSteps
    }
}
