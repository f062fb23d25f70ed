/*
 * Mutable struct of four int edges, all zero by default.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
    public struct CRect
  {
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
  };
}
