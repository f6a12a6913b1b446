/*
 * Immutable pair of an attribute instance and a value, as EditorType.ConnectStream builds it from
 * a property's attribute and the property's current value.
 */
using System;
namespace PRIRORA.UtilsLib
{
    public class FunctionType<TAttribute, TValue> where TAttribute : Attribute
    {
        public readonly TAttribute currentCategory;
        public readonly TValue generatorHeader;

        public FunctionType(TAttribute attribute, TValue value)
        {
            currentCategory = attribute;
            generatorHeader = value;
        }
    }
}
