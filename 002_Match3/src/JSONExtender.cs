/*
 * Converts between the decoded JSON tree of Hashtables, ArrayLists and primitives and typed
 * objects, and writes values back out as JSON text. Reading goes through LoadInto and
 * ConvertValue, which call each other for nested objects and lists and match JSON keys to public
 * field names. Writing starts at ToJSON, which picks the starting depth and hands off to
 * WriteValue. WriteValue recurses through WriteObject for dictionaries and plain objects, while
 * NewLine and WriteString handle layout and escaping. The only state is the StringBuilder passed
 * down through a single ToJSON call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// Reads JSON.JsonDecode's output (Hashtable, ArrayList, double, string, bool, null) into objects
/// and writes objects and Hashtables back as JSON.
/// </summary>
public static class JSONExtender
{
    /// <summary>
    /// Copies the values onto the target's public fields of the same name; the others keep their
    /// values.
    /// </summary>
    public static void LoadInto(this Hashtable data, object target)
    {
        // Only public instance fields are filled here, though ToJSON also writes read-write
        // properties, so a property is written out but not read back in.
        foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // A field with no matching key keeps its current value, so values set by the
            // constructor survive partial data.
            if (data.ContainsKey(field.Name))
            {
                field.SetValue(target, ConvertValue(data[field.Name], field.FieldType));
            }
        }
    }

    public static List<T> ToList<T>(this ArrayList list)
    {
        // A null list gives null; otherwise the ArrayList branch of ConvertValue builds the typed
        // list.
        return (List<T>)ConvertValue(list, typeof(List<T>));
    }

    static object ConvertValue(object value, Type type)
    {
        // A value that already fits the type is returned unchanged, e.g. a string for a string
        // field or a Hashtable for a Hashtable field.
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }
        if (type.IsEnum)
        {
            // JSON numbers arrive as doubles, so Convert.ToInt64 turns 2.0 into 2, which then
            // becomes the enum member with that value.
            return Enum.ToObject(type, Convert.ToInt64(value));
        }
        if (value is Hashtable)
        {
            // The target type needs a public parameterless constructor, and its fields are then
            // filled recursively.
            object obj = Activator.CreateInstance(type);
            ((Hashtable)value).LoadInto(obj);
            return obj;
        }
        if (value is ArrayList)
        {
            IList result = (IList)Activator.CreateInstance(type);
            // The target must be a generic list type with a parameterless constructor, and its
            // first generic argument decides how each item converts, e.g. List<int> turns each
            // double item into an int.
            Type elementType = type.GetGenericArguments()[0];
            foreach (object item in (ArrayList)value)
            {
                result.Add(ConvertValue(item, elementType));
            }
            return result;
        }

        // What remains are primitive changes such as double to int or float. Convert.ChangeType
        // rounds a fractional double to the nearest integer, with ties going to even, so 2.5
        // becomes 2.
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    public static Hashtable GetHashtable(this Hashtable data, string key)
    {
        return data[key] as Hashtable;
    }

    public static ArrayList GetArray(this Hashtable data, string key)
    {
        return data[key] as ArrayList;
    }

    public static int GetInt(this Hashtable data, string key)
    {
        // Hashtable gives null for a missing key and Convert.ToInt32 turns null into 0, so an
        // absent key reads as 0.
        return Convert.ToInt32(data[key], CultureInfo.InvariantCulture);
    }

    public static string GetString(this Hashtable data, string key)
    {
        // A missing or null value gives null rather than an empty string.
        return data[key] == null ? null : Convert.ToString(data[key], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Writes a Hashtable, a list or an object (its public fields and read-write properties, except
    /// those marked [NotSerialize]) as JSON; enums are written as numbers.
    /// </summary>
    public static string ToJSON(this object obj, bool pretty = false)
    {
        var builder = new StringBuilder();
        // Pretty output starts at depth 0, and -1 marks compact mode, which is passed on to every
        // nested value.
        WriteValue(builder, obj, pretty ? 0 : -1);
        return builder.ToString();
    }

    /// <summary>
    /// indent is the nesting depth, or -1 for compact output.
    /// </summary>
    static void WriteValue(StringBuilder builder, object value, int indent)
    {
        // The order of these tests matters. Strings, bools and enums are all IConvertible, and a
        // Hashtable is also IEnumerable, so each is caught before the broader case; otherwise a
        // bool would come out as True and an enum by its name.
        if (value == null)
        {
            builder.Append("null");
        }
        else if (value is string)
        {
            WriteString(builder, (string)value);
        }
        else if (value is bool)
        {
            builder.Append((bool)value ? "true" : "false");
        }
        else if (value is Enum)
        {
            builder.Append(Convert.ToInt64(value));
        }
        else if (value is IConvertible)
        {
            builder.Append(((IConvertible)value).ToString(CultureInfo.InvariantCulture));
        }
        else if (value is IDictionary)
        {
            var entries = new List<KeyValuePair<string, object>>();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                // Keys of any type are written as their invariant-culture string, since JSON
                // object keys must be strings.
                entries.Add(new KeyValuePair<string, object>(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), entry.Value));
            }
            WriteObject(builder, entries, indent);
        }
        else if (value is IEnumerable)
        {
            builder.Append('[');
            bool first = true;
            foreach (object item in (IEnumerable)value)
            {
                builder.Append(first ? "" : ",");
                NewLine(builder, indent + 1);
                WriteValue(builder, item, indent < 0 ? -1 : indent + 1);
                first = false;
            }
            // An empty list gets no line break and stays as [].
            if (!first)
            {
                NewLine(builder, indent);
            }
            builder.Append(']');
        }
        else
        {
            var entries = new List<KeyValuePair<string, object>>();
            // Public fields are written first, then properties, each in the order reflection
            // returns them.
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.IsDefined(typeof(NotSerializeAttribute), true))
                {
                    entries.Add(new KeyValuePair<string, object>(field.Name, field.GetValue(value)));
                }
            }
            foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue with no index arguments cannot read them,
                // and read-only or write-only properties are left out as well.
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 && !property.IsDefined(typeof(NotSerializeAttribute), true))
                {
                    entries.Add(new KeyValuePair<string, object>(property.Name, property.GetValue(value, null)));
                }
            }
            WriteObject(builder, entries, indent);
        }
    }

    static void WriteObject(StringBuilder builder, List<KeyValuePair<string, object>> entries, int indent)
    {
        builder.Append('{');
        for (int i = 0; i < entries.Count; i++)
        {
            builder.Append(i > 0 ? "," : "");
            NewLine(builder, indent + 1);
            WriteString(builder, entries[i].Key);
            builder.Append(indent < 0 ? ":" : ": ");
            WriteValue(builder, entries[i].Value, indent < 0 ? -1 : indent + 1);
        }
        if (entries.Count > 0)
        {
            NewLine(builder, indent);
        }
        builder.Append('}');
    }

    static void NewLine(StringBuilder builder, int indent)
    {
        if (indent >= 0)
        {
            // Each depth level adds four spaces, so depth 2 gives a newline followed by eight
            // spaces.
            builder.Append('\n').Append(' ', indent * 4);
        }
    }

    static void WriteString(StringBuilder builder, string text)
    {
        builder.Append('"');
        foreach (char c in text)
        {
            switch (c)
            {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c < ' ')
                    {
                        builder.Append("\\u").Append(((int)c).ToString("x4"));
                    }
                    else
                    {
                        builder.Append(c);
                    }
                    break;
            }
        }
        builder.Append('"');
    }
}
