/*
 * On first use of the class, builds a registry of every type carrying
 * BinarySerializableTypeAttribute in the assemblies loaded at that moment, indexed both by type
 * code and by Type. Each registered type is instantiated once to record its fields' default
 * values, so it needs a parameterless constructor. Assemblies loaded later are not scanned. After
 * that, lookups only read the two dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BinarySerialization
{
    internal static class CustomTypesCache
    {
        static CustomTypesCache()
        {
            // Static field initializers run before this body, so both dictionaries exist when they
            // are locked and filled here.
            lock (_customTypes)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        var attr = Attribute.GetCustomAttribute(type, typeof(BinarySerializableTypeAttribute)) as BinarySerializableTypeAttribute;
                        if (attr != null)
                        {
                            var ct = new CustomType(type, attr.Code);
                            var obj = Activator.CreateInstance(type);

                            //Ищем поля с аттрибутом FieldCode
                            foreach (var field in type.GetFields())
                            {
                                // Only public fields are examined, since GetFields is called
                                // without binding flags.
                                var fieldCodeAttr = Attribute.GetCustomAttribute(field, typeof(FieldCodeAttribute)) as FieldCodeAttribute;
                                if (fieldCodeAttr != null)
                                {
                                    // A repeated field code keeps the first field found and drops
                                    // the later one with a console message.
                                    if (ct.fields.ContainsKey(fieldCodeAttr.Code))
                                    {
                                        Console.WriteLine("BinarySerialization: Code for field " + field.Name + " of class " + type + " already exists!");
                                        continue;
                                    }

                                    var defaultValue = field.GetValue(obj);
                                    var cf = new CustomField { defaultValue = defaultValue, fieldInfo = field, code = fieldCodeAttr.Code };
                                    ct.fields.Add(fieldCodeAttr.Code, cf);
                                }
                            }

                            // A type whose code is already registered is skipped entirely, so the
                            // first type scanned with that code is the one used for decoding.
                            if (_customTypeCodes.ContainsKey(ct.code))
                            {
                                Console.WriteLine("BinarySerialization: Code of class " + type + " already exists!");
                                continue;
                            }

                            _customTypeCodes.Add(ct.code, ct);
                            _customTypes.Add(ct.type, ct);

                        }
                    }

                }

                Console.WriteLine("BinarySerialization: finded " + _customTypes.Count + " custom types.");
            }
        }

        readonly static Dictionary<ushort, CustomType> _customTypeCodes = new Dictionary<ushort, CustomType>();
        readonly static Dictionary<Type, CustomType> _customTypes = new Dictionary<Type, CustomType>();


        public static bool ContainsType(Type t)
        {
            return _customTypes.ContainsKey(t);
        }

        /// <summary>
        /// Throws KeyNotFoundException for unregistered types; call ContainsType first.
        /// </summary>
        public static CustomType GetCustomType(Type t)
        {
            return _customTypes[t];
        }

        /// <summary>
        /// Unlike the Type overload, an unknown code is logged and null is returned, so callers
        /// must check for null.
        /// </summary>
        public static CustomType GetCustomType(ushort code)
        {
            try
            {
                return _customTypeCodes[code];
            }
            catch
            {
                Console.WriteLine("BinaryDeserialization: Class with code " + code + " not found!");
            }
            return null;
        }
    }
}
