/*
 * Multiplies a bound number by a factor given as the converter parameter. It has two fixed modes,
 * reached through Instance and IntInstance because the constructor is private. The double mode
 * needs a boxed double value. The int mode needs a boxed int and returns an int. A wrong value
 * type, or a parameter that does not parse, is traced and yields UnsetValue.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GUIUtils;

namespace PRIRORA.GUIUtils
{
  public sealed class MultiplicationConverter : IValueConverter
  {
    private readonly bool m_intMode;

    private MultiplicationConverter(bool intMode = false)
    {
      this.m_intMode = intMode;
    }

    private static readonly MultiplicationConverter s_instance = new MultiplicationConverter(false);
    private static readonly MultiplicationConverter s_intInstance = new MultiplicationConverter(true);
    public static MultiplicationConverter Instance => s_instance;
    public static MultiplicationConverter IntInstance => s_intInstance;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (m_intMode && !(value is int))
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MultiplicationConverter.IntInstance: value must be an int");
        return DependencyProperty.UnsetValue;
      }
      if (!m_intMode && !(value is double))
      {
        ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MultiplicationConverter: value must be a double");
        return DependencyProperty.UnsetValue;
      }

      double multiplier;
      // The parameter is turned into invariant text and parsed as a double in both modes, so
      // "1,000" and "2.5" are both accepted.
      if (double.TryParse(System.Convert.ToString(parameter, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out multiplier))
      {
        // In int mode the factor is truncated before multiplying, so 5 with "2.7" gives 5 * 2 =
        // 10; in double mode 1.5 with "2" gives 3.0.
        return m_intMode ? (object)((int)value * (int)multiplier) : ((double)value * multiplier);
      }

      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MultiplicationConverter: Cannot parse parameter to double");
      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "MultiplicationConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
