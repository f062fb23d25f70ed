/*
 * Holds one settable Boolean flag as event data, defaulting to false.
 */
namespace FenriRix.Base.UIHelperClasses
{
    public class SubroutinePopupEventArgs
    {
        public bool Export { get; set; }
    }
}
