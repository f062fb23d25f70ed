/*
 * Three change states; NoChanges is 0, so it is the default value.
 */
namespace FenriRix.Enums
{
    public enum ModificationType
    {
        NoChanges,
        UnsavedChanges,
        CompilationUpdate
    }
}
