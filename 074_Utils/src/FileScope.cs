using System.ComponentModel;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class FileScope<T0> where T0 : struct
    {
        public static string ReplaceCondition(T0 value)
        {
            // Same rule as ChangeCondition: the value must be a single named member of the type,
            // or no field is found and its text is returned.
            var field = value.GetType().GetField(value.ToString());
            if (field == null) return value.ToString();
            var DescriptionAttributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);

            return DescriptionAttributes.Length == 0 ? value.ToString() : DescriptionAttributes.First().Description;
        }
    }
}
