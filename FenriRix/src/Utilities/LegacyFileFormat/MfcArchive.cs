/*
 * Reads object graphs stored in the tag layout of MFC's CArchive. MfcArchiveReader supplies
 * primitive, string and count reads, plus ReadObject, which decodes a class tag, creates the
 * matching DwezClasses type and lets it read its own fields. New classes and new objects each take
 * the next index in one shared load table, so later tags can refer back to either by number.
 * Schema holds the class schema of the object being read. The reader keeps this state between
 * calls, so reads must follow the stream's order exactly.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

using FenriRix.Utilities.LegacyFileFormat.DwezClasses;

namespace FenriRix.Utilities.LegacyFileFormat
{
  /// <summary>
  /// Base of every archived type. Read does nothing by default, and Schema, which is 1 unless
  /// overridden, is masked and compared with the stream schema when a class is first seen.
  /// </summary>
  public abstract class MfcObject
  {
    public virtual ushort Schema { get { return 1; } }
    public virtual void Read(MfcArchiveReader reader) { }
  }

  public class MfcArchiveReader
  {
    public const string CLASSES_NAMESPACE = "DwezClasses";
    private readonly BinaryReader reader;
    private readonly Encoding encoding;

    /// <summary>
    /// Index 0 is the null tag, so numbering starts at 1.
    /// </summary>
    private int mapCount = 1;
    /// <summary>
    /// Classes and objects share this index in first-seen order; tags with the class bit name a
    /// class here, and plain tags name an object.
    /// </summary>
    private readonly Dictionary<int, MfcObject> loadArray = new Dictionary<int, MfcObject>();

    /// <summary>
    /// Stream schema per class name, kept when it differs from the masked type schema.
    /// </summary>
    private readonly Dictionary<string, ushort> schemaMap = new Dictionary<string, ushort>();
      
    const ushort BIG_OBJECT_TAG = 0x7FFF;
    const ushort NEW_CLASS_TAG = 0xFFFF;
    const ushort CLASS_TAG = 0x8000;
    const uint BIG_CLASS_TAG = 0x80000000;
    const uint VERSIONABLE_SCHEMA = 0x80000000;

    /// <summary>
    /// ReadObject sets this to the schema of the class being read and restores it afterwards;
    /// CGoStroke tests it.
    /// </summary>
    public uint Schema { get; set; }

    public MfcArchiveReader(Stream stream, Encoding encoding)
    {
      this.reader = new BinaryReader(stream);
      this.encoding = encoding;
    }

    /// <summary>
    /// Two bytes converted with BitConverter, so the byte order follows the host.
    /// </summary>
    public void Read(out ushort n)
    {
      byte[] bytes = new byte[2];
      reader.Read(bytes, 0, 2);
      n = BitConverter.ToUInt16(bytes, 0);
    }
    public void Read(out short n)
    {
      byte[] bytes = new byte[2];
      reader.Read(bytes, 0, 2);
      n = BitConverter.ToInt16(bytes, 0);
    }
    public void Read(out uint n)
    {
      byte[] bytes = new byte[4];
      reader.Read(bytes, 0, 4);
      n = BitConverter.ToUInt32(bytes, 0);
    }
    public void Read(out int n)
    {
      byte[] bytes = new byte[4];
      reader.Read(bytes, 0, 4);
      n = BitConverter.ToInt32(bytes, 0);
    }
    /// <summary>
    /// A four-byte boolean, unlike DearcBool, which reads two bytes; any nonzero value is true.
    /// </summary>
    public void Read(out bool b)
    {
      int i;
      Read(out i);
      b = (i != 0);
    }
    public bool DearcBool()
    {
      ushort n;
      Read(out n);
      return (n != 0);
    }

    public void Read(out CSize s)
    {
      Read(out s.X);
      Read(out s.Y);
    }

    public void Read(out CRect r)
    {
      Read(out r.Left);
      Read(out r.Top);
      Read(out r.Right);
      Read(out r.Bottom);
    }

    /// <summary>
    /// n is 1 for narrow strings and becomes 0 after the wide marker, so numBytes doubles for wide
    /// text: a wide length of 3 reads 6 bytes. Narrow bytes are decoded with the reader's encoding,
    /// and wide ones are assembled as little-endian 16-bit units. A zero length, or a second wide
    /// marker, yields an empty string.
    /// </summary>
    public void Read(out string s)
    {
      s = "";
      int n = 1;
      uint length = ReadStringLength();
      if (length == uint.MaxValue)
      {
        n = 1 - n;
        length = ReadStringLength();
        if(length == uint.MaxValue)
          return;
      }

      uint numBytes = length;
      numBytes += (uint)(numBytes * (1 - n));
      if (length > 0)
      {
        byte[] data = reader.ReadBytes((int)numBytes);
        var str = new StringBuilder();
        if (n == 1) 
          str.Append(encoding.GetString(data));
        else
        {
          for (int i = 0; i < length; ++i)
          {
            str.Append((char)(data[i * 2] + (data[i * 2 + 1] * 256)));
          }
        }
        s = str.ToString();
      }
    }

    /// <summary>
    /// A byte under 255 is the length itself. 0xFF escapes to a 16-bit length, where 0xFFFE returns
    /// uint.MaxValue as the wide marker and 0xFFFF escapes again to a 32-bit length.
    /// </summary>
    private uint ReadStringLength()
    {
      var b = reader.ReadByte();
      if (b < 255)
        return b;

      var n = reader.ReadUInt16();
      if (n == 0xFFFE) return uint.MaxValue;
      if (n == 0xFFFF) return reader.ReadUInt32();
      return n;
    }

    /// <summary>
    /// Counts are 16-bit unless the value is 0xFFFF, in which case a 32-bit count follows.
    /// </summary>
    public uint ReadCount()
    {
      ushort n;
      Read(out n);
      if (n != 0xFFFF)
        return n;

      uint v;
      Read(out v);
      return v;
    }

    public List<uint> ReadDwordArray()
    {
      List<uint> list = new List<uint>();

      int count = (int)ReadCount();

      for (int i = 0; i < count; i++)
      {
        uint value;
        Read(out value);
        list.Add(value);
      }

      return list;
    }

    public MfcObject ReadClass(Type desiredType, out uint schema, out uint tag)
    {
      schema = 0;

      ushort n;
      Read(out n);
      uint obTag;

      // 0x7FFF means a full 32-bit tag follows. Otherwise bit 15 moves to bit 31, so 0x8003
      // becomes 0x80000003.
      if (n == BIG_OBJECT_TAG)
        Read(out obTag);
      else
        obTag = (uint)(n & CLASS_TAG) << 16 | (uint)(n & ~CLASS_TAG);

      // Without the class bit the tag is an object reference, where 0 means null; it is handed
      // back through tag with a null result.
      if ((obTag & BIG_CLASS_TAG) != BIG_CLASS_TAG)
      {
        tag = obTag;
        return null;
      }

      ushort nSchema;

      MfcObject ob;
      
      // 0xFFFF introduces a new class: a schema, a name length and one byte per name character
      // follow, and a prototype instance takes the next table slot.
      if (n == NEW_CLASS_TAG)
      {
        ushort nNameLen;
        Read(out nSchema);
        Read(out nNameLen);

        string className;
        byte[] name = reader.ReadBytes(nNameLen);

        StringBuilder nameStr = new StringBuilder();
        for (int i = 0; i < nNameLen; ++i)
          nameStr.Append((char)name[i]);
        className = nameStr.ToString();

        ob = (MfcObject)Activator.CreateInstance(ResolveClass(className));

        // The stream schema is remembered per class name when it differs from the masked type
        // schema, and later references to the class reuse it.
        if ((ob.Schema & VERSIONABLE_SCHEMA) != nSchema)
          schemaMap.Add(className, nSchema);

        loadArray.Add(mapCount++, ob);
      }
      else
      {
        // Any other class tag refers to an earlier class by index, with the top bit cleared.
        int nObjIndex = (int)obTag & int.MaxValue;

        ob = loadArray[nObjIndex];

        string objClassname = ob.GetType().Name;

        if (schemaMap.ContainsKey(objClassname))
          nSchema = schemaMap[objClassname];
        else
          nSchema = (ushort)(ob.Schema & VERSIONABLE_SCHEMA);

      }

      schema = nSchema;
      tag = obTag;
      return ob;
    }

    /// <summary>
    /// Accepts only names made of letters, digits or underscores that resolve to a concrete,
    /// non-generic MfcObject type in the DwezClasses namespace beside this reader. Anything else
    /// throws InvalidDataException, so renaming a class there breaks files that use the old name.
    /// </summary>
    private Type ResolveClass(string className)
    {
      string classesNamespace = GetType().Namespace + "." + CLASSES_NAMESPACE;

      foreach (char c in className)
      {
        if (!char.IsLetterOrDigit(c) && c != '_')
          throw new InvalidDataException("Invalid archive class name: " + className);
      }

      Type type = className.Length > 0 ? Type.GetType(classesNamespace + "." + className) : null;

      if (type == null || type.IsAbstract || type.IsGenericTypeDefinition
          || type.Namespace != classesNamespace || !typeof(MfcObject).IsAssignableFrom(type))
        throw new InvalidDataException("Unknown archive class: " + className);

      return type;
    }

    public MfcObject ReadObject(Type desiredType = null)
    {
      uint schema;
      uint obTag;

      var _object = ReadClass(desiredType, out schema, out obTag);

      // A null class means the tag is an object reference. A tag of 0 returns null; any other
      // value is the load-table index of an object read earlier, so shared objects come back as
      // the same instance.
      if (_object == null)
      {
        /* may have returned NULL if this is a pointer to an object on the Load array */
        if (obTag == 0)
          return null;   /* appropriate null object tag */
        _object = loadArray[(int) obTag];  /* the tag is really an index */
      }
      else
      {
        /* make a new object to read into. */
        _object = (MfcObject) Activator.CreateInstance(_object.GetType());

        // The new object takes the next slot before its fields are read, so references inside its
        // own data can already point back to it.
        loadArray.Add(mapCount++, _object);

        // Schema is swapped in for this object's Read and restored afterwards, so a nested object
        // does not leave its schema behind for the rest of its parent's fields.
        uint tempSchema = this.Schema;
        this.Schema = schema;
        _object.Read(this);
        this.Schema = tempSchema;

      }

      return _object;
    }
  }
}
