/*
 * Link reader that adds a string and a signed 16-bit value after the labeled-link fields, and
 * discards both.
 */
namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYLink : CGoLabeledLink
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      string _tempString;
      reader.Read(out _tempString);

      short _tempShort;
      reader.Read(out _tempShort);
    }
  }

}
