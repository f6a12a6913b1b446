/*
 * Returns true only when exactly two bound values are given, both are bools, the first is true and
 * the second is false. Any other input, including a null array, gives false. The parameter is
 * ignored.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class LogicANotBConverter : IMultiValueConverter
  {

    private static readonly LogicANotBConverter s_instance = new LogicANotBConverter();
    public static LogicANotBConverter Instance => s_instance;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      var result = false;

      if (values != null && values.Length == 2)
      {
        var booleans = values.OfType<bool>().ToList();
        // OfType drops values that are not bool, so a count of two proves that both inputs were
        // bools: (true, null) gives false.
        if (booleans.Count() == 2 && booleans[0] && !booleans[1])
        {
          result = true;
        }
      }

      return result;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "LogicANotBConverter: ConvertBack not supported");
      return null;
    }
  }
}
