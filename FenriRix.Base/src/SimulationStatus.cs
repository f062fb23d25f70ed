namespace FenriRix.Base
{
    /// <summary>
    /// Paused sits between Running and a full stop.
    /// </summary>
    public enum SimulationStatus
    {
        Stopped = 0,
        Running,
        Paused,
        /// <summary>
        /// Running a given number of steps from Paused.
        /// </summary>
        Stepping,
        // Names used by the program.
        Idle = Stopped,
        Active = Running,
        On = Running,
    }
}
