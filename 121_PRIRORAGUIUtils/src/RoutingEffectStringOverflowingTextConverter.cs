using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using static GUIUtils.ConverterTrace;

namespace PRIRORA.GUIUtils
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This object does not need to be disposed.")]
    public sealed class RoutingEffectStringOverflowingTextConverter : IMultiValueConverter
    {
        public RoutingEffectStringOverflowingTextConverter()
        {
        }

        /// <summary>
        /// One shared instance; the converter holds no state.
        /// </summary>
        public static RoutingEffectStringOverflowingTextConverter Instance { get; } = new RoutingEffectStringOverflowingTextConverter();

		/// <summary>
		/// Converts SourceName and EffectName properties of a <see cref="RoutingSnapshot"/> into human-readable string.
		/// </summary>
		/// <param name="values">Corresponding <see cref="RoutingSnapshot"/> properties.</param>
		/// <param name="targetType">The type in which to convert to. This is not used.</param>
		/// <param name="parameter">optional uint, specifies maximum string length.</param>
		/// <param name="culture">The CultureInfo object that represents the culture in which the converter is running. This is not used.</param>
		/// <returns>string that represents the input parameters in a form suitable for display in a UI.</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Two or three values are allowed, but the Rack branches read values[2], so they need
			// three.
			if (values.Length < 2 || values.Length > 3)
			{
				Source.TraceEvent(TraceEventType.Error, 0, "RoutingEffectStringOverflowingTextConverter: incorrect number of input values");
				return DependencyProperty.UnsetValue;
			}

			// A null or non-string second value is treated as empty, which fails the Rack test and
			// falls through.
			var strings = (values[1] as string ?? string.Empty).Split('\n');

			if (values.Length == 3 && strings[0].StartsWith("Rack"))
			{
				if (strings.Length == 1)
				{
					// A single line is split at commas, and rackSlot[1] becomes the second value,
					// so the line must contain a comma. "Rack 3, Slot 4" gives "FX 3" on the first
					// line and " Slot 4" as the formatted text.
					var rackSlot = strings[0].Split(',');
					return rackSlot[0].Replace("Rack", "FX") + System.Environment.NewLine + OrderResource(new[] { values[0], rackSlot[1], values[2] }, targetType, parameter, culture);
				}

				if (strings.Length == 2 && strings[0].Contains(", Slot "))
				{
					// "Rack 3, Slot 4\nReverb" gives "FX 3.4", then a new line with "Reverb"
					// formatted by the overflow converter.
					return strings[0].Replace("Rack", "FX").Replace(", Slot ", ".") + System.Environment.NewLine + OrderResource(new[] { values[0], strings[1], values[2] }, targetType, parameter, culture);
				}
			}
			// Every other shape is passed through to the plain overflow converter unchanged.
			return StringOverflowingTextConverter.Instance.Convert(values, targetType, parameter, culture);
		}

		private string OrderResource(object[] values, System.Type targetType, object parameter, CultureInfo culture)
		{
			return StringOverflowingTextConverter.Instance.Convert(values, targetType, parameter, culture).ToString();
		}

		/// <summary>
		/// Not used.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            Source.TraceEvent(TraceEventType.Error, 0, "RoutingEffectStringOverflowingTextConverter: ConvertBack not supported");
            return new[] { DependencyProperty.UnsetValue };
        }
    } // end of class RoutingEffectStringOverflowingTextConverter
} // end of namespace PRIRORA.GUIUtils
