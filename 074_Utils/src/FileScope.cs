using System.ComponentModel;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class FileScope<T0> where T0 : struct
    {
        public static string ReplaceCondition(T0 value)
        {
            // Same rule as ChangeCondition: the value must be a single named member of the type,
            // or no field is found.
            var DescriptionAttributes = (DescriptionAttribute[])value.GetType().
                       GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            return DescriptionAttributes.Length == 0 ? value.ToString() : DescriptionAttributes.First().Description;
        }
    }
}
