/*
 * Block objects of a page. CYBlock extends the area reader with block properties and a list of
 * port descriptions. CYBlockPort carries the port value that links refer to, and GetLabel takes a
 * block's caption from its child label object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
  public class CYBlock : CGoArea
  {
    public CSize blockSize;
    public int blockDbId;
    public string blockName;
    public int blockType;
    public string blockDesc;
    public bool useBlockOnce;
    public int numAssocParms;
    public int tabIndex;
    public string graphicOne;
    public string graphicOneTextLineOne;
    public string graphicOneTextLineTwo;
    public string graphicTwo;
    public string graphicTwoTextLineOne;
    public string graphicTwoTextLineTwo;

    /* this is a unique token associated with this block. */
    public int uniqueId;

    /* this flag indicates if this block is in use. */
    public bool inUse;

    /* this is the bit number of this block (-1 is none). */
    public int bitNumber;

    /* these variables indicate if this block may have
       execution links coming in and going out. */
    public int inputs;
    public int outputs;

    // This flag indicates whether this block has automatic association.
    public bool hasBlockAssoc;

    public List<CYBlockPortInfo> listBlockPortInfo = new List<CYBlockPortInfo>();

    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      // A 32-bit schema stored in the block's own data and read into a local; it does not change
      // reader.Schema.
      int nSchema;
      reader.Read(out nSchema);

      reader.Read(out blockSize);
      reader.Read(out blockDbId);
      reader.Read(out blockName);
      reader.Read(out blockType);
      reader.Read(out blockDesc);
      // useBlockOnce uses the four-byte Read(out bool), while inUse and hasBlockAssoc below use
      // the two-byte DearcBool; swapping the two kinds would shift every later field.
      reader.Read(out useBlockOnce);
      reader.Read(out numAssocParms);
      reader.Read(out tabIndex);
      reader.Read(out graphicOne);
      reader.Read(out graphicOneTextLineOne);
      reader.Read(out graphicOneTextLineTwo);
      reader.Read(out graphicTwo);
      reader.Read(out graphicTwoTextLineOne);
      reader.Read(out graphicTwoTextLineTwo);
      reader.Read(out uniqueId);
      inUse = reader.DearcBool();
      reader.Read(out bitNumber);
      reader.Read(out inputs);
      reader.Read(out outputs);
      hasBlockAssoc = reader.DearcBool();

      // Count-prefixed port descriptions follow, each read as its own archived object.
      var listBlockPortInfoCount = reader.ReadCount();
      for (int i = 0; i < listBlockPortInfoCount; i++)
      {
        var blockPortInfo = (CYBlockPortInfo)reader.ReadObject(typeof(CYBlockPortInfo));
        listBlockPortInfo.Add(blockPortInfo);
      }
    }

    public string GetLabel()
    {
      // Returns the text of the first CYBlockLabel child, or null when there is none;
      // LegacyPageReader uses it as the block's user comment.
      return Children.OfType<CYBlockLabel>().Select(label => label.TextString).FirstOrDefault();
    }

  }



  /// <summary>
  /// Stream layout: an int, a string, then seven ints, in declaration order.
  /// </summary>
  public class CYBlockPortInfo : MfcObject
  {
    public int PortValue;
    public string PortDescription;
    public int PortBlockDbId;
    public int PortType;
    public int YOffset;
    public int XOffset;
    public int ToSide;
    public int FromSide;
    public int PortNumber;

    public override void Read(MfcArchiveReader r)
    {
      r.Read(out PortValue);
      r.Read(out PortDescription);
      r.Read(out PortBlockDbId);
      r.Read(out PortType);
      r.Read(out YOffset);
      r.Read(out XOffset);
      r.Read(out ToSide);
      r.Read(out FromSide);
      r.Read(out PortNumber);
    }
  }

  public class CYBlockLabel : CGoText
  { }

  public class CYBlockPort : CGoPort
  {
    public int portValue;
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);


      // portValue follows CGoPort's five ushorts; LegacyPageReader matches it against template
      // port values and treats 0 as no specific port.
      reader.Read(out portValue);

      // A string and three ints follow and are discarded.
      String _tempString;
      reader.Read(out _tempString);

      int _tempInt3;
      reader.Read(out _tempInt3);

      int _tempInt4;
      reader.Read(out _tempInt4);

      int _tempInt5;
      reader.Read(out _tempInt5);
    }
  }
  }
