/*
 * Reads a 32-bit id and then a count-prefixed run of 32-bit integers. All the values stay in
 * locals, so reading only advances the stream.
 */
using System.Collections.Generic;

namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYUniqueIDInfo : MfcObject
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      int usedId;
      reader.Read(out usedId);

      List<int> _tempIntArray = new List<int>();
      uint _tempUintCount = reader.ReadCount();
      for (int i = 0; i < _tempUintCount; i++)
      {
        int _tempInt;
        reader.Read(out _tempInt);
        _tempIntArray.Add(_tempInt);
      }
    }
}

}
