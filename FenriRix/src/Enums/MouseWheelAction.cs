/*
 * Three wheel behaviours; Zoom is 0, so an unset value means Zoom.
 */
namespace FenriRix.Enums
{
    public enum MouseWheelAction
    {
        Zoom,
        VerticalScroll,
        HoritzontalScroll
    }
}
