namespace FenriRix.Enums
{
    /// <summary>
    /// Values are fixed explicitly; Unknown is negative, outside the real tabs' range 0-2.
    /// </summary>
    public enum ConsoleTab
    {
        /// <summary>
        /// Unknown is only meant to be passed as a parameter, or as an error code - not much else
        /// </summary>
        Unknown = -1,

        Output = 0,

        ErrorsList = 1,

        SearchResults = 2
    }
}
