/*
 * Base reader for every drawing object: it reads the bounding rectangle, a 16-bit flags word, and
 * then a parent reference that may be null.
 */
using System;

namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CGoObject : MfcObject
  {
    public CRect Size;
    public ushort Flags;
    public CGoObject Parent;

    public override void Read(MfcArchiveReader reader)
    {
      reader.Read(out Size);
      reader.Read(out Flags);
      Parent = (CGoObject)reader.ReadObject(typeof(CGoObject));
    }

  }



 
 
}
