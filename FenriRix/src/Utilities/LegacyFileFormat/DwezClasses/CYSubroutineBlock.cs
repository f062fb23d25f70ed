/*
 * No fields beyond CYBlock; gives this archive class name a type.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYSubroutineBlock : CYBlock
  {
    
  }
}
