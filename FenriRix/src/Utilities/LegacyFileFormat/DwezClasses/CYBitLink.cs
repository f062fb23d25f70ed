/*
 * Reads exactly like CYLink and gives its archive class name a type.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYBitLink : CYLink
  {
    
  }
}
