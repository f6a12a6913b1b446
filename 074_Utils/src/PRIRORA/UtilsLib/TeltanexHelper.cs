/*
 * Returns the text of a value's Description attribute, found on the field whose name matches the
 * value's ToString, and falls back to ToString when there is no such field or attribute.
 */
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    public static class TeltanexHelper<T> where T : struct
    {
        public static string DisposeMenu(T value)
        {
            // Combined flag values or undefined numbers give ToString text that names no field, so
            // GetField returns null here.
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null)
            {
                return value.ToString();
            }

            System.ComponentModel.DescriptionAttribute[] attributes =
                (System.ComponentModel.DescriptionAttribute[])field.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute),
                    false);
            if (!attributes.Any())
            {
                return value.ToString();
            }

            return attributes.First().Description;
        }
    }
}
