/*
 * Bundles an Attribute instance with a value of any type; both public fields are readonly, so a
 * pair cannot change after construction.
 */
using System;

namespace PRIRORA.UtilsLib
{
    // <summary>
    // 
    // An attribute/value pair.
    // 
    // </summary>
    public class ConnectionAttribute<TAttribute, TValue> where TAttribute : Attribute
    {
        public readonly TAttribute Attribute;
        public readonly TValue Value;


        public ConnectionAttribute(TAttribute attribute, TValue value)
        {
            Attribute = attribute;
            Value = value;
        }
    }
}
