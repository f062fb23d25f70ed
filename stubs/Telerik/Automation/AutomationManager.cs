// Stand-in for Telerik UI for WPF (UI automation switch), written from the calls FenriRix makes.
// With AutomationMode.Disabled the stand-in controls give UI automation no peers.
namespace Telerik.Windows.Automation.Peers
{
    public enum AutomationMode
    {
        Disabled,
        Basic
    }

    public static class AutomationManager
    {
        public static AutomationMode AutomationMode { get; set; } = AutomationMode.Basic;
    }
}
