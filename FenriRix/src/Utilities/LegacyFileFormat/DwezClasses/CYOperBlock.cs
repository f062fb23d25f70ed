/*
 * Block whose stream carries one extra 32-bit integer after all CYBlock fields.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYOperBlock : CYBlock
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      int _tempShort;
      reader.Read(out _tempShort);
    }
}
}
