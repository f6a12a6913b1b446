/*
 * Maps a LedColourType to a glow resource, looked up by key in the application's resources, for
 * WPF bindings. Each call searches Application.Current afresh, so the result reflects whatever
 * resources are loaded at that moment. A missing key or an unmapped value is logged to the shared
 * converter trace source and returns DependencyProperty.UnsetValue. ConvertBack always fails the
 * same way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
  ///<summary>Converts a LedColourType to a Glow material.</summary>
  public sealed class GlowColorConverter : IValueConverter
  {
    private static readonly GlowColorConverter s_instance = new GlowColorConverter();

    ///<summary>Singleton Instance.</summary>
    public static GlowColorConverter Instance
    {
      get { return s_instance; }
    }

        //value is the LedColourType enum.

        ///<summary>DataBinding using LedColourType to glow resource converter</summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      // Only a boxed LedColourType enters the lookup; null and other types go straight to the
      // trace.
      if (value is LedColourType)
      {
        // Stays null when no case matches or when TryFindResource finds no resource with the key,
        // and null is what routes to the failure path.
        object glowObj = null;
        switch ((LedColourType)value)
        {
          case LedColourType.Red:
            // Keys are the colour name plus "Glow", so a new colour needs both a case here and a
            // matching resource, or it ends in the failure path.
            glowObj = Application.Current.TryFindResource("RedGlow");
            break;
          case LedColourType.Green:
            glowObj = Application.Current.TryFindResource("GreenGlow");
            break;
          case LedColourType.Blue:
            glowObj = Application.Current.TryFindResource("BlueGlow");
            break;
          // NotSet and White both use the plain "Glow" resource, so they look identical here.
          case LedColourType.NotSet:
            glowObj = Application.Current.TryFindResource("Glow");
            break;
          case LedColourType.Yellow:
            glowObj = Application.Current.TryFindResource("YellowGlow");
            break;
          case LedColourType.White:
            glowObj = Application.Current.TryFindResource("Glow");
            break;
          case LedColourType.Orange:
            glowObj = Application.Current.TryFindResource("OrangeGlow");
            break;
          case LedColourType.Cyan:
            glowObj = Application.Current.TryFindResource("CyanGlow");
            break;
          case LedColourType.Purple:
            glowObj = Application.Current.TryFindResource("PurpleGlow");
            break;
          case LedColourType.Magenta:
            glowObj = Application.Current.TryFindResource("MagentaGlow");
            break;
          case LedColourType.LightGreen:
            glowObj = Application.Current.TryFindResource("LightGreenGlow");
            break;
          case LedColourType.Pink:
            glowObj = Application.Current.TryFindResource("PinkGlow");
            break;
          case LedColourType.LightBlue:
            glowObj = Application.Current.TryFindResource("LightBlueGlow");
            break;
          // Undefined numeric values keep glowObj null.
          default:
            break;
        }

        if (glowObj != null)
        {
          return glowObj;
        }
      }

      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GlowColorConverter: Cannot convert value to a brush");
      return DependencyProperty.UnsetValue;
    }

    /// <summary>ConvertBack is not supported</summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GlowColorConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
