/*
 * Mutable pair of int fields X and Y, zero by default.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
    public struct CSize
    {
        public int X;
        public int Y;
    }
}
