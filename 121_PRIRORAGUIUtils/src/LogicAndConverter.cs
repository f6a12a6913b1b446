using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class LogicAndConverter : IMultiValueConverter
  {
    private static readonly LogicAndConverter s_instance = new LogicAndConverter();
    public static LogicAndConverter Instance => s_instance;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Every value must be a boxed true; a null value or a null array gives false, and an empty array gives true.
      return values != null && values.All(v => true.Equals(v));
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "LogicAndConverter: ConvertBack not supported");
      return null;
    }
  }
}
