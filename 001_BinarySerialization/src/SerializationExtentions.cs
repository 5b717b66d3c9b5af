using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BinarySerialization;
using BinarySerialization.Chache;

namespace SerializationExtentions
{
    /// <summary>
    /// Save format: every value is a one-byte type tag followed by its data (little endian).
    /// Counts and lengths are 7-bit encoded. A tagged type is written as its ushort code and the
    /// entries of CustomType.MapToDictionary.
    /// </summary>
    public static class SerializationExtender
    {
        /// <summary>
        /// These numbers are the stored format. Changing or reusing one makes existing bytes read
        /// back as another type, or fail with "Unknown type tag".
        /// </summary>
        const byte NullTag = 0, BoolTag = 1, ByteTag = 2, SByteTag = 3, Int16Tag = 4, UInt16Tag = 5,
            Int32Tag = 6, UInt32Tag = 7, Int64Tag = 8, UInt64Tag = 9, FloatTag = 10, DoubleTag = 11,
            StringTag = 12, DateTimeTag = 13, BytesTag = 14, ListObjectTag = 15, ListStringTag = 16,
            DictByteTag = 17, DictStringTag = 18, DictStringDoubleTag = 19, CustomTag = 20;

        public static byte[] GetBytes(this Dictionary<byte, object> data)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray, so everything it wrote is in the stream.
                // leaveOpen leaves the stream for the outer using to dispose.
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    WriteValue(writer, data);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Throws on null, truncated or malformed bytes, on trailing bytes and when the stored
        /// value is not a T.
        /// </summary>
        public static T GetObject<T>(this byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            using (var reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
            {
                // The cast throws InvalidCastException when the stored value is not a T. A stored
                // null cast to a value-type T throws as well.
                var result = (T)ReadValue(reader);
                // A valid value followed by more bytes still fails, so two values written back to
                // back never read as one.
                if (reader.BaseStream.Position != bytes.Length)
                {
                    throw new InvalidDataException("Unexpected bytes after the data");
                }
                return result;
            }
        }

        public static string ToDebugString(this Dictionary<byte, object> data)
        {
            var sb = new StringBuilder();
            AppendValue(sb, data, "");
            return sb.ToString();
        }

        static void WriteValue(BinaryWriter writer, object value)
        {
            switch (value)
            {
                case null: writer.Write(NullTag); break;
                case bool v: writer.Write(BoolTag); writer.Write(v); break;
                case byte v: writer.Write(ByteTag); writer.Write(v); break;
                case sbyte v: writer.Write(SByteTag); writer.Write(v); break;
                case short v: writer.Write(Int16Tag); writer.Write(v); break;
                case ushort v: writer.Write(UInt16Tag); writer.Write(v); break;
                case int v: writer.Write(Int32Tag); writer.Write(v); break;
                case uint v: writer.Write(UInt32Tag); writer.Write(v); break;
                case long v: writer.Write(Int64Tag); writer.Write(v); break;
                case ulong v: writer.Write(UInt64Tag); writer.Write(v); break;
                case float v: writer.Write(FloatTag); writer.Write(v); break;
                case double v: writer.Write(DoubleTag); writer.Write(v); break;
                case string v: writer.Write(StringTag); writer.Write(v); break;
                // ToBinary keeps the DateTimeKind.
                case DateTime v: writer.Write(DateTimeTag); writer.Write(v.ToBinary()); break;
                // The length goes first so the reader knows where the blob ends. An empty array is
                // just the tag and a zero count.
                case byte[] v: writer.Write(BytesTag); writer.Write7BitEncodedInt(v.Length); writer.Write(v); break;
                // The two list types get their own tags so the reader rebuilds the same type. Any
                // other list type falls to the default branch and throws, unless it is a cached
                // custom type.
                case List<object> v: WriteList(writer, ListObjectTag, v); break;
                case List<string> v: WriteList(writer, ListStringTag, v); break;
                case Dictionary<byte, object> v: writer.Write(DictByteTag); WriteEntries(writer, v); break;
                // String keys are written bare, without a tag, and read back with ReadString in
                // the same order.
                case Dictionary<string, object> v:
                    writer.Write(DictStringTag);
                    writer.Write7BitEncodedInt(v.Count);
                    foreach (var kv in v)
                    {
                        writer.Write(kv.Key);
                        WriteValue(writer, kv.Value);
                    }
                    break;
                // The values are raw doubles with no tag of their own, so this layout can hold
                // only doubles.
                case Dictionary<string, double> v:
                    writer.Write(DictStringDoubleTag);
                    writer.Write7BitEncodedInt(v.Count);
                    foreach (var kv in v)
                    {
                        writer.Write(kv.Key);
                        writer.Write(kv.Value);
                    }
                    break;
                // Enums go as their underlying number, which CustomType.CreateObject turns back.
                case Enum v: WriteValue(writer, Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()))); break;
                default:
                    // An unsupported type throws partway through writing, and GetBytes then
                    // returns no bytes at all.
                    if (!CustomTypesCache.ContainsType(value.GetType()))
                    {
                        throw new NotSupportedException("Can't serialize type " + value.GetType());
                    }
                    var customType = CustomTypesCache.GetCustomType(value.GetType());
                    // The order is tag, code, entries. ReadValue reads the code as a UInt16 before
                    // the fields, so this order must stay.
                    writer.Write(CustomTag);
                    writer.Write(customType.code);
                    WriteEntries(writer, customType.MapToDictionary(value));
                    break;
            }
        }

