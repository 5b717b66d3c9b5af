/*
 * Holds the reflection map for one serializable type and converts between its instances and
 * code-keyed dictionaries. MapToDictionary reads every registered field and keeps only values that
 * differ from the default captured at registration. CreateObject builds a fresh instance and
 * writes back the dictionary's entries, so omitted fields keep whatever the parameterless
 * constructor set. Failures are logged per field and do not stop the object from being built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BinarySerialization
{
    internal class CustomField
    {
        public FieldInfo fieldInfo;
        public byte code;
        /// <summary>
        /// Value the field had on an instance freshly created with the parameterless constructor;
        /// lets unchanged fields be left out of the dictionary.
        /// </summary>
        public object defaultValue;
    }

    /// <summary>
    /// Класс для сериализации
    /// </summary>
    internal class CustomType
    {
        public ushort code;
        public Type type;

        public Dictionary<byte, CustomField> fields = new Dictionary<byte, CustomField>();

        public CustomType(Type type, ushort code)
        {
            this.type = type;
            this.code = code;
        }

        /// <summary>
        /// Преобразуем в словарь
        /// </summary>
        public Dictionary<byte, object> MapToDictionary(object obj)
        {
            Dictionary<byte, object> collection = new Dictionary<byte, object>();
            foreach (var field in fields)
            {
                var value = field.Value.fieldInfo.GetValue(obj);
                if (value != null)
                {
                    // Boxed values compare by value: an int field with default 0 and value 0 is
                    // skipped, while value 5 is stored under its code.
                    if (!value.Equals(field.Value.defaultValue))
                    {
                        collection.Add(field.Key, value);
                    }
                }
                else
                {
                    // A null value is stored only when the default is not null, so CreateObject
                    // can overwrite a non-null constructor value with null.
                    if (field.Value.defaultValue != null)
                    {
                        collection.Add(field.Key, value);
                    }
                }
            }
            return collection;
        }

        /// <summary>
        /// Создаем экземпляр класса
        /// </summary>
        public object CreateObject(Dictionary<byte, object> propertiesCollection)
        {
            var obj = Activator.CreateInstance(type);

            foreach (var property in propertiesCollection)
            {
                if (fields.ContainsKey(property.Key))
                {
                    var field = fields[property.Key];
                    try
                    {

                        var value = property.Value;

                        // A numeric value is converted with Enum.ToObject, so 2 becomes the enum
                        // member whose value is 2 before assignment.
                        if (field.fieldInfo.FieldType.IsEnum)
                        {
                            field.fieldInfo.SetValue(obj, Enum.ToObject(field.fieldInfo.FieldType, value));
                        }
                        else
                        {
                            field.fieldInfo.SetValue(obj, value);
                        }

                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.Log("BinaryDeserialization: Failed to load field with code " + property.Key
                                               + " for class " + type + "\r\n" + ex);
                    }

                }
                else
                {
                    Console.WriteLine("BinaryDeserialization: Class " + type + " has no field with code " + property.Key + "!");
                }

            }
            return obj;
        }
    }
}
