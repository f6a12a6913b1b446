/*
 * Turns an enum value into display text. When this instance prefers a short description and the
 * member carries ShortDescriptionAttribute, that text is used; otherwise the DescriptionAttribute
 * text is used, and failing that the member name. The member's field is found from the value
 * itself, or from an enum Type given as the parameter, which also lets a plain underlying number
 * be converted. Failures are traced and yield UnsetValue.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using GUIUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils
{
  public sealed class EnumDescriptionConverter : IValueConverter
  {
    /// <summary>
    /// There is one shared instance for each preference, and the public constructor allows more.
    /// </summary>
    private static readonly EnumDescriptionConverter s_instance = new EnumDescriptionConverter(false);
    private static readonly EnumDescriptionConverter s_shortDescriptionInstance = new EnumDescriptionConverter(true);
    private readonly bool m_preferShortDescription;

    public static EnumDescriptionConverter Instance => s_instance;
    public static EnumDescriptionConverter ShortDescriptionInstance => s_shortDescriptionInstance;

    public EnumDescriptionConverter(bool preferShortDescription = false)
    {
      this.m_preferShortDescription = preferShortDescription;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // UnsetValue passes through without a trace.
      if (value == DependencyProperty.UnsetValue)
      {
        return DependencyProperty.UnsetValue;
      }

      try
      {
        if (value != null)
        {
          var enumString = string.Empty;
          FieldInfo fi = null;

          // Selected Enumeration type in converter parameter
          if (parameter == null)
          {
            // A flags combination such as "A, B", or a number with no named member, names no
            // field, so fi stays null and the error at the end is reported.
            enumString = value.ToString();
            fi = value.GetType().GetField(enumString);
          }
          else if (parameter is Type enumType && enumType.IsEnum == true)
          {
            // Enum.GetName returns null for a value with no named member; GetField(null) then
            // throws, and the catch returns UnsetValue. A parameter that is not an enum Type
            // leaves fi null.
            enumString = Enum.GetName(enumType, value);
            fi = enumType.GetField(enumString);
          }

          if (fi != null)
          {
            if (m_preferShortDescription == true)
            {
              // Attributes are read from the field only, without inheritance, and only the first
              // match is used.
              ShortDescriptionAttribute shortAttr = (ShortDescriptionAttribute)fi.GetCustomAttributes(typeof(ShortDescriptionAttribute), false).FirstOrDefault();
              if (shortAttr != null)
              {
                return shortAttr.ShortDescription;
              }
            }

            DescriptionAttribute attr = (DescriptionAttribute)fi.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault();
            if (attr != null)
            {
              return attr.Description;
            }
            else
            {
              return enumString;
            }
          }
        }
      }
      catch (Exception e)
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumDescriptionConverter: Unable to convert value to Enum description with {0}", e);
        return DependencyProperty.UnsetValue;
      }

      // Reached for a null value, a parameter that is not an enum Type, or a value whose field is
      // not found.
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumDescriptionConverter: Unable to convert value to Enum description");
      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "EnumDescriptionConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