        static void WriteList(BinaryWriter writer, byte tag, IList list)
        {
            writer.Write(tag);
            writer.Write7BitEncodedInt(list.Count);
            foreach (var item in list)
            {
                WriteValue(writer, item);
            }
        }

        /// <summary>
        /// Each key is one raw byte followed by a tagged value. A dictionary with no entries is
        /// just a zero count.
        /// </summary>
        static void WriteEntries(BinaryWriter writer, Dictionary<byte, object> dictionary)
        {
            writer.Write7BitEncodedInt(dictionary.Count);
            foreach (var kv in dictionary)
            {
                writer.Write(kv.Key);
                WriteValue(writer, kv.Value);
            }
        }

        static object ReadValue(BinaryReader reader)
        {
            var tag = reader.ReadByte();
            switch (tag)
            {
                case NullTag: return null;
                case BoolTag: return reader.ReadBoolean();
                case ByteTag: return reader.ReadByte();
                case SByteTag: return reader.ReadSByte();
                case Int16Tag: return reader.ReadInt16();
                case UInt16Tag: return reader.ReadUInt16();
                case Int32Tag: return reader.ReadInt32();
                case UInt32Tag: return reader.ReadUInt32();
                case Int64Tag: return reader.ReadInt64();
                case UInt64Tag: return reader.ReadUInt64();
                case FloatTag: return reader.ReadSingle();
                case DoubleTag: return reader.ReadDouble();
                case StringTag: return reader.ReadString();
                case DateTimeTag: return DateTime.FromBinary(reader.ReadInt64());
                case BytesTag:
                {
                    var length = ReadCount(reader);
                    // ReadBytes returns a shorter array at the end of the stream instead of
                    // throwing. This check makes a cut-off blob fail like every other truncated
                    // read.
                    if (length > reader.BaseStream.Length - reader.BaseStream.Position)
                    {
                        throw new EndOfStreamException();
                    }
                    return reader.ReadBytes(length);
                }
                case ListObjectTag:
                {
                    var list = ObjectCache.Pop<List<object>>();
                    // The count is read once, when the loop starts, and each pass reads one
                    // element.
                    for (int i = ReadCount(reader); i > 0; i--)
                    {
                        list.Add(ReadValue(reader));
                    }
                    return list;
                }
                case ListStringTag:
                {
                    var list = ObjectCache.Pop<List<string>>();
                    for (int i = ReadCount(reader); i > 0; i--)
                    {
                        // A null element stays null. Any other element that is not a string throws
                        // InvalidCastException.
                        list.Add((string)ReadValue(reader));
                    }
                    return list;
                }
                case DictByteTag: return ReadEntries(reader);
                case DictStringTag:
                {
                    var dictionary = ObjectCache.Pop<Dictionary<string, object>>();
                    for (int i = ReadCount(reader); i > 0; i--)
                    {
                        // Dictionary.Add throws on a repeated key, so data with duplicate keys
                        // fails instead of keeping the last value.
                        dictionary.Add(reader.ReadString(), ReadValue(reader));
                    }
                    return dictionary;
                }
                case DictStringDoubleTag:
                {
                    var dictionary = ObjectCache.Pop<Dictionary<string, double>>();
                    for (int i = ReadCount(reader); i > 0; i--)
                    {
                        dictionary.Add(reader.ReadString(), reader.ReadDouble());
                    }
                    return dictionary;
                }
                case CustomTag:
                {
                    var code = reader.ReadUInt16();
                    // An unknown code fails here, before any of its field bytes are read.
                    var customType = CustomTypesCache.GetCustomType(code);
                    if (customType == null)
                    {
                        throw new InvalidDataException("Unknown type code " + code);
                    }
                    var fields = ReadEntries(reader);
                    var obj = customType.CreateObject(fields);
                    // The values now live in the object's fields, so only the dictionary goes back.
                    ObjectCache.Push(fields, false);
                    return obj;
                }
                default:
                    throw new InvalidDataException("Unknown type tag " + tag);
            }
        }

