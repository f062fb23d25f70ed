/*
 * Eleven diagram commands, numbered 0 to 10 in declared order.
 */
namespace FenriRix.Enums
{
    public enum DiagramCommand
    {
        Copy, Cut, Paste, Undo, Redo, SelectAll, Delete, New, Open, Close, ToggleSnapToGrid
    }
}
