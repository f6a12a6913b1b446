/*
 * Shows a bool state as one of two application brushes in WPF bindings: true gives the brush under
 * "LedGreenBackgroundBrush", false the one under "LedBackgroundBrush". Other values and every
 * ConvertBack call are logged and return DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
  ///<summary>Converts a bool state to a SolidColorBrush.</summary>
  public sealed class PrePostStateColorConverter : IValueConverter
  {
    private static readonly PrePostStateColorConverter s_instance = new PrePostStateColorConverter();

    /// <summary>
    /// Both brushes are resolved once, during type initialization, so the application and its
    /// resources must exist before the converter is first touched. A missing key leaves the field
    /// null, and a resource that is not a SolidColorBrush makes the cast throw and type
    /// initialization fail.
    /// </summary>
    private static readonly SolidColorBrush s_onBrush = (SolidColorBrush)Application.Current.TryFindResource("LedGreenBackgroundBrush");
    private static readonly SolidColorBrush s_offBrush = (SolidColorBrush)Application.Current.TryFindResource("LedBackgroundBrush");

    ///<summary>Singleton Instance.</summary>
    public static PrePostStateColorConverter Instance
    {
      get { return s_instance; }
    }

        //value is a bool.

        ///<summary>DataBinding using bool to SolidColorBrush converter</summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      if (value is bool)
      {
                return ((bool)value) ? s_onBrush : s_offBrush;
            }

      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PrePostStateColorConverter: Cannot convert a non-bool value");
      return DependencyProperty.UnsetValue;
    }

    /// <summary>ConvertBack is not supported</summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PrePostStateColorConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
