/*
 * Three tool modes, Default, Pan and Text, valued 0 to 2.
 */
namespace FenriRix.Enums
{
    public enum ActiveTool
    {
        Default, Pan, Text
    }
}
