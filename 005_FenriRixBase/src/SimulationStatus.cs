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
    }
}
