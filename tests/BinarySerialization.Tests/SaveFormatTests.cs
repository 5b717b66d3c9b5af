/*
 * Checks that a byte-keyed dictionary written with GetBytes and read back with GetObject comes
 * back equal, and that each value keeps its runtime type. The values covered are ints, floats,
 * longs, the smaller integer types, doubles, bools, nulls, byte arrays, nested lists and
 * dictionaries, and DateTimes with their Kind. A class marked with BinarySerializableType and
 * FieldCode round-trips field by field, and fields still at their initial value are left out of
 * the bytes. Unknown type codes, unsupported types and broken byte arrays throw. The typed readers
 * convert between numeric and string values, and on a missing key some throw while others give
 * null or a default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SerializationExtentions;
using Xunit;

namespace BinarySerialization.Tests
{
    /// <summary>
    /// Byte-backed with a gap at 2, so a test can show that an enum value comes back as its
    /// underlying byte 2 and not as Mood.
    /// </summary>
    public enum Mood : byte { Calm, Happy = 2 }

    /// <summary>
    /// The read side uses this code to rebuild the class, and UnknownTypeCodeThrows writes a
    /// different code over it in the bytes.
    /// </summary>
    [BinarySerializableType(60001)]
    public class PetRecord
    {
        /// <summary>
        /// The initializer's 7 is the value left out when writing, so a read that builds a new
        /// PetRecord gets 7 back for a missing id.
        /// </summary>
        [FieldCode(1)] public int id = 7;
        [FieldCode(2)] public string name;
        [FieldCode(3)] public Mood mood;
        [FieldCode(4)] public DateTime born;
    }

    public class SaveFormatTests
    {
        /// <summary>
        /// Writes the dictionary and reads it back as the same top-level shape that every test here
        /// passes in.
        /// </summary>
        static Dictionary<byte, object> RoundTrip(Dictionary<byte, object> data)
        {
            return data.GetBytes().GetObject<Dictionary<byte, object>>();
        }

        [Fact]
        public void SaveDataSurvivesWithItsTypes()
        {
            var now = DateTime.UtcNow;
            var room = new Dictionary<byte, object> { { 0, 2000 }, { 1, true }, { 2, "kitchen" } };
            // A null value inside a nested string-keyed dictionary has to survive too.
            var counters = new Dictionary<string, object> { { "level", 12 }, { "wins", 3 }, { "none", null } };
            var data = new Dictionary<byte, object>
            {
                { 0, 5 }, { 1, 300 }, { 2, 10 }, { 3, 2000 }, { 4, 12.5f }, { 6, now }, { 7, now.AddDays(-3) },
                { 8, 4 }, { 9, -1L }, { 11, 0 }, { 100, new List<object> { room } }, { 101, new List<object>() },
                { 102, counters }, { 103, new List<object> { new List<object> { "first", 1, 2 } } },
            };

            var back = RoundTrip(data);

            Assert.Equal(data, back);
            // These all fit in a byte or short, yet they must come back as int and not be
            // narrowed.
            foreach (var key in new byte[] { 0, 1, 2, 3, 8, 11 })
            {
                Assert.IsType<int>(back[key]);
            }
            Assert.IsType<float>(back[4]);
            Assert.IsType<long>(back[9]);
            Assert.Equal(DateTimeKind.Utc, ((DateTime)back[6]).Kind);
            Assert.IsType<List<object>>(back[100]);
            Assert.IsType<Dictionary<byte, object>>(((List<object>)back[100])[0]);
            var backCounters = Assert.IsType<Dictionary<string, object>>(back[102]);
            Assert.IsType<int>(backCounters["level"]);
            Assert.Equal(12.5f, back.GetFloat(4));
            Assert.Equal(-1L, back.GetInt64(9));
        }

        [Fact]
        public void OtherValueTypesKeepTheirTypes()
        {
            var data = new Dictionary<byte, object>
            {
                { 0, (byte)1 }, { 1, (sbyte)-2 }, { 2, (short)-3 }, { 3, (ushort)4 }, { 4, 5u }, { 5, 6ul }, { 6, 0.25 },
                { 7, false }, { 8, null }, { 9, new byte[] { 1, 2, 3 } }, { 10, new List<string> { "a", null } },
                { 11, new Dictionary<string, double> { { "x", 1.5 } } }, { 12, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local) },
            };

            var back = RoundTrip(data);

            Assert.Equal(data, back);
            foreach (var kv in data)
            {
                // For the null entry both sides give null, so the check holds without a special
                // case.
                Assert.Equal(kv.Value?.GetType(), back[kv.Key]?.GetType());
            }
            Assert.Equal(DateTimeKind.Local, ((DateTime)back[12]).Kind);
            // Passes only if the enum came back as the byte 2, because a boxed Mood would not
            // equal a boxed byte.
            Assert.Equal((byte)2, RoundTrip(new Dictionary<byte, object> { { 0, Mood.Happy } })[0]);
        }

        [Fact]
        public void TaggedTypeRoundTripsAndLeavesOutDefaults()
        {
            // An id of 0 differs from the initializer's 7, so it must be written and read back as
            // 0 and not restored to 7.
            var pet = new PetRecord { id = 0, name = "Rex", mood = Mood.Happy, born = new DateTime(2021, 5, 6, 0, 0, 0, DateTimeKind.Utc) };

            var back = Assert.IsType<PetRecord>(RoundTrip(new Dictionary<byte, object> { { 0, pet } })[0]);

            Assert.Equal(0, back.id);
            Assert.Equal("Rex", back.name);
            Assert.Equal(Mood.Happy, back.mood);
            Assert.Equal(pet.born, back.born);
            Assert.Equal(7, Assert.IsType<PetRecord>(RoundTrip(new Dictionary<byte, object> { { 0, new PetRecord() } })[0]).id);
            // A default instance costs only its two-byte type code over an empty dictionary.
            var empty = new Dictionary<byte, object> { { 0, new Dictionary<byte, object>() } }.GetBytes();
            Assert.Equal(empty.Length + 2, new Dictionary<byte, object> { { 0, new PetRecord() } }.GetBytes().Length);
        }

        [Fact]
        public void UnknownTypeCodeThrows()
        {
            var bytes = new Dictionary<byte, object> { { 0, new PetRecord() } }.GetBytes();
            // dictionary tag, count, key, custom tag, then the code (little endian)
            bytes[4] = 0x39;
            bytes[5] = 0x30;

            // The unknown code fails on reading with InvalidDataException; Version has neither a
            // built-in encoding nor a type code, so writing it fails.
            Assert.Throws<InvalidDataException>(() => bytes.GetObject<Dictionary<byte, object>>());
            Assert.Throws<NotSupportedException>(() => new Dictionary<byte, object> { { 0, new Version() } }.GetBytes());
        }

        /// <summary>
        /// Null, empty, cut-short and altered inputs; any exception type passes, so the test only
        /// requires that none of them reads quietly.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData(new byte[0])]
        [InlineData(new byte[] { 0xFF })]
        [InlineData(new byte[] { 17, 1, 0, 6, 1, 0 })]
        [InlineData(new byte[] { 17, 1, 0, 6, 1, 0, 0, 0, 0 })]
        [InlineData(new byte[] { 17, 1, 0, 14, 100, 1 })]
        [InlineData(new byte[] { 15, 0 })]
        public void MalformedBytesThrow(byte[] bytes)
        {
            Assert.ThrowsAny<Exception>(() => bytes.GetObject<Dictionary<byte, object>>());
        }

        [Fact]
        public void TypedReadersConvertAndHandleMissingKeys()
        {
            var d = new Dictionary<byte, object> { { 1, 5L }, { 2, 2.5 }, { 3, "42" }, { 4, null }, { 5, 300 } };

            // A long 5 reads as an int, a double 2.5 as a float, and the string "42" is parsed
            // into a long.
            Assert.Equal(5, d.GetInt32(1));
            Assert.Equal(2.5f, d.GetFloat(2));
            Assert.Equal(42L, d.GetInt64(3));
            // A null value gives 0, while 300 does not fit in a byte and throws OverflowException.
            Assert.Equal(0, d.GetInt32(4));
            Assert.Throws<OverflowException>(() => d.GetByte(5));
            // For a missing key the readers differ: GetInt32 and GetString throw, GetByteArray
            // gives null and GetDate gives a default DateTime.
            Assert.Throws<KeyNotFoundException>(() => d.GetInt32(9));
            Assert.Throws<KeyNotFoundException>(() => d.GetString(9));
            Assert.Null(d.GetByteArray(9));
            Assert.Equal(new DateTime(), d.GetDate(9));

            // Set returns the dictionary, which allows the chained call; the stored int 1 then
            // reads as true.
            var s = new Dictionary<string, object>().Set("a", 1);
            Assert.True(s.GetBool("a"));
            // On string keys a missing GetString or Bytes gives null, unlike GetString on byte
            // keys; GetInt32 still throws, and an int cannot be read as a TimeSpan.
            Assert.Null(s.GetString("x"));
            Assert.Null(s.Bytes("x"));
            Assert.Throws<KeyNotFoundException>(() => s.GetInt32("x"));
            Assert.Throws<InvalidCastException>(() => s.TimeSpan("a"));
        }
    }
}
