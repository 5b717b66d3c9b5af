/*
 * Tags a field with a byte code that CustomTypesCache maps to that field within its serializable
 * type.
 */
using System;

namespace BinarySerialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldCodeAttribute : Attribute
    {
        public FieldCodeAttribute(byte code)
        {
            Code = code;
        }

        public byte Code { get; private set; }
    }
}
