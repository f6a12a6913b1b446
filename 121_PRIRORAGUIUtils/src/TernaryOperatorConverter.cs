using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  /// <summary>
  /// Chooses between the second and third of exactly three bound values, using the first value,
  /// which must be a boxed bool. The chosen value is returned as it is. A wrong count or a first
  /// value that is not a bool is traced and yields UnsetValue.
  /// </summary>
  public sealed class TernaryOperatorConverter : IMultiValueConverter
  {
    private static readonly TernaryOperatorConverter s_instance = new TernaryOperatorConverter();
    public static TernaryOperatorConverter Instance => s_instance;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // UnsetValue stays the result on every failure path.
      object returnValue = DependencyProperty.UnsetValue;

      if (values != null && values.Length == 3)
      {
        bool conditional;
        if (!(values[0] is bool))
        {
          ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "TernaryOperatorConverter: 1st value must be a bool");
        }
        else
        {
          conditional = (bool)values[0];
          // For example, (true, "Yes", "No") gives "Yes", while (false, "Yes", "No") gives "No".
          returnValue = conditional ? values[1] : values[2];
        }
      }
      else
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "TernaryOperatorConverter: invalid values specified");
      }

      return returnValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "TernaryOperatorConverter: ConvertBack not supported");
      return null;
    }
  }
}
