/*
 * A one-way WPF value converter that turns a DisplayUnits value into the unit abbreviation shown
 * next to a number, for example "ms" for milliseconds. Any value that is not a DisplayUnits is
 * reported as an error through the shared converter trace source and answered with
 * DependencyProperty.UnsetValue, so the binding falls back to its fallback or default value.
 * ConvertBack always traces an error and returns UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    public sealed class DisplayUnitsConverter : IValueConverter
    {
        public DisplayUnitsConverter() { }
        private static readonly DisplayUnitsConverter s_instance = new DisplayUnitsConverter();
        /// <summary>
        /// A shared instance for use as a static reference from XAML; the public constructor also
        /// allows the converter to be declared as a resource.
        /// </summary>
        public static DisplayUnitsConverter Instance { get { return s_instance; } }


        public object Convert(object        value,
                              Type          targetType,
                              object        parameter,
                              CultureInfo   culture)
        {
            // Only a boxed DisplayUnits passes this test; null or a plain boxed integer goes to
            // the error trace below.
            if (value is  DisplayUnits)
            {
                switch ((DisplayUnits) value)
                {
                    // An unknown unit gives an empty label, so no stray unit text appears.
                    case DisplayUnits.DisplayUnitsUnknown:       
                        return "";
                    case DisplayUnits.DisplayUnitsSeconds:        
                        return "s";
                    case DisplayUnits.DisplayUnitsMilliseconds:   
                        return "ms";
                    case DisplayUnits.DisplayUnitsMeters:         
                        return "m";
                    case DisplayUnits.DisplayUnitsCentimeters:    
                        return "cm";
                    case DisplayUnits.DisplayUnitsFeet:          
                        return "ft";
                    case DisplayUnits.DisplayUnitsInches:          
                        return "in";
                    // Values outside the named members, such as an integer cast to DisplayUnits,
                    // also give an empty label.
                    default:
                        return "";
                }
            }
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                "DisplayUnitsConverter: Cannot convert non-DisplayUnits value");
            return DependencyProperty.UnsetValue;
        }


        public object ConvertBack(object        value, 
                                  Type          targetType, 
                                  object        parameter,
                                  CultureInfo   culture)
        {
            global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "DisplayUnitsConverter: ConvertBack not supported");
            // UnsetValue from ConvertBack means nothing is written back to the binding source.
            return DependencyProperty.UnsetValue;
        }
    }
}
