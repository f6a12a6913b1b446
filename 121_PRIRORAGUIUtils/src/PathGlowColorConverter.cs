using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter class that converts LED colour values into
    /// glow brushes for the PlugPanel.
    /// </summary>
    public sealed class PathGlowColorConverter : IValueConverter
    {
        #region Singleton Implementation

        /// <summary>
        /// Public constructor. A shared instance is available through Instance.
        /// </summary>
        public PathGlowColorConverter()
        {
        }

        /// <summary>
        /// One shared instance so XAML can reference it through x:Static instead of declaring a
        /// resource per view; the public constructor still allows separate instances.
        /// </summary>
        private static readonly PathGlowColorConverter s_instance = new PathGlowColorConverter();

        public static PathGlowColorConverter Instance
        {
            get
            {
                return s_instance;
            }
        }

        #endregion

        #region IValueConveter Members

        /// <summary>
        /// Converts the value into a brush for the highlight color
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Create a highlight color brush according to the source color
            if (value is LedColourType)
            {
                // Stays null for any enum value without a case below, and also when a named
                // resource is missing, since TryFindResource returns null rather than throwing.
                object brush = null;

                switch ((LedColourType)value)
                {
                    // An unlit or undetermined path still shows a neutral highlight.
                    case LedColourType.NotSet:  
                        brush = Application.Current.TryFindResource("PathGlow");            // White
                        break;
                    case LedColourType.Red:     
                        brush = Application.Current.TryFindResource("PathRedGlow");         // Red
                        break;
                    case LedColourType.Green:   
                        brush = Application.Current.TryFindResource("PathGreenGlow");       // Green
                        break;
                    case LedColourType.Blue:    
                        brush = Application.Current.TryFindResource("PathBlueGlow");        // Blue
                        break;
                    case LedColourType.Cyan:    
                        brush = Application.Current.TryFindResource("PathCyanGlow");        // Cyan
                        break;
                    case LedColourType.Magenta: 
                        brush = Application.Current.TryFindResource("PathMagentaGlow");     // Magenta
                        break;
                    case LedColourType.Yellow:  
                        brush = Application.Current.TryFindResource("PathYellowGlow");      // Yellow
                        break;
                    case LedColourType.Orange:  
                        brush = Application.Current.TryFindResource("PathOrangeGlow");      // Orange
                        break;
                    case LedColourType.Purple:  
                        brush = Application.Current.TryFindResource("PathPurpleGlow");      // Purple
                        break;
                    case LedColourType.LightGreen:
                        // Light green takes the light green glow resource.
                        brush = Application.Current.TryFindResource("PathLightGreenGlow");  // Light Green
                        break;
                    case LedColourType.Pink:    
                        brush = Application.Current.TryFindResource("PathPinkGlow");        // Pink
                        break;
                    case LedColourType.LightBlue: 
                        // Light blue takes the light blue glow resource.
                        brush = Application.Current.TryFindResource("PathLightBlueGlow");   // Light Blue
                        break;
                }
                // A null brush falls through to the error log below, covering unlisted colours and
                // missing resources alike.
                if (brush != null)
                {
                    return brush;
                }
            }
            // If we've got this far then we don't recognise the color
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "PathGlowColorConverter: Cannot convert value to a brush.");

            // UnsetValue makes the binding use its FallbackValue or the property default instead
            // of assigning null.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// One-way only; a two-way binding through this converter leaves the source untouched and
        /// logs an error.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(TraceEventType.Error, 0, "PathGlowColorConverter: ConvertBack not supported");

            return DependencyProperty.UnsetValue;
        }

        #endregion IValueConveter Members
    }
}
