/*
 * Picks a text brush that contrasts with each LedColourType colour ball, for WPF bindings. Convert
 * looks the value up in a frozen table of two shades: a dark grey 48, 48, 48 and a near-white 254,
 * 254, 254. ConvertBack instead compares a brush's colour against the predefined WPF named
 * brushes. Input that cannot be converted is logged to the shared converter trace source and
 * yields DependencyProperty.UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
  ///<summary>Converts a LedColourType to the font colour used in the colour ball icons.</summary>
  public sealed class LabelColorConverter : IValueConverter
  {
    /// <summary>
    /// Red, Blue, Magenta and Purple get near-white text; every other member, NotSet included, gets
    /// dark grey. Each entry is a separate brush instance even where colours repeat, and the static
    /// constructor freezes all of them.
    /// </summary>
    private static readonly Dictionary<LedColourType, SolidColorBrush> s_brushesByLedColour =
      new Dictionary<LedColourType, SolidColorBrush>
    {
                                                                                { LedColourType.NotSet, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.White, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.Red, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
                                                                                { LedColourType.Green, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.Blue, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
                                                                                { LedColourType.Cyan, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.Magenta, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
                                                                                { LedColourType.Yellow, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.Orange, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.Purple, new SolidColorBrush(Color.FromRgb(254, 254, 254)) },
                                                                                { LedColourType.LightGreen, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.Pink, new SolidColorBrush(Color.FromRgb(48, 48, 48)) },
                                                                                { LedColourType.LightBlue, new SolidColorBrush(Color.FromRgb(48, 48, 48)) }
                                                                              };

    /// <summary>
    /// Declared after the table. The static constructor runs only after both initializers, so the
    /// brushes are frozen before the type's static members can be used.
    /// </summary>
    private static readonly LabelColorConverter s_instance = new LabelColorConverter();

    // Freeze all the brushes
    static LabelColorConverter()
    {
      // Freezing makes the shared brushes read-only and usable from any thread; CanFreeze keeps
      // Freeze from throwing on a brush that cannot be frozen.
      foreach (var brush in s_brushesByLedColour.Values)
      {
        if (brush.CanFreeze)
        {
          brush.Freeze();
        }
      }
    }

    ///<summary>Singleton Instance.</summary>
    public static LabelColorConverter Instance
    {
      get { return s_instance; }
    }

        //value is the LedColourType enum.

        ///<summary>DataBinding using a colour ball icon brush to a font colour converter</summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      // Filled by TryGetValue and only read when the lookup succeeds.
      SolidColorBrush brush;

      // Both checks must pass: the value must be a boxed LedColourType and have a table entry.
      // Null, other types and undefined numeric enum values all fail.
      if (value is LedColourType && s_brushesByLedColour.TryGetValue((LedColourType)value, out brush))
      {
        return brush;
      }

      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LabelColorConverter: Cannot convert value to a brush");
      return DependencyProperty.UnsetValue;
    }

    /// <summary>Converts a SolidColorBrush back to a LedColourType</summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      // Only a SolidColorBrush is accepted; any other value, null included, is traced and returns
      // UnsetValue.
      if (value is SolidColorBrush)
      {
        var brush = (SolidColorBrush)value;
        // Colours are compared by value in a fixed order and the first match wins; Transparent is
        // tested before White, and the two differ only in alpha.
        if (brush.Color == Brushes.Transparent.Color)
        {
          return LedColourType.NotSet;
        }
        if (brush.Color == Brushes.White.Color)
        {
          return LedColourType.White;
        }
        if (brush.Color == Brushes.Red.Color)
        {
          return LedColourType.Red;
        }
        if (brush.Color == Brushes.Green.Color)
        {
          return LedColourType.Green;
        }
        if (brush.Color == Brushes.Blue.Color)
        {
          return LedColourType.Blue;
        }
        if (brush.Color == Brushes.Cyan.Color)
        {
          return LedColourType.Cyan;
        }
        if (brush.Color == Brushes.Magenta.Color)
        {
          return LedColourType.Magenta;
        }
        if (brush.Color == Brushes.Yellow.Color)
        {
          return LedColourType.Yellow;
        }
        if (brush.Color == Brushes.Orange.Color)
        {
          return LedColourType.Orange;
        }
        if (brush.Color == Brushes.Purple.Color)
        {
          return LedColourType.Purple;
        }
        if (brush.Color == Brushes.LightGreen.Color)
        {
          return LedColourType.LightGreen;
        }
        if (brush.Color == Brushes.Pink.Color)
        {
          return LedColourType.Pink;
        }
        if (brush.Color == Brushes.LightBlue.Color)
        {
          return LedColourType.LightBlue;
        }
        // Any other colour, such as the 48, 48, 48 or 254, 254, 254 brushes that Convert returns,
        // maps to NotSet instead of failing.
        return LedColourType.NotSet;
      }

      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LabelColorConverter: Cannot convert back value to a LedColourType.");
      return DependencyProperty.UnsetValue;
    }
  }
}
