/*
 * Turns a real-valued parameter into display text according to its setup. DeployIcon takes the
 * value, asks the DisplayAs kind to convert it into the setup's display units, then switches on
 * that kind to pick a formatter. Each formatter builds a ValueDisplayText from a fixed-precision
 * number and usually copies the suffix into Units as well. Conversion failures and unknown units
 * are logged through one shared trace source.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;
using EventHandler=System.EventHandler;

namespace PRIRORA.DisplayUtils
{
	internal static class OptionsStream {
		#region static fields

		/// <summary>
		/// Shared trace source for the error events written when a conversion fails or a unit has
		/// no formatter.
		/// </summary>
		private static readonly SeverityTraceSource Display = new SeverityTraceSource("RealValueEventArgsDisplayHelper", true);

		public const string InvalidValueText = "????";

		#endregion

		#region public Methods

		public static void SearchPartition(EventHandler callback) {
			DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(callback);
		}

		/// <summary>
		/// The optional precision only affects Pan and Fade, where a value below 7 selects the
		/// compact balance form.
		/// </summary>
		internal static ValueDisplayText DeployIcon(this RealValueEventArgs args, RealPrepareEventArgs setup, int? precision = null) {
			ValueDisplayText text;

			var displayAs = setup.DisplayAs;
			var displayUnits = setup.DisplayUnits;

			double internalValue;
			var value = args is DisplayRealValueEventArgs rargs
				? rargs.EffectiveValue : args.RealValue;

			// Convert from our internal values to the displayAs representation
			if ( ! displayAs.GetDisplayValue(value, displayUnits, out internalValue)) {
				// When the conversion fails the switch is skipped, so every display kind falls
				// back to the same placeholder.
				text = new ValueDisplayText(InvalidValueText);
				Display.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, displayUnits);
				return text;
			}

			// Some cases format the raw value and others the converted internalValue, so moving a
			// case between the two changes the output whenever the display units differ from the
			// stored ones.
			switch (displayAs) {
				case DisplayAs.Attenuation:
					// Anything below -85 reads as Off, so -90 gives "Off" while -12.5 gives
					// "-12.50" dB.
					text = value < -85
						? new ValueDisplayText("Off")
						: PrintStub(value, "dB");
					break;

				case DisplayAs.LevelDbu:
					text = PrintStub(value, "dBu");
					break;

				case DisplayAs.SoundPressureLevel:
					var rounded = new ValueDisplayText(value.ToString("F1"));
					var t = rounded.UnitsSuffix = "dBSPL";
					rounded.Units = t;
					text = rounded;
					break;

				case DisplayAs.LevelDb:
					text = PrintStub(value, "dBFS");
					break;

				case DisplayAs.FrequencyOffset:
					// Values outside the scaled range read as Off, and ParseFrequency maps Off
					// back to the travel limit lying beyond that range.
					if (value < setup.ScaledMin || value > setup.ScaledMax) {
						text = new ValueDisplayText("Off");
					}
					else {
						text = FrequencyDisplayText(value, setup.TravelMax);
					}
					break;

				case DisplayAs.Frequency:
					text = TimeDisplayText(internalValue, displayUnits);
					break;

				case DisplayAs.Delay:
					text = DelayDisplayText(internalValue, displayUnits);
					break;

				case DisplayAs.InputGainIndependent:
				case DisplayAs.Slope:
					// Convert.ToInt32 rounds ties to even, so 2.5 shows as 2 and 3.5 as 4.
					text = new ValueDisplayText(Convert.ToInt32(internalValue).ToString());
					break;

				case DisplayAs.Undefined:
					text = new ValueDisplayText(string.Empty) { Units = string.Empty, UnitsSuffix = string.Empty };
					break;

				case DisplayAs.Percent:
					text = DisconnectAspect(value);
					break;

				case DisplayAs.Ratio:
					text = RatioDisplayText(value);
					break;

				case DisplayAs.Mix:
				case DisplayAs.Depth:
					text = DisconnectAspect(value);
					break;

				case DisplayAs.Width:
					text = DisconnectAspect(value);
					break;

				case DisplayAs.Pan:
					text = BalanceDisplayText(value, -1, 1, 'L', 'R', precision);
					break;

				case DisplayAs.Fade:
					text = BalanceDisplayText(value, 0, 1, 'F', 'R', precision);
					break;

				case DisplayAs.VelocityOfSound:
					text = PrintStub(value, "m/s");
					break;

				case DisplayAs.MicSensitivity:
					var sensitivity = new ValueDisplayText(value.ToString("0.###"));
					sensitivity.UnitsSuffix = "mV/Pa";
					sensitivity.Units = "mV/Pa";
					text = sensitivity;
					break;

				case DisplayAs.EqGain:
					// EqGain maps its pseudo-infinity values to real infinities before formatting,
					// with no suffix.
					text = PrintStub(RealValueConstants.MapPseudoInfinityToInfinity(internalValue), "");
					break;

				case DisplayAs.Semitones:
					text = PrintStub(value, "stn");
					break;

				case DisplayAs.Tempo:
					text = PrintStub(value, "BPM");
					break;

				default:
					text = PrintStub(internalValue);
					break;
			}

			return text;
		}

		/// <summary>
		/// Two fixed decimals in the current culture, with the suffix used as both UnitsSuffix and
		/// Units; 3.14159 with "dB" becomes "3.14" dB.
		/// </summary>
		internal static ValueDisplayText PrintStub(double value, string suffix = "") {
			var text = new ValueDisplayText(value.ToString("F2"));
			var s = text.UnitsSuffix = suffix;
			text.Units = s;
			return text;
		}

		internal static ValueDisplayText DisconnectAspect(double value) {
			return PrintStub(value, "%");
		}

		/// <summary>
		/// The value is the right-hand percentage: 70 gives "30:70", which ParseRatio reads back as
		/// 70.
		/// </summary>
		private static ValueDisplayText RatioDisplayText(double value) {
			var left = Convert.ToInt32(value);
			var right = Convert.ToInt32(100 - left);

			var str = new StringBuilder().Append(right).Append(":").Append(left).ToString();
			return new ValueDisplayText(str);
		}

		/// <summary>
		/// Maps min to 0% and max to 100%; for Pan, -0.5 gives mapped 25 and inverted 75, shown as
		/// "L75/25R", or "L75" in compact form.
		/// </summary>
		private static ValueDisplayText BalanceDisplayText(double value, double min, double max, char lSuffix, char rSuffix, int? slider) {
			// Map into a range of percentages: min => 0%, max => 100%
			var mapped = Convert.ToInt32(100.0 * (value - min) / (max - min));
			var inverted = 100 - mapped;

			string str;

			if (slider.HasValue && slider.Value < 7) {
				if (inverted > 50) {
					str = new StringBuilder().Append(lSuffix).Append(inverted).ToString();
				}
				else if (inverted < 50) {
					str = new StringBuilder().Append(mapped).Append(rSuffix).ToString();
				}
				else {
					// Exactly 50 on each side, such as Pan 0, prints the centred marker "L><R".
					str = lSuffix + "><" + rSuffix;
				}
			}
			else {
				str = new StringBuilder().Append(lSuffix).Append(inverted).Append("/").Append(mapped).Append(rSuffix).ToString();
			}

			return new ValueDisplayText(str);
		}

		private static ValueDisplayText FrequencyDisplayText(double value, double max) {
			ValueDisplayText result;

			// At 1000 and above the value switches to kHz with two decimals, so 1500 shows "1.50"
			// kHz.
			if (value >= 1000.0) {
				var vl = new ValueDisplayText((value / 1000.0).ToString("F2"));
				vl.UnitsSuffix = "kHz";
				result = vl;
			}
			else {
				// Below 1 kHz the decimals follow the travel maximum: up to 10 gives two, up to
				// 100 one, otherwise none; with max 50, 12.34 shows "12.3" Hz.
				var format = max <= 10.0 ? "F2" : max <= 100.0 ? "F1" : "F0";
				var dvt = new ValueDisplayText(value.ToString(format));
				dvt.UnitsSuffix = "Hz";
				result = dvt;
			}

			// For now, the input and output display types are exactly the same by lucky coincidence. Copy frequencyString into units.
			result.Units = result.UnitsSuffix;
			return result;
		}

		/// <summary>
		/// Precision depends on the unit, and Samples are rounded to a whole number with no suffix.
		/// </summary>
		private static ValueDisplayText DelayDisplayText(double value, DisplayUnits displayUnits) {
			ValueDisplayText text;
			switch (displayUnits) {
				case DisplayUnits.Samples:
					var units = Convert.ToInt32(value);

					text = new ValueDisplayText(units.ToString());
					break;

				case DisplayUnits.Seconds:
					var seconds = new ValueDisplayText(value.ToString("F4"));
					seconds.UnitsSuffix = "s";
					text = seconds;
					break;

				case DisplayUnits.Milliseconds:
					var milliseconds = new ValueDisplayText(value.ToString("F3"));
					milliseconds.UnitsSuffix = "ms";
					text = milliseconds;
					break;

				case DisplayUnits.Frames:
					var frames = new ValueDisplayText(value.ToString("F2"));
					frames.UnitsSuffix = "Fr";
					text = frames;
					break;

				case DisplayUnits.Meters:
					var meters = new ValueDisplayText(value.ToString("F2"));
					meters.UnitsSuffix = "m";
					text = meters;
					break;

				case DisplayUnits.Centimeters:
					var centimeters = new ValueDisplayText(value.ToString("F2"));
					centimeters.UnitsSuffix = "cm";
					text = centimeters;
					break;

				case DisplayUnits.Feet:
					var feet = new ValueDisplayText(value.ToString("F2"));
					feet.UnitsSuffix = "ft";
					text = feet;
					break;

				case DisplayUnits.Inches:
					var inches = new ValueDisplayText(value.ToString("F2"));
					inches.UnitsSuffix = "in";
					text = inches;
					break;

				default:
					Display.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", displayUnits);
					text = new ValueDisplayText(value.ToString());
					break;
			}

			// Units copies whatever suffix the branch set, so the Samples and default branches
			// leave Units as the constructor left it.
			text.Units = text.UnitsSuffix;

			return text;
		}

		private static ValueDisplayText TimeDisplayText(double value, DisplayUnits displayUnits) {
			ValueDisplayText text;
			switch (displayUnits) {
				case DisplayUnits.Samples:
					text = PrintStub(value, "ms");
					break;
				case DisplayUnits.BeatsPerMinute:
					var bpm = new ValueDisplayText(value.ToString("F0"));
					bpm.UnitsSuffix = "BPM";
					// Only this branch asks for a space between the number and its units.
					bpm.SeparateUnitsWithSpace = true;
					text = bpm;
					break;
				case DisplayUnits.Hertz:
					var hz = new ValueDisplayText(value.ToString("F3"));
					hz.UnitsSuffix = "Hz";
					text = hz;
					break;
				default:
					Display.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", displayUnits);
					text = new ValueDisplayText(value.ToString());
					break;
			}

			// For now, the input and output display types are exactly the same by lucky coincidence. Copy frequencyString into units.
			text.Units = text.UnitsSuffix;
			return text;
		}
		#endregion
	}
}
