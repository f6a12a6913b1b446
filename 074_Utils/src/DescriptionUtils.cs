/*
 * Turns an enum value into display text by reading the DescriptionAttribute on the field whose
 * name matches the value's ToString result, and falls back to that string when there is no such
 * field or attribute. The extension method handles any Enum; the generic class does the same for
 * any struct value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    public static class DiskContext
    {
        public static string GetDescription(this Enum value)
        {
            // Combined flag values, numbers with no named member and non-enum structs give no
            // matching field, so the plain ToString text is returned.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            if (fi == null)
            {
                return value.ToString();
            }
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
  
            return attributes.Any() ? attributes.First().Description : value.ToString();
        }
    }

    public static class TreeNodeDictionary<T> where T : struct
    {
        public static string GetDescription(T value)
        {            
            FieldInfo fi = value.GetType().GetField(value.ToString());
            if (fi == null)
            {
                return value.ToString();
            }
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Any() ? attributes.First().Description : value.ToString();
        }
    }
}
