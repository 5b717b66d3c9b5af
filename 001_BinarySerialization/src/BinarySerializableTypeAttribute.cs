/*
 * Marks a class or struct as serializable under a numeric type code, which CustomTypesCache reads
 * to register it.
 */
using System;

namespace BinarySerialization
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class BinarySerializableTypeAttribute : Attribute
    {
        public BinarySerializableTypeAttribute(ushort code)
        {
            Code = code;
        }

        public ushort Code { get; private set; }
    }
}
