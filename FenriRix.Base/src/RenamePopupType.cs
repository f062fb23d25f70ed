/*
 * Page and subroutine name dialog modes, 0 to 3; the three aliases below reuse those values.
 */
namespace FenriRix.Base
{
    public enum RenamePopupType
    {
        CreatePage=0,
        CreateSubroutine,
        RenamePage,
        RenameSubroutine,
        // Names used by the program.
        Page = CreatePage,
        ProgramTab = RenamePage,
        Subroutine = RenameSubroutine
    }
}