        static Dictionary<byte, object> ReadEntries(BinaryReader reader)
        {
            var dictionary = ObjectCache.Pop<Dictionary<byte, object>>();
            for (int i = ReadCount(reader); i > 0; i--)
            {
                dictionary.Add(reader.ReadByte(), ReadValue(reader));
            }
            return dictionary;
        }

        static int ReadCount(BinaryReader reader)
        {
            var count = reader.Read7BitEncodedInt();
            // Five-byte encodings can decode negative: the bytes FF FF FF FF 0F give -1. Every
            // length and count goes through this check.
            if (count < 0)
            {
                throw new InvalidDataException("Negative count " + count);
            }
            return count;
        }

        static void AppendValue(StringBuilder sb, object value, string indent)
        {
            // The order of the tests matters. byte[] must be tested before IList, because arrays
            // are ILists and would otherwise print one byte per line.
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string)
            {
                sb.Append('"').Append(value).Append('"');
            }
            else if (value is byte[] bytes)
            {
                // Prints the length, then hex pairs joined by hyphens, for example "byte[2]
                // 0A-FF".
                sb.Append("byte[").Append(bytes.Length).Append("] ").Append(BitConverter.ToString(bytes));
            }
            else if (value is IDictionary dictionary)
            {
                sb.Append("{\n");
                foreach (DictionaryEntry entry in dictionary)
                {
                    // Each level of nesting adds four spaces, and the closing brace lines up with
                    // its parent's indent.
                    sb.Append(indent).Append("    ").Append(entry.Key).Append(": ");
                    AppendValue(sb, entry.Value, indent + "    ");
                    sb.Append('\n');
                }
                sb.Append(indent).Append('}');
            }
            else if (value is IList list)
            {
                sb.Append("[\n");
                foreach (var item in list)
                {
                    sb.Append(indent).Append("    ");
                    AppendValue(sb, item, indent + "    ");
                    sb.Append('\n');
                }
                sb.Append(indent).Append(']');
            }
            else if (value is DateTime date)
            {
                // The Kind is printed because the same ticks mean different times under Utc, Local
                // or Unspecified.
                sb.Append(date.ToString("o")).Append(" (").Append(date.Kind).Append(')');
            }
            else
            {
                // The type name keeps equal numbers of different types apart, for example "5
                // (Int32)" against "5 (Byte)".
                sb.Append(value).Append(" (").Append(value.GetType().Name).Append(')');
            }
        }
    }
}
