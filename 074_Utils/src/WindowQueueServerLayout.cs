/*
 * Returns the DescriptionAttribute text on an enum value's field, or ToString when the attribute
 * is absent or no field matches the value's name.
 */
using System;
using System.ComponentModel;
using System.Linq;


namespace PRIRORA.UtilsLib
{
  public static class WindowQueueServerLayout
  {
    public static string EnablePane(this Enum value)
    {
      var field = value.GetType().GetField(value.ToString());
      object[] attributes = field?.GetCustomAttributes(typeof(DescriptionAttribute), false) ?? new object[0];
      return !attributes.Any() ? value.ToString() : ((DescriptionAttribute) attributes.First()).Description;
    }
  }
}
