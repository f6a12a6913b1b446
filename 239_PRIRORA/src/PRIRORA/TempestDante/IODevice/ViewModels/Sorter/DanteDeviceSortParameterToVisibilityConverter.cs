using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.TempestDante.IODevice.ViewModels.Sorter
{
  /// <summary>
  /// Converter designed to compare and return a 'Visible' or 'Collapsed' value if the bound value from the main page equals the value passed into the converter parameter.
  /// </summary>
  public class DanteDeviceSortParameterToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      bool sortParameterIsUsed = false;
      // The converter parameter must not be null; it is matched against enum member names, for
      // example "IpAddress".
      string name = parameter.ToString();

      if (value is DanteDeviceSortParameter)
      {
        var sortParameter = (DanteDeviceSortParameter)value;
        // An unknown name or a non-enum value collapses the element rather than throwing.
        if (Enum.TryParse(name, out DanteDeviceSortParameter result))
        {
          sortParameterIsUsed = sortParameter.Equals(result);
        }
      }

      return sortParameterIsUsed ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// This is a one-way converter; bindings receive UnsetValue and leave the source unchanged.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }
  }
}
