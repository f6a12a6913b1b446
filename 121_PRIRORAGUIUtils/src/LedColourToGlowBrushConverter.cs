/*
 * Maps an LedColourType to a glow brush taken from the application's resources, for use as a
 * one-way WPF binding converter. Convert picks a resource key for the colour and looks it up
 * through Application.Current on every call. It returns whatever object is found, and nothing is
 * cached, so resources replaced at run time are seen on the next conversion. A missing resource,
 * an unmapped enum value or a value of another type is traced as an error and yields
 * DependencyProperty.UnsetValue. The class holds no state, so the shared Instance and any newly
 * created instance behave alike.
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
    /// LedColourToGlowBrushConverter class provides conversion between core colours
    /// and WPF Brush values encapsulated in a WPF Brush resource.
    /// </summary>
    public sealed class LedColourToGlowBrushConverter : IValueConverter
    {
        /// <summary>
        /// Created during type initialisation; because the class has no other fields, every
        /// instance converts identically, whether code uses this one or markup creates its own.
        /// </summary>
        private static readonly LedColourToGlowBrushConverter s_instance = new LedColourToGlowBrushConverter();

        /// <summary>
        /// Gets an instance of this type
        /// </summary>
        public static LedColourToGlowBrushConverter Instance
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
            // Boxed values of any other type skip the lookup; parameter and targetType are never
            // read, so each colour has exactly one possible key.
            if(value is LedColourType led)
            {
                // Stays null for an enum value with no case below, which then reaches the error
                // trace exactly like a missing resource.
                object convertedResource = null;
                switch(led)
                {
                    // NotSet, White and Black share the neutral "Glow" key, so these three colours
                    // render identically; for example, Black yields the same resource as White.
                    case LedColourType.NotSet:
                        convertedResource = Application.Current.TryFindResource(@"Glow");
                        break;
                    case LedColourType.White:
                        convertedResource = Application.Current.TryFindResource(@"Glow");
                        break;
                    case LedColourType.Red:
                        convertedResource = Application.Current.TryFindResource(@"RedGlow");
                        break;
                    case LedColourType.Green:
                        convertedResource = Application.Current.TryFindResource(@"GreenGlow");
                        break;
                    case LedColourType.Blue:
                        convertedResource = Application.Current.TryFindResource(@"BlueGlow");
                        break;
                    case LedColourType.Cyan:
                        convertedResource = Application.Current.TryFindResource(@"CyanGlow");
                        break;
                    case LedColourType.Magenta:
                        convertedResource = Application.Current.TryFindResource(@"MagentaGlow");
                        break;
                    case LedColourType.Yellow:
                        convertedResource = Application.Current.TryFindResource(@"YellowGlow");
                        break;
                    case LedColourType.Orange:
                        convertedResource = Application.Current.TryFindResource(@"OrangeGlow");
                        break;
                    case LedColourType.Purple:
                        convertedResource = Application.Current.TryFindResource(@"PurpleGlow");
                        break;
                    case LedColourType.LightGreen:
                        convertedResource = Application.Current.TryFindResource(@"LightGreenGlow");
                        break;
                    case LedColourType.Pink:
                        convertedResource = Application.Current.TryFindResource(@"PinkGlow");
                        break;
                    case LedColourType.LightBlue:
                        convertedResource = Application.Current.TryFindResource(@"LightBlueGlow");
                        break;
                    case LedColourType.Black:
                        convertedResource = Application.Current.TryFindResource(@"Glow");
                        break;
                }
                // TryFindResource returns null rather than throwing when the key is absent, so a
                // resource set lacking, say, "PinkGlow" falls through to the trace below; a found
                // object is returned without checking that it is a Brush.
                if(convertedResource != null)
                {
                    return convertedResource;
                }
            }
            else if(value == DependencyProperty.UnsetValue)
            {
                // UnsetValue is passed straight through without tracing, so only real conversion
                // failures are logged.
                return DependencyProperty.UnsetValue;
            }

            // Reached in three cases: a LedColourType whose resource was not found, an enum value
            // with no case, or a value of another type, including null.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"LedColourToGlowBrushConverter: Cannot convert value '{0}' to a brush", value);
            return DependencyProperty.UnsetValue;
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
            // WPF calls this only for TwoWay or OneWayToSource bindings; each such write-back logs
            // this error, and returning UnsetValue leaves the source property unchanged.
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, @"LedColourToGlowBrushConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue; // use DependencyProperty.UnsetValue if we should provide default value
        }
        #endregion IValueConverter Implementation
    }
}
