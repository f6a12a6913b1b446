/*
 * Maps an LedColourType to a path glow brush held in the application's resources, as a WPF
 * converter for one-way bindings. Convert builds no brush itself: it selects a "Path"-prefixed key
 * for the colour and asks Application.Current to find it. The result therefore depends on
 * whichever resource dictionaries are loaded at the moment of the call. Lookup failures, unmapped
 * enum values and values of other types are traced and answered with
 * DependencyProperty.UnsetValue, whereas UnsetValue itself is returned without a trace.
 * ConvertBack refuses every call.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// The LedColourToPathGlowBrushConverter class provides conversion between core colours and WPF Brush values
    /// encapsulated in a WPF Brush resource.
    /// </summary>
    public sealed class LedColourToPathGlowBrushConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance for code or markup that references Instance; creating further instances
        /// changes nothing, because the class keeps no per-instance data.
        /// </summary>
        private static readonly LedColourToPathGlowBrushConverter s_instance = new LedColourToPathGlowBrushConverter();

        /// <summary>
        /// Gets an instance of this type
        /// </summary>
        public static LedColourToPathGlowBrushConverter Instance
        {
            get { return s_instance; }
        }

        #region IValueConverter Implementation
        /// <summary>
        /// Converts the specified value to a Brush
        /// </summary>
        /// <param name="value">LedColour value to convert</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used - must be null</param>
        /// <param name="culture">Culture to use when performing the conversion</param>
        /// <returns>Brush object or DependencyProperty.UnsetValue</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed LedColourType takes part in the lookup; the binding parameter and
            // target type play no role in choosing the key.
            if(value is LedColourType led)
            {
                // Remains null when the switch has no case for the value, for example an
                // out-of-range enum cast, so that value is reported like a missing resource.
                object convertedResource = null;
                switch(led)
                {
                    // NotSet, White and Black all use the plain "PathGlow" key; every other colour
                    // uses "Path" plus its colour name plus "Glow", for example Red gives
                    // "PathRedGlow".
                    case LedColourType.NotSet:
                        convertedResource = Application.Current.TryFindResource(@"PathGlow");
                        break;
                    case LedColourType.White:
                        convertedResource = Application.Current.TryFindResource(@"PathGlow");
                        break;
                    case LedColourType.Red:
                        convertedResource = Application.Current.TryFindResource(@"PathRedGlow");
                        break;
                    case LedColourType.Green:
                        convertedResource = Application.Current.TryFindResource(@"PathGreenGlow");
                        break;
                    case LedColourType.Blue:
                        convertedResource = Application.Current.TryFindResource(@"PathBlueGlow");
                        break;
                    case LedColourType.Cyan:
                        convertedResource = Application.Current.TryFindResource(@"PathCyanGlow");
                        break;
                    case LedColourType.Magenta:
                        convertedResource = Application.Current.TryFindResource(@"PathMagentaGlow");
                        break;
                    case LedColourType.Yellow:
                        convertedResource = Application.Current.TryFindResource(@"PathYellowGlow");
                        break;
                    case LedColourType.Orange:
                        convertedResource = Application.Current.TryFindResource(@"PathOrangeGlow");
                        break;
                    case LedColourType.Purple:
                        convertedResource = Application.Current.TryFindResource(@"PathPurpleGlow");
                        break;
                    case LedColourType.LightGreen:
                        convertedResource = Application.Current.TryFindResource(@"PathLightGreenGlow");
                        break;
                    case LedColourType.Pink:
                        convertedResource = Application.Current.TryFindResource(@"PathPinkGlow");
                        break;
                    case LedColourType.LightBlue:
                        convertedResource = Application.Current.TryFindResource(@"PathLightBlueGlow");
                        break;
                    case LedColourType.Black:
                        convertedResource = Application.Current.TryFindResource(@"PathGlow");
                        break;
                }

                // A null from TryFindResource means the key was not found anywhere in the resource
                // lookup chain; any non-null object is returned as is, even if it is not a Brush.
                if(convertedResource != null)
                {
                    return convertedResource;
                }
            }
            else if(value == DependencyProperty.UnsetValue)
            {
                // Returning UnsetValue quietly here keeps unresolved bindings out of the error
                // log.
                return DependencyProperty.UnsetValue;
            }

            // The message omits the input value, so the log does not show which colour or type
            // failed; null and non-enum inputs also end here.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"LedColourToPathGlowBrushConverter: Cannot convert value to a brush.");
            return DependencyProperty.UnsetValue; // use DependencyProperty.UnsetValue if we should provide default value
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value">Not used</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>DependencyProperty.UnsetValue</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Refused unconditionally: a TwoWay binding writing back through this converter logs
            // this error on each update, and the UnsetValue result keeps the source value as it
            // was.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"LedColourToPathGlowBrushConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue; // use DependencyProperty.UnsetValue if we should provide default value
        }

        #endregion IValueConverter Implementation
    }
}
