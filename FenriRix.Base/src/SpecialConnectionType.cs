namespace FenriRix.Base
{
    /// <summary>
    /// Unknown is 0, the default value of the enum.
    /// </summary>
    public enum SpecialConnectionType
    {
        Unknown=0,
        Subroutine,
        TemporaryRegister,
        /// <summary>
        /// A temporary register that feeds a value back into the program.
        /// </summary>
        Feedback,
        BaseMux = TemporaryRegister
    }
}
