/*
 * Block with one trailing string; LegacyPageReader maps it onto the subroutine page's existing end
 * block.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYSubroutineEndBlock : CYBlock
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      string _tempString;
      reader.Read(out _tempString);
    }
}
}
