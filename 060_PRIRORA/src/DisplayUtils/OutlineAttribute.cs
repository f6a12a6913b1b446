/*
 * Parses user-entered text back into a real value for a parameter. LoadPage first tries a format
 * special to the DisplayAs kind, then infinity text, then a plain number with unit characters
 * stripped. The number is converted to the internal representation, clamped to the travel range
 * and returned as new event args. True is returned only when the conversion succeeded and the
 * value lay inside the range.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils
{
    internal static class OutlineAttribute {
        static SeverityTraceSource _severity = new SeverityTraceSource("RealValueEventArgsParseHelper", true);

		#region public Methods

		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Design",
			"CA1031:DoNotCatchGeneralExceptionTypes",
			Justification = "None"
		)]
		internal static bool LoadPage(this string s, RealPrepareEventArgs value, out RealValueEventArgs result) {
			// A parse failure leaves result null, but a clamped value is still returned alongside
			// false.
			result = null;

			var valid = false;
			double? parsed;
			parsed = null;
			var factor = 1.0;

			// See if we have some special format that we can handle
			switch (value.DisplayAs) {
				// Each special parser either rejects the text with false or returns true with
				// parsed null to fall through to the generic parse.
				case DisplayAs.Pan:
					if ( ! ParseBalance(s, -1, 1, out parsed)) {
						return false;
					}
					break;
				case DisplayAs.Fade:
					if ( ! ParseBalance(s, 0, 1, out parsed)) {
						return false;
					}
					break;
				case DisplayAs.Ratio:
					if ( ! ParseRatio(s, out parsed)) {
						return false;
					}
					break;
				case DisplayAs.FrequencyOffset:
					if ( ! ParseFrequency(s, value, out parsed, ref factor)) {
						return false;
					}
					break;
				case DisplayAs.Attenuation:
					if (String.Equals(s, "Off", StringComparison.OrdinalIgnoreCase)) {
						// Off becomes -10000, well below the -85 level that DeployIcon shows as
						// Off.
						parsed = -10e3;
					}
					break;
			}

			if ( ! parsed.HasValue) {
				// Is it an infinity?
				var dbMap = value.DisplayAs == DisplayAs.EqGain;
				// Infinity text is accepted only when the travel range is open at that end; EqGain
				// treats limits beyond 100e9 as open and stores ±1e12.
				if (double.IsPositiveInfinity(value.TravelMax) || (dbMap && value.TravelMax > +100e9)) {
					parsed = ParseInfinity(double.PositiveInfinity, s);
					if (dbMap && parsed.HasValue) {
						parsed = +1e12;
					}
				}

				if ( ! parsed.HasValue && (double.IsNegativeInfinity(value.TravelMin) || (dbMap && value.TravelMin < -100e9))) {
					parsed = ParseInfinity(double.NegativeInfinity, s);
					if (dbMap && parsed.HasValue) {
						parsed = -1e12;
					}
				}
			}

			if ( ! parsed.HasValue) {
				// The culture's decimal separator becomes a dot, then all but digits, dots and
				// minus signs is removed: "-3,5 dB" in a comma culture becomes "-3.5".
				var pattern = "[^.0-9-]";
				// Strip off any chars (like % and dB) that we can't handle
				var withoutUnits = Regex.Replace(s.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), pattern, "");
				// Text with no digits left, such as "dB", strips to an empty string and the
				// FormatException returns false.
				try {
					// Parse the results
					parsed = double.Parse(withoutUnits, System.Globalization.CultureInfo.InvariantCulture) * factor;
				}
				catch (FormatException) {
					return false;
				}
			}

			// Convert the parsed value to some internal format, limit it, and then
			// set the slider.
			double limited;
			if (parsed.HasValue && value.DisplayAs.GetFunctionValue(parsed.Value, value.DisplayUnits, out limited)) {
				if (limited < value.TravelMin) {
					limited = value.TravelMin;
				}
				else if (limited > value.TravelMax) {
					limited = value.TravelMax;
				}
				else {
					// A clamped value, such as 15 with TravelMax 12, still yields result 12 but
					// returns false.
					valid = true;
				}

				result = new RealValueEventArgs(limited);
			}

			return valid;
		}

		#endregion

		#region private Methods

		/// <summary>
		/// Compares a case-insensitive prefix against the current culture's text for that infinity,
		/// so trailing units are allowed.
		/// </summary>
		private static double? ParseInfinity(double comp, string s) {
			var inf = comp.ToString();
			if (s.StartsWith(inf, StringComparison.InvariantCultureIgnoreCase)) {
				return comp;
			}

			return null;
		}

        // Returns true is successful, else false.
        private static bool ParseBalance(string s, double min, double max, out double? value) {
	        value = null;

            // Only the part before a slash counts: "L75/25R" keeps "75", and Pan then gives 1 +
            // (-2)(0.75) = -0.5.
            int rIndex = s.IndexOf('/');
			string sWithoutR = rIndex == -1 ? s : s.Substring(0, rIndex);
            var sLeftOfR = Regex.Replace(sWithoutR, @"[^.0-9]", "");

	        try
	        {
				// Parse the results (after removing any L/R designations)
				var percent = double.Parse(sLeftOfR);
				value = max + (min - max) * (percent / 100.0);
	        }
	        catch (FormatException)
	        {
		        return false;
	        }

	        return true;
        }

		// Returns true if successful, false if it fails to parse
		private static bool ParseRatio(string s, out double? value) {
			value = null;

			var index = s.IndexOf(':');
			if (index == -1) { 
				// Without a colon the text falls through to the generic number parse.
				return true;
			}

			var pLeftOfColon = s.Substring(0, index);
			var pRightOfColon = s.Remove(0, index + 1);

			try {
				// Parse the results.
				var a = double.Parse(pLeftOfColon);
				var b = double.Parse(pRightOfColon);
				// "30:70" gives 100 * 70 / 100 = 70, the percentage of the right-hand part; "0:0"
				// gives NaN, which is rejected.
				value = 100.0 * b / (a + b);
				if (double.IsNaN(value.Value)) {
					return false;
				}
			}
			catch (FormatException) {
				return false;
			}

			return true;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Design",
			"CA1062:Validate arguments of public methods",
			MessageId = "0",
			Justification = "None"
		)]
		private static bool ParseFrequency(string s, RealPrepareEventArgs value, out double? parsed, ref double factor) {
			// Off is normal, otherwise it might be kHz.
			if (String.Equals(s, "Off", StringComparison.OrdinalIgnoreCase)) {
				// Off picks whichever travel limit lies outside the scaled range; with no such
				// limit Off is rejected.
				if (value.TravelMin < value.ScaledMin) {
					parsed = value.TravelMin;
				}
				else if (value.TravelMax > value.ScaledMax) {
					parsed = value.TravelMax;
				}
				else {
					parsed = null;
					return false;
				}
			}
			else {
				// Any k, as in "1.5kHz", scales the stripped number by 1000, giving 1500.
				if (s.ToLower().Contains("k")) {
					factor = 1000;
				}

				parsed = null;
			}
			return true;
		}
        #endregion
    }
}
