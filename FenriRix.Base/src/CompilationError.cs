using FenriRix.Base.Enums;

namespace FenriRix.Base
{
    /// <summary>
    /// Class that represents a compilation error.
    /// </summary>
    public class CompilationError
    {
        /// <summary>
        /// The page number on which the failure occurred.
        /// </summary>
        public int PageNumber { get; private set; }

        /// <summary>
        /// The block number of the failed block.
        /// </summary>
        public int BlockNumber { get; private set; }

        /// <summary>
        /// The type of error that occurred.
        /// </summary>
        public CompilationErrorType ErrorMessageType { get; private set; }

        /// <summary>
        /// The block or connection details.
        /// </summary>
        public string ErrorData { get; private set; }

        /// <summary>
        /// Constructor that initializes a CompilationError object.
        /// </summary>
        /// <param name="pageNumber">The page number on which the failure occurred.</param>
        /// <param name="blockNumber">The block number of the failed block.</param>
        /// <param name="errorMessageType">The type of error that occurred.</param>
        /// <param name="errorData">The block or connection details.</param>
        public CompilationError(int pageNumber, int blockNumber, CompilationErrorType errorMessageType, string errorData)
        {
            // Page and block identify where the error is shown.
            PageNumber = pageNumber;
            BlockNumber = blockNumber;
            ErrorMessageType = errorMessageType;
            ErrorData = errorData;
        }

        /// <summary>
        /// Constructor that initializes a CompilationError object.
        /// </summary>
        /// <param name="errorMessageType">The type of error that occurred.</param>
        /// <param name="errorData">The block or connection details.</param>
        public CompilationError(CompilationErrorType errorMessageType, string errorData)
        {
            // For errors not tied to a block, PageNumber and BlockNumber stay 0, so 0 cannot be
            // told apart from a real page or block 0.
            ErrorMessageType = errorMessageType;
            ErrorData = errorData;
        }
    }
}
