namespace FenriRix.Models
{
    /// <summary>
    /// The page that holds the drive's I/O configuration. Pages removed to free subroutine ports
    /// never include it.
    /// </summary>
    public class IoConfigurationPage : PageBase
    {
    }
}
