/*
 * Maps LedColourType values to frozen SolidColorBrushes for WPF bindings and back again. It uses
 * either a softened palette or, when the converter parameter is "SATURATED", the WPF named
 * brushes. Each palette is a dictionary keyed by colour type. A reverse dictionary keyed by Color
 * is built from it during type initialization, so both directions use the same pairs. Failed
 * conversions are logged to the shared converter trace source and return
 * DependencyProperty.UnsetValue, which makes the binding fall back instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
  ///<summary>Converts a LedColourType to a SolidColorBrush.</summary>
  public sealed class ColorConverter : IValueConverter
  {
    /// <summary>
    /// Shared instance returned by Instance; the converter keeps no per-call state, so one object
    /// serves every binding.
    /// </summary>
    static readonly ColorConverter s_instance = new ColorConverter();

    /// <summary>
    /// Default palette. Every Color here must be distinct, because the reverse map below is built
    /// with ToDictionary, which throws on a duplicate key and would make the whole type fail to
    /// initialize.
    /// </summary>
    static readonly Dictionary<LedColourType, SolidColorBrush> s_brushesByLedColour =
      new Dictionary<LedColourType, SolidColorBrush>
    {
                                                                                { LedColourType.NotSet, Brushes.Transparent },
                                                                                { LedColourType.White, Brushes.White },
                                                                                { LedColourType.Red, new SolidColorBrush(Color.FromRgb(253, 87, 87)) },
                                                                                { LedColourType.Green, new SolidColorBrush(Color.FromRgb(93, 232, 87)) },
                                                                                { LedColourType.Blue, new SolidColorBrush(Color.FromRgb(133, 133, 243)) },
                                                                                { LedColourType.Cyan, new SolidColorBrush(Color.FromRgb(108, 246, 246)) },
                                                                                { LedColourType.Magenta, new SolidColorBrush(Color.FromRgb(246, 114, 246)) },
                                                                                { LedColourType.Yellow, new SolidColorBrush(Color.FromRgb(245, 250, 22)) },
                                                                                { LedColourType.Orange, new SolidColorBrush(Color.FromRgb(244, 158, 85)) },
                                                                                { LedColourType.Purple, new SolidColorBrush(Color.FromRgb(173, 100, 243)) },
                                                                                { LedColourType.LightGreen, new SolidColorBrush(Color.FromRgb(155, 251, 205)) },
                                                                                { LedColourType.Pink, new SolidColorBrush(Color.FromRgb(248, 139, 194)) },
                                                                                { LedColourType.LightBlue, new SolidColorBrush(Color.FromRgb(157, 157, 255)) }
                                                                              };

    /// <summary>
    /// Reverse lookup keyed by Color value. It must stay declared after s_brushesByLedColour,
    /// because static initializers run in text order and would otherwise read a null dictionary.
    /// </summary>
    static readonly Dictionary<Color, LedColourType> s_ledColoursByColor =
      s_brushesByLedColour.ToDictionary(pair => pair.Value.Color, pair => pair.Key);

    /// <summary>
    /// Palette selected by the "SATURATED" parameter, built from the predefined WPF brushes, which
    /// are already frozen.
    /// </summary>
    static readonly Dictionary<LedColourType, SolidColorBrush> s_brushesByLedColourSaturated =
      new Dictionary<LedColourType, SolidColorBrush>
    {
                                                                                           { LedColourType.NotSet, Brushes.Transparent },
                                                                                           { LedColourType.White, Brushes.White },
                                                                                           { LedColourType.Red, Brushes.Red },
                                                                                           { LedColourType.Green, Brushes.Green },
                                                                                           { LedColourType.Blue, Brushes.Blue },
                                                                                           { LedColourType.Cyan, Brushes.Cyan },
                                                                                           { LedColourType.Magenta, Brushes.Magenta },
                                                                                           { LedColourType.Yellow, Brushes.Yellow },
                                                                                           { LedColourType.Orange, Brushes.Orange },
                                                                                           { LedColourType.Purple, Brushes.Purple },
                                                                                           { LedColourType.LightGreen, Brushes.LightGreen },
                                                                                           { LedColourType.Pink, Brushes.Pink },
                                                                                           { LedColourType.LightBlue, Brushes.LightBlue }
                                                                                         };

    /// <summary>
    /// Reverse lookup for the saturated palette, under the same uniqueness rule as
    /// s_ledColoursByColor.
    /// </summary>
    static readonly Dictionary<Color, LedColourType> s_ledColoursByColorSaturated =
      s_brushesByLedColourSaturated.ToDictionary(pair => pair.Value.Color, pair => pair.Key);

    // Freeze all the brushes
    static ColorConverter()
    {
      // The static constructor runs after all field initializers, so every dictionary is already
      // filled here. Frozen brushes are read-only and can be shared across threads and bindings.
      // CanFreeze guards the call, so a brush that cannot freeze is left as it is instead of
      // throwing.
      foreach (var brush in s_brushesByLedColour.Values)
      {
        if (brush.CanFreeze)
        {
          brush.Freeze();
        }
      }

      foreach (var brush in s_brushesByLedColourSaturated.Values)
      {
        if (brush.CanFreeze)
        {
          brush.Freeze();
        }
      }
    }

    ///<summary>Singleton Instance.</summary>
    public static ColorConverter Instance
    {
      get { return s_instance; }
    }

    //value is the LedColourType enum.

    ///<summary>DataBinding using LedColourType to SolidColorBrush converter</summary>
    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      // Only a boxed LedColourType is accepted; null or any other type falls through to the error
      // trace.
      if (value is LedColourType)
      {
                LedColourType ledColourType = (LedColourType)value;

                // NotSet is shown as Cyan, so Convert never returns the Transparent entry. For
                // example, NotSet yields the 108, 246, 246 brush, or Brushes.Cyan when saturated.
                if (ledColourType == LedColourType.NotSet)
                {
                    ledColourType = LedColourType.Cyan;
                }

        // The parameter match is exact and case-sensitive; any other parameter, including null,
        // selects the default palette.
        if (parameter is string && (string)parameter == "SATURATED")
        {
          SolidColorBrush brush;
          // An enum value missing from the table, such as a numeric cast outside the defined
          // members, fails the lookup and reaches the trace below.
          if (s_brushesByLedColourSaturated.TryGetValue(ledColourType, out brush))
          {
            return brush;
          }
        }
        else
        {
          SolidColorBrush brush;
          if (s_brushesByLedColour.TryGetValue(ledColourType, out brush))
          {
            return brush;
          }
        }
            }

      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ColorConverter: Cannot convert value to a brush.");
      return DependencyProperty.UnsetValue;
    }

    /// <summary>Converts a SolidColorBrush back to a LedColourType</summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      // Matching is by Color value, not by brush reference, so any SolidColorBrush with the same
      // ARGB works; a colour outside the chosen palette fails.
      SolidColorBrush brush = value as SolidColorBrush;
      if (brush != null)
      {
        if (parameter is string && (string)parameter == "SATURATED")
        {
          LedColourType ledColourType;
          // Example: a brush whose Color equals Brushes.Red.Color returns Red here. In the default
          // branch the same brush matches nothing, because that palette uses 253, 87, 87 for Red.
          if (s_ledColoursByColorSaturated.TryGetValue(brush.Color, out ledColourType))
          {
            return ledColourType;
          }
        }
        else
        {
          LedColourType ledColourType;
          if (s_ledColoursByColor.TryGetValue(brush.Color, out ledColourType))
          {
            return ledColourType;
          }
        }
      }

      // Reached for a value that is not a SolidColorBrush, for null, or for an unmatched colour.
      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ColorConverter: Cannot convert back value to a LedColourType.");
      return DependencyProperty.UnsetValue;
    }
  }
}
