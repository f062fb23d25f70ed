/*
 * Reader classes for the drawing objects in a page archive. Each Read override first calls its
 * base, so inherited fields come off the stream before the subclass's own. Every field is read in
 * the exact order and width the stream lays it out, even when the value is then dropped, because
 * skipping one would shift every later read. Nested objects come through ReadObject and may be new
 * objects or back-references to ones read earlier; that is how links reach their ports.
 */
using System;
using System.Collections.Generic;

namespace FenriRix.Utilities.LegacyFileFormat.DwezClasses
{
    public class CGoArea : CGoObject
  {
    /// <summary>
    /// Child objects in stream order; CYBlock.GetLabel searches them for a label.
    /// </summary>
    public List<MfcObject> Children = new List<MfcObject>();
    
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      // A 16-bit flag kept only in a local; CYBlock reads its own fields after the children.
      bool _tmp = reader.DearcBool();

      uint count = reader.ReadCount();

      for (int i = 0; i < count; i++)
      {
        // Each child may be a new object or a back-reference, and a null tag adds null to the
        // list.
        var obj = reader.ReadObject();
        Children.Add(obj);
      }
    }
  }
  /// <summary>
  /// Adds a fixed 16-byte tail after CGoObject: three ushorts, a uint, a ushort and a uint, all
  /// discarded.
  /// </summary>
  public class CGoDrawable : CGoObject
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      ushort _tempShort;
      reader.Read(out _tempShort);

      ushort _tempShort2;
      reader.Read(out _tempShort2);

      ushort _tempShort3;
      reader.Read(out _tempShort3);

      uint _tempUint;
      reader.Read(out _tempUint);

      ushort _tempShort4;
      reader.Read(out _tempShort4);

      uint _tempUint2;
      reader.Read(out _tempUint2);
     }
  }
  public class CGoLabeledLink : CGoLink
  {
    public override void  Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      // These objects are discarded, but ReadObject still enters each one in the reader's load
      // table, so later back-references by index stay in step.
      uint count = reader.ReadCount();

      for (int i = 0; i < count; i++)
      {
        reader.ReadObject();
      }

    }
  }
  public class CGoLink : CGoStroke
  {
    public CGoPort FromPort, ToPort;

    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      // Either port may be a back-reference to a port read earlier; LegacyPageReader later casts
      // them to CYBlockPort and follows Parent to the owning block.
      FromPort = (CGoPort)reader.ReadObject(typeof(CGoPort));
      ToPort = (CGoPort)reader.ReadObject(typeof(CGoPort));

      ushort _tempShort;
      reader.Read(out _tempShort);

      ushort _tempShort2;
      reader.Read(out _tempShort2);
     }
    }

  public class CGoLinkText : CGoText
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      // One trailing object after the text fields, read so the stream and the load table stay
      // aligned.
      reader.ReadObject(typeof(CGoObject));
    }

  }
  /// <summary>
  /// Reads a string and then a 16-bit boolean, and keeps neither.
  /// </summary>
  public class CGoMetaFile : CGoObject
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      String _tempString;
      reader.Read(out _tempString);

      bool _tempBool;
      _tempBool = reader.DearcBool();
    }
  }   

  /// <summary>
  /// Adds five 16-bit values (10 bytes) after CGoObject, all discarded.
  /// </summary>
  public class CGoPort : CGoObject
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      ushort _tempShort;
      reader.Read(out _tempShort);

      ushort _tempShort2;
      reader.Read(out _tempShort2);

      ushort _tempShort3;
      reader.Read(out _tempShort3);

      ushort _tempShort4;
      reader.Read(out _tempShort4);

      ushort _tempShort5;
      reader.Read(out _tempShort5);
    }
  }
 
  /// <summary>
  /// Same stream layout as CGoDrawable.
  /// </summary>
  public class CGoRectangle : CGoDrawable
  { }
  public class CGoStroke : CGoDrawable
  {
    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      int arrowType = 0, arrowSize = 0;
      bool isMultiLine = false;

      // The dword array is present in every schema; the three extra fields exist only when this
      // class's archive schema is 4, which ReadObject places in reader.Schema before calling Read.
      reader.ReadDwordArray();
      if (reader.Schema == 4)
      {
        reader.Read(out arrowType);
        reader.Read(out arrowSize);
        // Read(out bool) consumes four bytes, unlike the two-byte DearcBool.
        reader.Read(out isMultiLine);
      }
    }

  }
  public class CGoText : CGoObject
  {
    public string TextString;

    public override void Read(MfcArchiveReader reader)
    {
      base.Read(reader);

      // TextString is the only value kept; the nine values after it are read and dropped in this
      // exact order.
      reader.Read(out TextString);

      ushort linkIndex;
      reader.Read(out linkIndex);

      ushort _size_x;
      reader.Read(out _size_x);

      ushort _size_y;
      reader.Read(out _size_y);

      ushort _tempShort;
      reader.Read(out _tempShort);

      ushort _tempShort2;
      reader.Read(out _tempShort2);

      string _tempString;
      reader.Read(out _tempString);

      uint _tempUint;
      reader.Read(out _tempUint);

      uint _tempUint2;
      reader.Read(out _tempUint2);

      ushort _tempShort5;
      reader.Read(out _tempShort5);
  }
  }

  /// <summary>
  /// Reads exactly like CGoText.
  /// </summary>
  public class CGoUniqueIDText : CGoText
  { }

}
