namespace FenriRix.Base.Enums
{
    /// <summary>
    /// Casting these to int gives 0, 2000 or 5000.
    /// </summary>
    public enum WriteEnterDelay
    {
        None = 0,
        Short = 2000,
        Long = 5000
    }
}
