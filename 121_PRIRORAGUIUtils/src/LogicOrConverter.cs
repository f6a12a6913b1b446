/*
 * Returns true when any bound value is a boxed true. Values that are not bools are ignored, and a
 * null or empty array gives false.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class LogicOrConverter : IMultiValueConverter
  {
    public static LogicOrConverter Instance { get; } = new LogicOrConverter();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      var result = false;

      if (values != null)
      {
        // For example, (null, "x", true) gives true, while ("true", false) gives false, because
        // the string is not a bool.
        if (values.OfType<bool>().Any(b => b.Equals(true)))
        {
          result = true;
        }
      }

      return result;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "LogicOrConverter: ConvertBack not supported");
      return null;
    }
  }
}
