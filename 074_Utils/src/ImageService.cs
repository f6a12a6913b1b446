/*
 * Holds an attribute instance and an associated value together in two public readonly fields.
 */
using System;
namespace PRIRORA.UtilsLib
{
    public class ImageService<TAttribute, TValue> where TAttribute: Attribute
    {
        public readonly TAttribute currentFilter;
        public readonly TValue wrapperList;
        public ImageService(TAttribute attribute, TValue value)
        {
            currentFilter = attribute;
            wrapperList = value;
        }
    }
}
