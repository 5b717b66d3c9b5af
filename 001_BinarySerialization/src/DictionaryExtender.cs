/*
 * Offers typed getters over Dictionary<string, object> and Dictionary<byte, object>, converting
 * each stored object with System.Convert, so that, for example, a stored long can be read as int.
 * Getters that index directly throw KeyNotFoundException on a missing key. GetByteArray, GetDate,
 * the string-keyed GetString and Bytes instead return null or a default. Conversions that do not
 * fit throw, such as OverflowException when reading 300 as a byte.
 */
using System.Collections.Generic;
using System;

namespace BinarySerialization
{
    public static class DictionaryExtender
    {
        /// <summary>
        /// Returns the same dictionary so calls chain, for example d.Set("a", 1).Set("b", 2); an
        /// existing key is overwritten.
        /// </summary>
        public static Dictionary<string, object> Set(this Dictionary<string, object> dictionary, string key, object value)
        {
            dictionary[key] = value;
            return dictionary;
        }

        /// <summary>
        /// Convert.ToBoolean treats any nonzero number as true and parses strings such as "True"; a
        /// null stored value gives false.
        /// </summary>
        public static bool GetBool(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToBoolean(dictionary[key]);
        }

        public static byte GetByte(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToByte(dictionary[key]);
        }
        
        public static byte[] GetByteArray(this Dictionary<string, object> dictionary, string key)
        {
            // The as cast yields null both for a missing key and for a value of another type.
            return dictionary.ContainsKey (key) ? dictionary[key] as byte[] : null;
        }
        
        public static sbyte GetSByte(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToSByte(dictionary[key]);
        }

        public static short GetInt16(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToInt16(dictionary[key]);
        }

        public static ushort GetUInt16(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToUInt16(dictionary[key]);
        }
        
        /// <summary>
        /// Convert.ToInt32 rounds a double to the nearest even integer, so 2.5 becomes 2 and 3.5
        /// becomes 4.
        /// </summary>
        public static int GetInt32(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToInt32(dictionary[key]);
        }

        public static uint GetUInt32(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToUInt32(dictionary[key]);
        }

        public static long GetInt64(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToInt64(dictionary[key]);
        }

        /// <summary>
        /// Negative stored values, such as -1, throw OverflowException.
        /// </summary>
        public static ulong GetUInt64(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToUInt64(dictionary[key]);
        }

        /// <summary>
        /// A missing key gives null, unlike the byte-keyed overload, which throws.
        /// </summary>
        public static string GetString(this Dictionary<string, object> dictionary, string key)
        {
            object value;
            if (!dictionary.TryGetValue(key, out value))
            {
                return null;
            }
            return Convert.ToString(value);
        }

        /// <summary>
        /// A stored double is narrowed to float, losing precision rather than throwing.
        /// </summary>
        public static float GetFloat(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToSingle(dictionary[key]);
        }
        
        public static double GetDouble(this Dictionary<string, object> dictionary, string key)
        {
            return Convert.ToDouble(dictionary[key]);
        }

        /// <summary>
        /// A missing key returns default(DateTime), the minimum date, instead of throwing.
        /// </summary>
        public static DateTime GetDate(this Dictionary<string, object> dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
                return Convert.ToDateTime(dictionary[key]);
            else
                return new DateTime();
        }

        /// <summary>
        /// The byte-keyed getters apply the same conversions as the string-keyed ones above.
        /// </summary>
        public static bool GetBool(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToBoolean(dictionary[key]);
        }

        public static byte GetByte(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToByte(dictionary[key]);
        }
        
        public static byte[] GetByteArray(this Dictionary<byte, object> dictionary, byte key)
        {
            return dictionary.ContainsKey (key) ? dictionary[key] as byte[] : null;
        }
        
        public static sbyte GetSByte(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToSByte(dictionary[key]);
        }

        public static short GetInt16(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToInt16(dictionary[key]);
        }

        public static ushort GetUInt16(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToUInt16(dictionary[key]);
        }
        
        public static int GetInt32(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToInt32(dictionary[key]);
        }

        public static uint GetUInt32(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToUInt32(dictionary[key]);
        }

        public static long GetInt64(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToInt64(dictionary[key]);
        }

        public static ulong GetUInt64(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToUInt64(dictionary[key]);
        }

        /// <summary>
        /// Throws on a missing key, unlike the string-keyed GetString.
        /// </summary>
        public static string GetString(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToString(dictionary[key]);
        }

        public static float GetFloat(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToSingle(dictionary[key]);
        }
        
        public static double GetDouble(this Dictionary<byte, object> dictionary, byte key)
        {
            return Convert.ToDouble(dictionary[key]);
        }

        public static DateTime GetDate(this Dictionary<byte, object> dictionary, byte key)
        {
            if (dictionary.ContainsKey(key))
                return Convert.ToDateTime(dictionary[key]);
            else
                return new DateTime();
        }

        /// <summary>
        /// An unboxing cast with no conversion: the stored value must be exactly a TimeSpan,
        /// otherwise InvalidCastException; a missing key throws.
        /// </summary>
        public static TimeSpan TimeSpan(this Dictionary<string, object> dic, string key)
        {
            return (TimeSpan) dic[key];
        }

        /// <summary>
        /// Same result as the string-keyed GetByteArray: null for a missing key or a value that is
        /// not a byte array.
        /// </summary>
        public static byte[] Bytes(this Dictionary<string, object> dic, string key)
        {
            if (!dic.ContainsKey (key))
                return null;
            return dic[key] as byte[];
        }
    }
}
