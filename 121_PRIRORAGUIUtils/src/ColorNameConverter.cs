/*
 * Turns a LedColourType into a display name for WPF bindings, in one direction only. Convert
 * switches over the enum and returns a fixed English string for each member. Anything else is
 * logged to the shared converter trace source and yields DependencyProperty.UnsetValue, as does
 * every ConvertBack call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
  ///<summary>Converts a LedColourType to a string.</summary>
  public sealed class ColorNameConverter : IValueConverter
  {
    /// <summary>
    /// Single shared instance returned by Instance; the converter holds no state.
    /// </summary>
    private static readonly ColorNameConverter s_instance = new ColorNameConverter();

    ///<summary>Singleton Instance.</summary>
    public static ColorNameConverter Instance
    {
      get { return s_instance; }
    }

        //value is the LedColourType enum.

        ///<summary>DataBinding using LedColourType to string converter</summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      // Requires a boxed LedColourType; null or any other type skips the switch.
      if (value is LedColourType)
      {
                switch ((LedColourType)value)
                {
                    // NotSet is shown as "None", whereas ColorConverter paints NotSet as Cyan.
                    case LedColourType.NotSet:
                        return "None";
                    case LedColourType.White:
                        return "White";
                    case LedColourType.Red:
                        return "Red";
                    case LedColourType.Green:
                        return "Green";
                    case LedColourType.Blue:
                        return "Blue";
                    case LedColourType.Cyan:
                        return "Cyan";
                    case LedColourType.Magenta:
                        return "Magenta";
                    case LedColourType.Yellow:
                        return "Yellow";
                    case LedColourType.Orange:
                        return "Orange";
                    case LedColourType.Purple:
                        return "Purple";
                    // Two-word members get a space, so LightGreen reads "Light Green" and
                    // LightBlue reads "Light Blue".
                    case LedColourType.LightGreen:
                        return "Light Green";
                    case LedColourType.Pink:
                        return "Pink";
                    case LedColourType.LightBlue:
                        return "Light Blue";
                    // An undefined numeric enum value breaks out here and falls through to the
                    // trace and UnsetValue below.
                    default:
                        break;
                }
            }

      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ColorNameConverter: Cannot convert value to a colour name.");
      return DependencyProperty.UnsetValue;
    }

    /// <summary>ConvertBack is not supported</summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      // Always fails, so a TwoWay binding through this converter never writes back to its source.
      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ColorNameConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
