using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// The LedColourToFillBrushConverter class provides conversion between core colours and WPF SolidColorBrush values
    /// encapsulated in a WPF SolidColorBrush resource.
    /// </summary>
    public sealed class LedColourToFillBrushConverter : IValueConverter
    {
        /// <summary>
        /// Trace source for this converter. Convert and ConvertBack log through the shared GUI
        /// trace source instead.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(LedColourToFillBrushConverter), SourceLevels.Information);
        private static readonly LedColourToFillBrushConverter s_instance = new LedColourToFillBrushConverter();
        /// <summary>
        /// Default fill brushes, used for both the "Solid" and the "SolidSemiTransparent"
        /// parameters. Convert never returns the None entry (Transparent), because it turns None
        /// into Cyan before the lookup.
        /// </summary>
        private static readonly Dictionary<LedColourType, Brush> s_brushesByLedColour = new Dictionary<LedColourType, Brush>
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
            { LedColourType.LightBlue, new SolidColorBrush(Color.FromRgb(157, 157, 255)) },
            { LedColourType.Black, Brushes.Black },
        };
        /// <summary>
        /// Reverse map for ConvertBack. Brush does not override equality, so a lookup matches only
        /// these exact instances; an equal-coloured brush built elsewhere will not map back.
        /// ToDictionary throws if two entries share one brush instance, so every value in the table
        /// above must be distinct.
        /// </summary>
        private static readonly Dictionary<Brush, LedColourType> s_ledColoursByBrush = s_brushesByLedColour.ToDictionary(kv => kv.Value, kv => kv.Key);

        private static readonly Dictionary<LedColourType, Brush> s_brushesByLedColourSaturated = new Dictionary<LedColourType, Brush>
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
            { LedColourType.LightBlue, Brushes.LightBlue },
            { LedColourType.Black, Brushes.Black },
        };
        /// <summary>
        /// Reverse map for the "Saturated" ConvertBack path. Like the
        /// map above, it matches by instance, and each value in the saturated table must be a
        /// distinct Brushes property.
        /// </summary>
        private static readonly Dictionary<Brush, LedColourType> s_ledColoursByBrushSaturated = s_brushesByLedColourSaturated.ToDictionary(kv => kv.Value, kv => kv.Key);

        #region Static Constructor

        /// <summary>
        /// Runs once, before the first use of the type, so the fill brushes are frozen before
        /// any conversion hands them out.
        /// </summary>
        static LedColourToFillBrushConverter()
        {
            AppResourceHelpers.FreezeResources(s_brushesByLedColour.Values);
            AppResourceHelpers.FreezeResources(s_brushesByLedColourSaturated.Values);
        }

        #endregion Static Constructor

        /// <summary>
        /// Initialises a new instance of the LedColourToFillBrushConverter class
        /// </summary>
        public LedColourToFillBrushConverter()
        {
        }

        /// <summary>
        /// Gets an instance of this type
        /// </summary>
        public static LedColourToFillBrushConverter Instance
        {
            get { return s_instance; }
        }

        #region IValueConverter Members

        /// <summary>
        /// Converts the specified value to the specified target type
        /// </summary>
        /// <param name="value">'LedColour' value to convert</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Null, 'Solid', 'SolidSemiTransparent' or 'Saturated'.</param>
        /// <param name="culture">Culture to use when performing the conversion</param>
        /// <returns>SolidColorBrush object or DependencyProperty.UnsetValue</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter that is not a string becomes null, so it is handled the same as no
            // parameter.
            string brushType = parameter as string;

            if(value is LedColourType origLed)
            {
                LedColourType led = origLed;
                
                // None has no fill of its own and is drawn as Cyan. As a result, Convert returns
                // the Cyan brush for None on every parameter.
                if(led == LedColourType.NotSet)
                {
                    led = LedColourType.Cyan;
                }

                Brush b;
                if(brushType == null)
                {
                    if(s_brushesByLedColour.TryGetValue(led, out b))
                    {
                        return b;
                    }
                }
                else if(OrderResource(brushType, "Solid") || OrderResource(brushType, "SolidSemiTransparent"))
                {
                    if(s_brushesByLedColour.TryGetValue(led, out b))
                    {
                        return b;
                    }
                }
                else if (OrderResource(brushType, "Saturated"))
                {
                    if (s_brushesByLedColourSaturated.TryGetValue(led, out b))
                    {
                        return b;
                    }
                }
            }
            // An UnsetValue input passes through without a trace. Any other failure is logged and
            // returns UnsetValue: a non-colour value, an unknown parameter, or a colour missing
            // from its table.
            if(value != DependencyProperty.UnsetValue)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "LedColourToFillBrushConverter: Cannot convert value '{0}' to a {1}", value, brushType == null ? "brush" : brushType + " brush");
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converts the specified value back from a SolidColorBrush to a LedColourType
        /// </summary>
        /// <param name="value">'SolidColorBrush' object to convert back</param>
        /// <param name="targetType">Must be LedColourType</param>
        /// <param name="parameter">Null, 'Solid', 'Saturated' or 'SolidSemiTransparent'.</param>
        /// <param name="culture">Not used</param>
        /// <returns>LedColourType value or DependencyProperty.UnsetValue</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string brushType = parameter as string;
            // Only brush instances taken from the tables map back; see the reverse maps above.
            if(value is Brush b)
            {
                LedColourType ledColour;
                if(brushType == null)
                {
                    if(s_ledColoursByBrush.TryGetValue(b, out ledColour))
                    {
                        return ledColour;
                    }
                }
                else if(OrderResource(brushType, "Solid"))
                {
                    if(s_ledColoursByBrush.TryGetValue(b, out ledColour))
                    {
                        return ledColour;
                    }
                }
                else if(OrderResource(brushType, "Saturated"))
                {
                    if(s_ledColoursByBrushSaturated.TryGetValue(b, out ledColour))
                    {
                        return ledColour;
                    }
                }
                else if(OrderResource(brushType, "SolidSemiTransparent"))
                {
                    // NOTE: We map semi-transparent colours to plain colours for real use in DX (there's no transparency)
                    if(s_ledColoursByBrush.TryGetValue(b, out ledColour))
                    {
                        return ledColour;
                    }
                }
            }
            // As in Convert, an UnsetValue input is not logged.
            if(value != DependencyProperty.UnsetValue)
            {
                global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "LedColourToFillBrushConverter: Cannot convert " + (brushType == null ? "brush" : brushType + " brush") + " back to a LedColourType.");
            }
            return DependencyProperty.UnsetValue; // use DependencyProperty.UnsetValue if we should provide default value
        }

        #endregion IValueConverter Members

        /// <summary>
        /// Converts the specified LedColourType to a SolidColorBrush Binding.
        /// </summary>
        /// <param name="ledColour">LedColourType to convert to a SolidColorBrush</param>
        /// <returns>SolidColorBrush Binding to a brush.</returns>
        public static Brush ConvertToSolidBrush(LedColourType ledColour)
        {
            return (Brush)Instance.Convert(ledColour, typeof(object), "Solid", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the solid fill with the same offset added to R, G and B, clamped to 0–255. Alpha
        /// is unchanged. For example, Red (253, 87, 87) with +20 gives (255, 107, 107), and with
        /// -100 gives (153, 0, 0).
        /// </summary>
        public static Brush ConvertToSolidBrush(LedColourType ledColour, int adjustBrightnessBy)
        {
            SolidColorBrush solidBrush = (SolidColorBrush)Instance.Convert(ledColour, typeof(object), "Solid", CultureInfo.CurrentCulture);
            if (solidBrush == null)
            {
                return null;
            }

            Color newColor = solidBrush.Color;
            Func<byte, byte> clamp = (val) =>
            {
                // byte plus int is evaluated as int, so the range checks see the true sum before
                // the cast back to byte.
                if (val + adjustBrightnessBy > 255)
                {
                    return 255;
                }
                else if (val + adjustBrightnessBy < 0)
                {
                    return 0;
                }
                return (byte)(val + adjustBrightnessBy);
            };
            newColor.R = clamp(newColor.R);
            newColor.G = clamp(newColor.G);
            newColor.B = clamp(newColor.B);

            return new SolidColorBrush(newColor);
        }

        /// <summary>
        /// Replaces each channel with the truncated mean of R, G and B. For example, Red (253, 87,
        /// 87) gives 427 / 3 = 142, so the result is (142, 142, 142).
        /// </summary>
        public static Brush ConvertToSolidBrushGreyScale(LedColourType ledColour)
        {
            SolidColorBrush solidBrush = (SolidColorBrush)Instance.Convert(ledColour, typeof(object), "Solid", CultureInfo.CurrentCulture);
            if (solidBrush == null)
            {
                return null;
            }

            Color newColor = solidBrush.Color;
            byte average = (byte)((newColor.R + newColor.G + newColor.B) / 3);
            newColor.R = average;
            newColor.G = average;
            newColor.B = average;
            return new SolidColorBrush(newColor);
        }


        /// <summary>
        /// First brightens, then blends each channel toward the grey mean. A fractionGrey of 1
        /// gives full grey and 0 keeps the colour. Convert.ToByte rounds half to even and throws if
        /// a result falls outside 0–255, so fractionGrey has to keep the blend in range. For
        /// example, Red with +0 and 0.5 gives a mean of 142: R = 71 + 126.5 = 197.5, which rounds
        /// to 198, and G = 71 + 43.5 = 114.5, which rounds to 114.
        /// </summary>
        public static Brush ConvertToSolidBrushGreyScale(LedColourType ledColour, int adjustBrightnessBy, double fractionGrey = 1.0)
        {
            SolidColorBrush solidBrush = (SolidColorBrush)Instance.Convert(ledColour, typeof(object), "Solid", CultureInfo.CurrentCulture);
            if (solidBrush == null)
            {
                return null;
            }
            double fractionColour = 1 - fractionGrey;

            Color newColor = solidBrush.Color;
            Func<byte, byte> clamp = (val) =>
            {
                if (val + adjustBrightnessBy > 255)
                {
                    return 255;
                }
                else if (val + adjustBrightnessBy < 0)
                {
                    return 0;
                }
                return (byte)(val + adjustBrightnessBy);
            };
            newColor.R = clamp(newColor.R);
            newColor.G = clamp(newColor.G);
            newColor.B = clamp(newColor.B);
            // The mean is taken after brightening, so the grey level includes the offset.
            byte average = (byte)((newColor.R + newColor.G + newColor.B) / 3);
            newColor.R = System.Convert.ToByte((average * fractionGrey) + (newColor.R * fractionColour));
            newColor.G = System.Convert.ToByte((average * fractionGrey) + (newColor.G * fractionColour));
            newColor.B = System.Convert.ToByte((average * fractionGrey) + (newColor.B * fractionColour));
            return new SolidColorBrush(newColor);
        }

        /// <summary>
        /// Converts the specified LedColourType to a semi-transparent SolidColorBrush Binding.
        /// </summary>
        /// <param name="ledColour">LedColourType to convert to a SolidColorBrush</param>
        /// <returns>SolidColorBrush Binding to a brush.</returns>
        public static Brush ConvertToSemiTransparentFillBrush(LedColourType ledColour)
        {
            return (Brush)Instance.Convert(ledColour, typeof(object), "SolidSemiTransparent", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts the specified LedColourType to a GradientBrush Binding
        /// </summary>
        /// <param name="ledColour">LedColourType to convert to a GradientBrush</param>
        /// <returns>GradientBrush Binding to a brush</returns>
        public static Brush ConvertToGradientFillBrush(LedColourType ledColour)
        {
            return (Brush)Instance.Convert(ledColour, typeof(object), "Gradient", CultureInfo.CurrentCulture);
        }

        #region Utility methods

        /// <summary>
        /// Compares the parameter text with a known name using the invariant culture and ignoring
        /// case, so "solid" matches "Solid".
        /// </summary>
        private static bool OrderResource(string nameToken, string reasonCount)
        {
            return string.Equals(nameToken, reasonCount, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion Utility methods
    }
}
