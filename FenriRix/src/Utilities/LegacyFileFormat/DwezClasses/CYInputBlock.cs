/*
 * Same stream layout as CYBlock, and a resolvable type for this archive name.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYInputBlock : CYBlock
  {
    
  }
}
