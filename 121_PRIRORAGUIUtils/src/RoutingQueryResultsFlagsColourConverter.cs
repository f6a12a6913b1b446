/*
 * Turns a QueryResultFlags value into an LED colour for WPF bindings by testing flags in a fixed
 * priority order: the first match picks a pair of colours, and the OK flag picks which of the two.
 * The colour is returned as a LedColourType or, for a Brush target, passed to
 * LedColourToFillBrushConverter with the "SATURATED" parameter. Failures and ConvertBack log an
 * error to the Converters trace source and return DependencyProperty.UnsetValue.
 */
using PRIRORA.DisplayUtils.Routing;
using PRIRORA.NetworkTypes;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace PRIRORA.GUIUtils
{
    public sealed class RoutingQueryResultsFlagsColourConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance, reached through Instance; the converter holds no state.
        /// </summary>
        private static readonly RoutingQueryResultsFlagsColourConverter s_instance = new RoutingQueryResultsFlagsColourConverter();

        public static RoutingQueryResultsFlagsColourConverter Instance
        {
            get { return RoutingQueryResultsFlagsColourConverter.s_instance; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LedColourType ledColour;

            // A null value is not an error: it yields Black and still goes through the target type
            // handling below.
            if (value == null)
            {
                ledColour = LedColourType.Black;
            }
            else
            {
                if (!(value is QueryResultFlags))
                {
                    global::GUIUtils.TraceSources.Converters.TraceEvent(TraceEventType.Error, 0, "RoutingQueryResultsFlagsColourConverter: Unsupported value type");
                    // UnsetValue tells the binding that no value was produced, so it falls back to
                    // its fallback value.
                    return DependencyProperty.UnsetValue;
                }

                QueryResultFlags queryResults = (QueryResultFlags)value;
                bool isOk = HasFlags(queryResults, QueryResultFlags.OK);

                // Order settles overlaps: Locked beats every other flag, so Locked with Partial
                // shows yellow, and Partial is tested before PartiallyConnected, so Partial with
                // PartiallyConnected and UnroutableSource shows blue.
                if (HasFlags(queryResults, QueryResultFlags.Locked))
                {
                    ledColour = (isOk ? LedColourType.Yellow : LedColourType.Yellow50);
                }
                else if (HasFlags(queryResults, QueryResultFlags.Connected) && HasFlags(queryResults, QueryResultFlags.UnroutableSource))
                {
                    ledColour = (isOk ? LedColourType.HotPurple : LedColourType.Purple);
                }
                else if (HasFlags(queryResults, QueryResultFlags.Partial))
                {
                    ledColour = (isOk ? LedColourType.Blue : LedColourType.Blue50);
                }
                else if (HasFlags(queryResults, QueryResultFlags.PartiallyConnected) && HasFlags(queryResults, QueryResultFlags.UnroutableSource))
                {
                    ledColour = (isOk ? LedColourType.HotPurple : LedColourType.Purple);
                }
                else if (HasFlags(queryResults, QueryResultFlags.TransmissionRestricted))
                {
                    ledColour = (isOk ? LedColourType.YellowGreen50 : LedColourType.Aqua);
                }
                else
                {
                    // When none of the listed flags is set, OK alone gives Black, the same colour
                    // as a null value, and no OK gives Green.
                    ledColour = (isOk ? LedColourType.Black : LedColourType.Green);
                }
            }

            // Target types are compared exactly, so a request for Object or for a Brush subclass
            // falls through to the error below.
            if (targetType == typeof(LedColourType))
            {
                return ledColour;
            }

            if (targetType == typeof(Brush))
            {
                return LedColourToFillBrushConverter.Instance.Convert(ledColour, targetType, "SATURATED", null);
            }

            global::GUIUtils.TraceSources.Converters.TraceEvent(TraceEventType.Error, 0, "RoutingQueryResultsFlagsColourConverter: Cannot convert value");
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            global::GUIUtils.TraceSources.Converters.TraceEvent(TraceEventType.Error, 0, "RoutingQueryResultsFlagsColourConverter: ConvertBack not supported");
            return DependencyProperty.UnsetValue;
        }

        private static bool HasFlags(QueryResultFlags queryResults, QueryResultFlags flags)
        {
            // Every bit of the mask must be set, not just one of them.
            return ((queryResults & flags) == flags);
        }
    }
}
