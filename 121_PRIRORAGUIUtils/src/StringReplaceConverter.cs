using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.GUIUtils
{
  /// <summary>
  /// Provides <see cref="IValueConverter"/> functionality for replacing a substring with another.
  /// </summary>
  public sealed class StringReplaceConverter : IValueConverter
  {
    private static readonly StringReplaceConverter s_instance = new StringReplaceConverter();

    /// <summary>
    /// Provides a singleton instance to avoid unnecessary extra instances being created.
    /// </summary>
    public static StringReplaceConverter Instance
    {
      get { return s_instance; }
    }

    /// <summary>
    /// Replaces the old value with the new value, both given in the parameter separated by '|'.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringReplaceConverter | value must be non-null.");
        return DependencyProperty.UnsetValue;
      }

      string parameterAsString = parameter as string;

      if (parameterAsString == null)
      {
        global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringReplaceConverter | parameter must be a non-null string.");
        return DependencyProperty.UnsetValue;
      }

      string[] oldAndNew = parameterAsString.Split('|');
      // Only the first two parts are used, so any text after a second '|' is ignored. For example
      // "a|b|c" replaces "a" with "b".
      if (oldAndNew.Count() < 2)
      {
        global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringReplaceConverter | parameter must contain old and new values separated by '|'.");
        return DependencyProperty.UnsetValue;
      }

      // Enum values are turned into their names; any other value that is not a string is rejected.
      string valueAsString = value.GetType().IsEnum
        ? value.ToString()
        : value as string;

      if (valueAsString == null)
      {
        global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringReplaceConverter | value must be a string or an enum.");
        return DependencyProperty.UnsetValue;
      }

      // An empty old value makes String.Replace throw an ArgumentException.
      return valueAsString.Replace(oldAndNew[0], oldAndNew[1]);
    }

    /// <summary>
    /// Not supported since this is an one way converter
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "StringReplaceConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
