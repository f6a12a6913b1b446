/*
 * Maps a RoutingDomainFlags value to an LED colour for a WPF binding. It tests the flags in a
 * fixed priority order, and the IndexMarker bit chooses between the two colours of each case. The
 * colour is returned as the LedColourType itself or, for a Brush target, handed to
 * ColorConverter.Instance. Any other value type or target type is traced as an error and yields
 * DependencyProperty.UnsetValue, which is also the only result of ConvertBack.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using PRIRORA.DisplayUtils.Routing;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Converter class that converts RoutingDomainFlags into LED colours for the summary display.
    /// </summary>
    public sealed class RoutingDomainFlagsColourConverter : IValueConverter
    {
        #region Singleton Implementation

        /// <summary>
        /// Public constructor. A shared instance is available through Instance.
        /// </summary>
        public RoutingDomainFlagsColourConverter()
        {
        }

        /// <summary>
        /// Created once during type initialization and returned by Instance on every call.
        /// </summary>
        private static readonly RoutingDomainFlagsColourConverter s_instance = new RoutingDomainFlagsColourConverter();

        public static RoutingDomainFlagsColourConverter Instance
        {
            get
            {
                return s_instance;
            }
        }

        #endregion

        #region IValueConveter Members

        /// <summary>
        /// Converts the flags value into an LED colour for the spigot action indicator.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LedColourType color;

            // A null source shows all LEDs off; it skips the flag tests but still goes through the
            // target type checks below.
            if (value == null)
            {
                color = LedColourType.AllOff;
            }
            else if (value is RoutingDomainFlags)
            {
                var flags = (RoutingDomainFlags)value;
                // IndexMarker never selects a branch; it only picks the first colour of each pair
                // below.
                bool indexMarker = IsFlagSet(flags, RoutingDomainFlags.IndexMarker);

                // The first matching test wins, so order matters: flags with both StreamTieClear
                // and TriggerLevelSet give Red, or Green when IndexMarker is set.
                if (IsFlagSet(flags, RoutingDomainFlags.StreamTieClear))
                {
                    color = indexMarker ? LedColourType.Green : LedColourType.Red;
                }
                else if (IsFlagSet(flags, RoutingDomainFlags.TechTieSet)
                    && IsFlagSet(flags, RoutingDomainFlags.StreamTieSet))
                {
                    color = indexMarker ? LedColourType.Orange : LedColourType.Yellow;
                }
                else if (IsFlagSet(flags, RoutingDomainFlags.TriggerLevelSet))
                {
                    color = indexMarker ? LedColourType.Lime : LedColourType.Pink;
                }
                else if (IsFlagSet(flags, RoutingDomainFlags.TechTieClear)
                    && IsFlagSet(flags, RoutingDomainFlags.StreamTieSet))
                {
                    color = indexMarker ? LedColourType.Orange : LedColourType.Yellow;
                }
                else if (IsFlagSet(flags, RoutingDomainFlags.Mixed))
                {
                    color = indexMarker ? LedColourType.Blue : LedColourType.VSLime;
                }
                else
                {
                    // None of the tested flag combinations matched.
                    color = indexMarker ? LedColourType.AllOff : LedColourType.Unknown;
                }
            }
            else
            {
                DebugLog.Trace.TraceEvent(TraceEventType.Error, 0, "RoutingDomainFlagsColourConverter: Unsupported value type");
                return DependencyProperty.UnsetValue;
            }

            if (targetType == typeof(LedColourType))
            {
                return color;
            }
            if (targetType == typeof(Brush))
            {
                // The "SATURATED" parameter is passed through to ColorConverter, which builds the
                // brush from the chosen colour.
                return ColorConverter.Instance.Convert(color, targetType, "SATURATED", null);
            }

            DebugLog.Trace.TraceEvent(TraceEventType.Error, 0, "RoutingDomainFlagsColourConverter: Cannot convert value");
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DebugLog.Trace.TraceEvent(TraceEventType.Error, 0, "RoutingDomainFlagsColourConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }

        #endregion

        /// <summary>
        /// True only when every bit of flag is present in flags, so a multi-bit mask that overlaps
        /// only partly gives false.
        /// </summary>
        private static bool IsFlagSet(RoutingDomainFlags flags, RoutingDomainFlags flag)
        {
            return ((flags & flag) == flag);
        }
    }
}
