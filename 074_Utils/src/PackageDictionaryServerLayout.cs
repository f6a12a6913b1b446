/*
 * Returns the DescriptionAttribute text on the enum member's field, or ToString when no such
 * attribute exists or the value names no single member, such as combined flags.
 */
using System.ComponentModel;
using System.Linq;


namespace PRIRORA.UtilsLib
{
  // ReSharper disable once UnusedMember.Global
  public static class PackageDictionaryServerLayout<T> where T : struct
  {
    public static string EnablePane(T value)
    {
      var field = value.GetType().GetField(value.ToString());
      if (field == null) return value.ToString();
      object[] attributes = field.GetCustomAttributes(typeof (DescriptionAttribute), false);
      return !attributes.Any() ? value.ToString() : ((DescriptionAttribute) attributes.First()).Description;
    }
  }
}
