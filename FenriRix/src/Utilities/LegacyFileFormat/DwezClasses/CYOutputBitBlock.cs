/*
 * Reads exactly like CYBlock and gives its archive class name a type.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYOutputBitBlock : CYBlock
  {
    
  }
}
