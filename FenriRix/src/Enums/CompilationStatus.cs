namespace FenriRix.Enums
{
    /// <summary>
    /// Outcome of the last compilation; Uncompiled is the first member, so the default value.
    /// </summary>
    public enum CompilationStatus
    {
        /// <summary>
        /// No compilation has occurred
        /// </summary>
        Uncompiled,

        /// <summary>
        /// Project has been compiled but some errors have been reported
        /// </summary>
        CompiledWithErrors,

        /// <summary>
        /// Project has been compiled successfully with no errors 
        /// </summary>
        CompiledSuccessfully
    }
}
