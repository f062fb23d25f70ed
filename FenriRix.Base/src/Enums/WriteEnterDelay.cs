namespace FenriRix.Base.Enums
{
    /// <summary>
    /// Casting these to int gives 0, 2000 or 5000.
    /// </summary>
    public enum WriteEnterDelay
    {
        None = 0,
        Short = 2000,
        Long = 5000,
        // Waits after the drive state engine's enter commands.
        AfterPasswordOrAccesslevelUpdate = 1000,
        AfterDwezEnUpdate = 1000,
        AfterProgEnUpdate = 2000,
        AfterConnectionUpdate = 2000,
        AfterDrivInitUpdate = 5000,
        AfterDownload = 5000
    }
}
