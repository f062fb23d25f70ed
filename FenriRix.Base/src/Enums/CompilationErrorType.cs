/*
 * Lists eight kinds of compilation error, numbered 0 to 7 in declaration order.
 */
namespace FenriRix.Base.Enums
{
    public enum CompilationErrorType
    {
        /// <summary>
        /// DuplicateBlock is 0, the enum's default value.
        /// </summary>
        DuplicateBlock,
        MissingConnection,
        ExceededMaximumMemory,
        TemporaryRegistersFull,
        InsufficientConnectionParameters,
        EmptyProject,
        DecompileFailed,
        ParseFailed
    }
}
