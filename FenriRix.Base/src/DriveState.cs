namespace FenriRix.Base
{
    /// <summary>
    /// Transitioning covers the time between two stable states.
    /// </summary>
    public enum DriveState
    {
        Offline,
        Idle,
        Monitoring,
        Transitioning,
        /// <summary>
        /// Connecting or downloading: the state machine leaves the drive alone.
        /// </summary>
        Download
    }
}
