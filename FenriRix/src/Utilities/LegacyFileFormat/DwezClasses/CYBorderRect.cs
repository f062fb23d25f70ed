/*
 * Reads exactly like CGoRectangle and gives its archive class name a type.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYBorderRect : CGoRectangle
  {
    
  }
}
