/*
 * Reads a string and a 32-bit integer after the no-op base read, and keeps neither value.
 */
using System;

namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYPageSpecificSubroutineInfo : MfcObject
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      String _tempString;
      reader.Read(out _tempString);

      int _tempInt2;
      reader.Read(out _tempInt2);
    }
}
}
