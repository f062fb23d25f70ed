/*
 * Text object that LegacyPageReader turns into a free comment node.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYTextBlock : CGoText
  {
    
  }
}
