/*
 * Joins a source output connector to a target input connector; both ends are fixed once by the
 * constructor.
 */
namespace FenriRix.Base.Data
{
    public class UploadedConnection
    {
        public UploadedConnector SourceOutput { get; private set; }

        public UploadedConnector TargetInput { get; private set; }

        public UploadedConnection(UploadedConnector sourceOutput, UploadedConnector targetInput)
        {
            SourceOutput = sourceOutput;
            TargetInput = targetInput;
        }
    }
}
