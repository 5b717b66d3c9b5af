using System;

/// <summary>
/// Marks a field or property that JSONExtender.ToJSON leaves out.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class NotSerializeAttribute : Attribute
{
}
