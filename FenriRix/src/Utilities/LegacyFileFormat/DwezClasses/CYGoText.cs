/*
 * Reads exactly like CGoText and gives its archive class name a type.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYGoText : CGoText
  {
    
  }
}
