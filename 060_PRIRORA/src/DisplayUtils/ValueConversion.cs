using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;

namespace PRIRORA.DisplayUtils
{
	// handle value conversion from "top" view to "bottom" view; subclassed for type-specific
	// implementations of actual conversion algorithms.
	internal abstract class OutlineProvider : IRepresentsNameValue
	{
		protected OutlineProvider()
		{ }

		#region IRepresentsNameValue implementation
		public string LongName
		{
			get
			{
				return string.Empty;
			}
		}

		public string ShortName
		{
			get
			{
				return string.Empty;
			}
		}

		public string FormatComponent
		{
			get
			{
				return string.Empty;
			}
		}
		#endregion
	}

	//
	// Real Value Editor description
	// This class supplies the "how the user sees/interacts with the underlying RealValueEventArgs data"
	//
	internal static class DiskEditor
	{
		// Travel limits beyond this value are treated as pseudo-infinity for raw real displays.
		private const double PSEUDO_INFINITY_THRESHOLD = 1E11;

		// telco-666 :: Added trace source for use in console logs
		private static SeverityTraceSource _severityTraceSource = new SeverityTraceSource("RealValueEventArgsParseHelper", true);

		// Converts the string entered by the user, using the DisplayAs and DisplayUnits of the source, back to the
		// "real value" units.
		// Returns true if user text is valid, false otherwise. If valid, fills out result; otherwise result is null.
		// Telco-374 - Display negative Pan percentages. Pan entries are parsed before the general-case conversion.
		// Telco-290 - Added support for Karaoke milliseconds(k).
		internal static bool AttachFile(this string format, RealPrepareEventArgs source, out RealValueEventArgs result)
		{
			result = null;
			// store parsed input value in a temporary value
			double? tempValue = null;
			// factor applied to the number parsed in the general case, e.g. for a 'k' suffix
			double multiplier = 1;

			// Panning should be handled first and bypass logic for backward compatibility with old format for PAN value
			// Telco 374 - Check for PanTypes first since we no longer condition on numbers beginning with a [+-]
			if (source.DisplayAs == DisplayAs.PanF)
			{
				if (!PublishClient(format, -1, 1.0, out tempValue))
				{
					return false;
				}
			}
			else if (source.DisplayAs == DisplayAs.PanD)
			{
				if (!PublishClient(format, 0, 1.0, out tempValue))
				{
					return false;
				}
			}
			else if (source.DisplayAs == DisplayAs.Gemini)
			{
				if (!BatchBuildTemplate(format, out tempValue))
				{
					return false;
				}
			}
			else if (source.DisplayAs == DisplayAs.Phase)
			{
				if (!SortPlugin(format, source, out tempValue, ref multiplier))
				{
					return false;
				}
			}
			else if (source.DisplayAs == DisplayAs.Vol)
			{
				if (string.Equals(format, "Off", StringComparison.OrdinalIgnoreCase))
				{
					// This is the same raw level that SolutionDesigner shows as "Off" (anything
					// below -85), so an "Off" entry round-trips.
					tempValue = -10000;
				}
			}

			// 1) Check for and handle Infinity stuff. If the user entry starts with "Infinity" or "-Infinity", the
			// value becomes infinity when the corresponding end of the travel range is infinite. Raw real displays
			// use pseudo-infinity values instead. We check for Infinity stuff here only if we did not already parse the value.
			if (!tempValue.HasValue)
			{
				// Raw real displays have no true infinity, so limits beyond 1E11 count as infinite
				// and a matching entry is stored as plus or minus 1E12 instead.
				bool usesPseudoInfinity = (source.DisplayAs == DisplayAs.RawReal);
				if (double.IsPositiveInfinity(source.TravelMax) ||
					(usesPseudoInfinity && source.TravelMax > PSEUDO_INFINITY_THRESHOLD))
				{
					tempValue = ReduceSelection(double.PositiveInfinity, format);
					if (usesPseudoInfinity && tempValue.HasValue)
					{
						tempValue = 1E12;
					}
				}
				// The next check duplicates the previous one for the negative end of the range.
				if (!tempValue.HasValue && (double.IsNegativeInfinity(source.TravelMin) ||
					(usesPseudoInfinity && source.TravelMin < -PSEUDO_INFINITY_THRESHOLD)))
				{
					tempValue = ReduceSelection(double.NegativeInfinity, format);
					if (usesPseudoInfinity && tempValue.HasValue)
					{
						tempValue = -1E12;
					}
				}
			}

			// If tempValue hasn't been filled out by the type-specific parsing or the Infinity stuff,
			// then the "general case" conversion used for most controls is the
			// path we take to convert the user string back into a raw value for storage.
			//
			// telco-149 / telco-316 :: Fix for the Karoake Delay value (removed DisplayAs.KaraokeDelay)
			if (!tempValue.HasValue)
			{
				// remove any non-numeric characters and try again
				string numberString = System.Text.RegularExpressions.Regex.Replace(format.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), @"[^.0-9-]", "");
				try
				{
					// NOTE : at this point there should only be a number. Apply the multiplier determined while parsing.
					tempValue = (double.Parse(numberString, System.Globalization.CultureInfo.InvariantCulture) * multiplier);
				}
				catch (FormatException)
				{		// eat it here
					return false;
				}
			}

			// Convert from Real Units to Output Units
			double realValue;
			// Even a parsed value is rejected if the display conversion back to real units fails;
			// result stays null and false is returned.
			if (tempValue.HasValue && source.DisplayAs.GetFunctionValue(tempValue.Value, source.DisplayUnits, out realValue))
			{
				result = new RealValueEventArgs(realValue);
			}
			return (result != null);
		}

		/// <summary>
		/// Matches only when the entry begins with the text the runtime gives for that infinity
		/// value; the comparison ignores case, so any trailing text after the match is accepted.
		/// </summary>
		private static double? ReduceSelection(double number, string str)
		{ 	// if string starts with the given form of infinity
			if (str.StartsWith(number.ToString(), StringComparison.InvariantCultureIgnoreCase))
				return number;
			return null;
		}

		// Converts text entered in view units to values in real units for Pan displays.
		// The percentage before any '/' maps from high (0%) to low (100%).
		private static bool PublishClient(string value, double low, double high, out double? output)
		{
			output = null;

			// Retrieve the value part of the string which comes before any '/' character
			int subDivisor = value.IndexOf('/');
			// Telco-463 :: if the string includes a slash, then copy the string up the to slash, if not read the entire string
			string percentString = subDivisor != -1 ? value.Substring(0, subDivisor) : value;

			// Remove any other non-numeric
			string numberString = System.Text.RegularExpressions.Regex.Replace(percentString, @"[^.0-9]", "");

			// Convert the remaining characters into a double value in the range 0 to 100.
			try
			{ 	// Map percentage linearly into the range
				double percentDouble = double.Parse(numberString);
				// 0% gives high and 100% gives low. Values above 100 are not clamped and land
				// outside the range.
				output = high + ((low - high) * (percentDouble / 100));
			}
			// Parse failure? It's not a valid percentage.
			catch (FormatException)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Returns true with a null output when there is no ':', so the caller falls through to the
		/// general case.
		/// </summary>
		private static bool BatchBuildTemplate(string value, out double? output)
		{
			output = null;
			// text consists of two numbers separated by a ':'
			// Examples  '10:50', '00120:00.5001'
			// The result is the second number as a percentage of the sum of both
			const string divider = ":";

			int subDivisor = value.IndexOf(divider);
			if (subDivisor == -1)
			{ 	// If there is no divider, leave the value to the general case conversion
				return true;
			}

			string firstNumber = value.Substring(0, subDivisor);
			string secondNumber = value.Remove(0, subDivisor + 1);

			try
			{
				double firstValue = double.Parse(firstNumber);
				double secondValue = double.Parse(secondNumber);

				// For example "10:50" gives 100 * 50 / 60 = 83.33. This is the inverse of
				// UncheckAction, which shows 83 as "17:83".
				output = 100 * secondValue / (firstValue + secondValue);
				if (double.IsNaN(output.Value))
				{
					return false;
				}
					
			}
			catch (FormatException)
				// Parse failure? One of the numbers is not valid.
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Handles the "Off" entry and the 'k' modifier for the value conversion
		/// </summary>
		/// <remarks>
		/// telco-252 - Need to convert time value to reflect the scale being sent to the channel
		/// </remarks>
		/// <param name="format">The text entered by the user.</param>
		/// <param name="source">The display parameters.</param>
		/// <param name="result">The parsed value, or null if left to the general case.</param>
		/// <param name="multiplier">Set to 1000 when the text contains 'k'.</param>
		private static bool SortPlugin(string format, RealPrepareEventArgs source, out double? result, ref double multiplier)
		{	// telco-454 :: Allow to set "Off" for an input gain control. 
			// telco-681 :: Allow input gain to range from 80dB to 12dB
			result = null;
			if (string.Equals(format, "Off", StringComparison.OrdinalIgnoreCase))
			{
				// "Off" maps to whichever travel limit lies outside the scaled range; the lower
				// end is checked first. If travel does not exceed the scaled range at either end,
				// "Off" is invalid.
				if (source.TravelMin < source.ScaledMin) //Do not allow the user to set the value lower than the lowest acceptable value
					result = source.TravelMin;
				else if (source.TravelMax > source.ScaledMax) //Do not allow the user to set the value higher than the highest acceptable value
					result = source.TravelMax;
				else
				{   // Otherwise "Off" is not a valid entry
					result = null;
					return false;
				}
			}
			else
			{       //telco-681 If we find 'k' in the string, set a multiplier to use later in the general case conversion
				// Any 'k' anywhere in the text, in either case, sets the multiplier, not only a
				// trailing one.
				if (format.ToLower().Contains("k"))
					multiplier = 1000;
				result = null;
			}
			// A true return with a null result means the caller must still run the general-case
			// conversion.
			return true;
		}
	}


	///<summary>
	/// Class encapsulates the algorithm used to map input values in the range 'minimum input' to 'maximum input'
	/// to output values in the range 'minimum output' to 'maximum output'.  The user of this class
	/// may also provide values to map at the limits of range, so that the mapping ramps towards them
	/// near the edges instead of being linear.
	/// </summary>
	internal class ClientResolver
	{
		private readonly System.Collections.Generic.List<ParabolaSegment> _segments;

		// Fraction of the input range used for the curved segments at the edges.
		private const double EdgeFraction = 0.25;

		#region Constructors and Destructors.


		/// <summary>
		/// Constructor which builds the segments of the mapping.
		/// </summary>
		/// <param name="minInput">Minimum input value.</param>
		/// <param name="maxInput">Maximum input value.</param>
		/// <param name="minOutput">Minimum output value.</param>
		/// <param name="maxOutput">Maximum output value.</param>
		/// <param name="negInfinityMap">Output reached at the lower edge of the linear part, or NaN for none.</param>
		/// <param name="posInfinityMap">Output reached at the upper edge of the linear part, or NaN for none.</param>
		public ClientResolver(double minInput, double maxInput, double minOutput, double maxOutput, double negInfinityMap = double.NaN, double posInfinityMap = double.NaN)
		{
			MinInput = minInput;
			MaxInput = maxInput;
			MinOutput = minOutput;
			MaxOutput = maxOutput;
			// We need to define how the output changes near our edges (infinite mapping).
			// It is 1/4 the input range. These values determine a ramp up and ramp down near the edges.
			double range = MaxInput - MinInput;
			bool haveMapNegInfinity = !double.IsNaN(negInfinityMap);
			bool haveMapPosInfinity = !double.IsNaN(posInfinityMap);

			double startCoeff;
			double endCoeff;
			double startMap;
			if (haveMapNegInfinity)
			{
				startCoeff = (MinInput + (range * EdgeFraction));
				startMap = negInfinityMap;
			}
			else
			{
				startCoeff = MinInput;
				startMap = MinOutput;
			}

			double endMap;
			if (haveMapPosInfinity)
			{
				endCoeff = (MaxInput - (range * EdgeFraction));
				endMap = posInfinityMap;
			}
			else
			{
				endCoeff = MaxInput;
				endMap = MaxOutput;
			}

			// Determine the gradient of the linear range so we can apply it to the edge segments

			double gradient = (endMap - startMap) / (endCoeff - startCoeff);

			_segments = new System.Collections.Generic.List<ParabolaSegment>();
			if (haveMapNegInfinity)
			{
				// Example: input 0..100, output 0..1, negMap 0.1, posMap 0.9. The linear part runs
				// from 25 to 75 with gradient 0.8 / 50 = 0.016, and this segment runs over 0..25
				// from output 0 to 0.1.
				_segments.Add(EnableClient(MinInput, (MinInput + (range * EdgeFraction)), MinOutput, negInfinityMap, gradient));
			}

			// The segment is written as A0 + A1*x with A2 = 0, so UncheckRegistry can solve it
			// without a square root.
			_segments.Add(new ParabolaSegment { MinInput = startCoeff, MaxInput = endCoeff, MinOutput = startMap, MaxOutput = endMap, A0 = startMap - (gradient * startCoeff), A1 = gradient, A2 = 0 });

			if (haveMapPosInfinity)
			{
				_segments.Add(ResolveAction(MaxInput - (range * EdgeFraction), MaxInput, posInfinityMap, MaxOutput, gradient));
			}
		}
		#endregion

		public double MinInput { get; private set; }
		public double MaxInput { get; private set; }
		public double MinOutput { get; private set; }
		public double MaxOutput { get; private set; }
		/// <summary>
		/// This builds the upper edge segment. Its slope at startCoeff equals incomingRamp, and it
		/// reaches endMap exactly at endCoeff. The quadratic term absorbs whatever change the
		/// straight ramp does not cover.
		/// </summary>
		private static ParabolaSegment ResolveAction(double startCoeff, double endCoeff, double startMap, double endMap, double incomingRamp)
		{
			double coefficient = endCoeff - startCoeff;         // Input span
			double remainder = endMap - startMap;           // Change
			double quadratic = ((remainder / coefficient) - incomingRamp) / coefficient;
			double linear = incomingRamp - (2 * startCoeff * quadratic);
			double constant = startMap - (startCoeff * (linear + (startCoeff * quadratic)));

			return new ParabolaSegment { MinInput = startCoeff, MaxInput = endCoeff, MinOutput = startMap, MaxOutput = endMap, A0 = constant, A1 = linear, A2 = quadratic };
		}

		/// <summary>
		/// This builds the lower edge segment, whose slope equals incomingRamp at endCoeff. In the
		/// 0..25 example above, quadratic = (0.016 - 0.004) / 25 = 0.00048 and the start slope is
		/// -0.008. The slope rises to 0.016 at 25.
		/// </summary>
		private static ParabolaSegment EnableClient(double startCoeff, double endCoeff, double startMap, double endMap, double incomingRamp)
		{
			double coefficient = endCoeff - startCoeff;         // Input span
			double remainder = endMap - startMap;           // Change
			double startSlope = ((2 * remainder) / coefficient) - incomingRamp;
			double quadratic = (incomingRamp - (remainder / coefficient)) / coefficient;
			double linear = startSlope - (2 * startCoeff * quadratic);
			double constant = startMap - (startCoeff * (startSlope - (startCoeff * quadratic)));

			return new ParabolaSegment { MinInput = startCoeff, MaxInput = endCoeff, MinOutput = startMap, MaxOutput = endMap, A0 = constant, A1 = linear, A2 = quadratic };
		}

		#region IRepresentsRange implementation
		/// <summary>
		/// Produces the output value that corresponds to input
		/// </summary>
		/// <param name="input">Value in the input range.</param>
		/// <returns>Value in the output range</returns>
		public double SearchComponent(double input)
		{
			// We don't know which segment this number is inside of so we need to loop through them until we find the one it is
			// inside of. Then we compute ax^2 + bx + c with the factors of that segment.
			ParabolaSegment segment = _segments.FirstOrDefault(candidate => input >= candidate.MinInput && input <= candidate.MaxInput);

			double converted;
			if (segment == null)
			{
				// Because of rounding errors we can land in a really small gap. This captures that gap.
				converted = MinOutput;
			}
			else
			{
				converted = (segment.A2 * input * input) + (segment.A1 * input) + segment.A0;
			}

			// Capture floating point imprecisions that cause slightly out of range values to be produced from an bi-directional (UI -> Native -> UI) conversion.
			if ((converted > MaxOutput) && ((converted - MaxOutput) < 0.0001)) converted = MaxOutput;
			// Check for near in range values that are out of range due to float/double round problems
			if ((converted < MinOutput) && ((MinOutput - converted) < 0.0001)) converted = MinOutput;

			return converted;
		}

		/// <summary>
		/// Produces the input value that corresponds to an output value.
		/// </summary>
		/// <param name="input">Value in the output range.</param>
		/// <returns>Value in the input range</returns>
		public double UncheckRegistry(double input)
		{
			ParabolaSegment segment = _segments.FirstOrDefault(candidate => input >= candidate.MinOutput && input <= candidate.MaxOutput);
			double solver;
			if (segment == null)
			{
				// Because of rounding errors we can land in a really small gap. This captures that gap.
				solver = MinInput;
			}
			else
			{
				// For a parabola this takes the '+' root of A2*x^2 + A1*x + (A0 - input) = 0. The
				// other root is never considered.
				solver = (segment.A2.Equals(0)) ? ((input - segment.A0) / segment.A1)   // Linear functions (A2 == 0) are solved directly.
													: ((-segment.A1 + Math.Sqrt((segment.A1 * segment.A1) - (4 * segment.A2 * (segment.A0 - input)))) / (2 * segment.A2));
			}
			// Capture floating point imprecisions that cause slightly out of range values to be produced from an bi-directional (UI -> Native -> UI) conversion.
			if ((solver > MaxInput) && ((solver - MaxInput) < 0.0001)) solver = MaxInput;
			// Check for near in range values that are out of range due to float/double round problems
			if ((solver < MinInput) && ((MinInput - solver) < 0.0001)) solver = MinInput;

			return solver;
		}
		#endregion


		#region Worker classes
		// Data structure that contains all the information required for a segment of the mapping
		private class ParabolaSegment
		{
			public double MinOutput { get; set; }
			public double MaxOutput { get; set; }
			public double MinInput { get; set; }
			public double MaxInput { get; set; }
			public double A0 { get; set; }
			public double A1 { get; set; }
			public double A2 { get; set; }
		}
		#endregion
	}


	/// <summary>
	/// This class formats a double into a string value representation.
	/// </summary>
	internal static class SolutionDesigner
	{
		private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("RealValueEventArgsDisplayHelper", true);
		public const string UNKNOWN_SYMBOL = "????";

		#region Public API 

		/// <summary>
		/// Registers a callback that is invoked when the conversion changes.
		/// </summary>
		/// <param name="callback">The callback.</param>
		public static void ReduceSelection(EventHandler callback)
		{
			DisplayAsUnitsConverterExtensions.RegisterConversionChangedCallback(callback);
		}


		/// <summary>
		/// Display the "real value" stored in the RealValue property (or the effective value)
		/// as a string formatted according to the DisplayAs enum.
		/// </summary>
		/// <remarks>
		/// TELCO-374 :: Display negative Pan percentages.
		/// </remarks>
		/// <param name="loadValue">The value.</param>
		/// <param name="delivery">The display parameters.</param>
		/// <param name="displayUnit">Optional display unit selecting the short pan format.</param>
		/// <returns>A new <see cref="ValueDisplayText"/> instance containing
		/// the value and corresponding units to be displayed in a UI control.
		/// </returns>
		internal static ValueDisplayText PublishClient(this RealValueEventArgs loadValue, RealPrepareEventArgs delivery, int? displayUnit = null)
		{
			ValueDisplayText result;
			var displayAs = delivery.DisplayAs;
			var mixUnits = delivery.DisplayUnits;
			// Display the value transformed from the "real value" by appyling given function and display parameters

			double realValue = (loadValue is DisplayRealValueEventArgs) ? ((DisplayRealValueEventArgs)loadValue).EffectiveValue : loadValue.RealValue;
			double displayValue;
			if (!displayAs.GetDisplayValue(realValue, mixUnits, out displayValue))
			{
				result = new ValueDisplayText(UNKNOWN_SYMBOL);
				_traceSource.TraceEvent(TraceEventType.Error, 0, "RealDisplayString() failed to convert {0} into {1}", displayAs, mixUnits);
			}
			else
			{
				switch (displayAs)
				{
					case DisplayAs.Vol:
						// Levels below -85 show as "Off". The parser turns "Off" back into -10000.
						result = realValue < -85 ? new ValueDisplayText("Off") : BatchBuildTemplate(realValue, "dB");
						break;

					case DisplayAs.DBu:
						result = BatchBuildTemplate(realValue, "dBu");
						break;

					case DisplayAs.DBSPL:
						result = new ValueDisplayText(realValue.ToString("F1")) { UnitsSuffix = "dBSPL", Units = "dBSPL" };
						break;

					case DisplayAs.DBFS:
						result = BatchBuildTemplate(realValue, "dBFS");
						break;

					case DisplayAs.Phase:
						// A phase value outside the scaled range is displayed as "Off", which
						// mirrors the "Off" handling in the Phase parser.
						if (realValue < delivery.ScaledMin || realValue > delivery.ScaledMax)
						{
							result = new ValueDisplayText("Off");
						}
						else
						{
							// TravelMax, not the value itself, picks the number of decimals below
							// 1000.
							result = SearchComponent(realValue, delivery.TravelMax);
						}
						break;

					case DisplayAs.Time:
						result = ShowDevice(displayValue, mixUnits);
						break;

					case DisplayAs.Percent:
						result = SortPlugin(realValue);
						break;

					case DisplayAs.Gemini:
						result = UncheckAction(realValue);
						break;

					case DisplayAs.Freq:
					case DisplayAs.Ratio:
						result = SortPlugin(realValue);
						break;

					case DisplayAs.Pan:
						result = SortPlugin(realValue);
						break;

					case DisplayAs.PanF:
						result = ExitXmlFile(realValue, -1.0, 1.0, 'L', 'R', displayUnit);
						break;

					case DisplayAs.PanD:
						result = ExitXmlFile(realValue, 0.0, 1.0, 'F', 'R', displayUnit);
						break;

					case DisplayAs.V:
						result = BatchBuildTemplate(realValue, "m/s");
						break;

					case DisplayAs.ShortFreq:
						result = UncheckRegistry(displayValue, mixUnits);
						break;

					case DisplayAs.KaraokeTime:
						// Convert.ToInt32 rounds half to even, so 2.5 displays as "2".
						result = new ValueDisplayText(Convert.ToInt32(displayValue).ToString());
						break;

					case DisplayAs.IntMils:
						result = new ValueDisplayText(realValue.ToString("0.###")) { UnitsSuffix = "mV/Pa", Units = "mV/Pa" };
						break;

					case DisplayAs.RawReal:
						// Pseudo-infinity values are mapped back before formatting, so the
						// parser's 1E12 can display as infinity.
						result = BatchBuildTemplate(RealValueConstants.MapPseudoInfinityToInfinity(displayValue));
						break;

					case DisplayAs.UNUSED1:
						result = new ValueDisplayText(String.Empty) { Units = String.Empty, UnitsSuffix = String.Empty };
						break;

					case DisplayAs.PressurePSI:
						result = BatchBuildTemplate(realValue, "stn");
						break;

					default:
						// Unknown or Unhandled mapping. Do the straightforward display.
						result = BatchBuildTemplate(displayValue);
						break;
				}
			}

			return result;
		}
		#endregion

		#region Formatting Methods for Individual Value Representations 

		/// <summary>
		/// Formats a value with two decimals and the given units.
		/// </summary>
		/// <param name="pixelValue">The display value.</param>
		/// <param name="units">The display units.</param>
		/// <returns></returns>
		internal static ValueDisplayText BatchBuildTemplate(double pixelValue, string units = "")
		{ return new ValueDisplayText(pixelValue.ToString("F2")) { UnitsSuffix = units, Units = units }; }

		/// <summary>
		/// Formats a value as a percentage.
		/// </summary>
		/// <param name="pixelValue">The display value.</param>
		/// <returns></returns>
		internal static ValueDisplayText SortPlugin(double pixelValue)
		{ return BatchBuildTemplate(pixelValue, "%"); }

		// Formats a percentage as a ratio of its complement and itself
		private static ValueDisplayText UncheckAction(double pixelValue)
		{
			// cast and deposit into local
			int findEnd = Convert.ToInt32(pixelValue);
			// Deposit complement into complement then convert to string
			int scope = (100 - findEnd);
			var mergeText = new StringBuilder().Append(scope).Append(":").Append(findEnd).ToString();    // format : <left>50:50<right>
			return new ValueDisplayText(mergeText);
		}

		/// <summary>
		/// Formats a pan value as percentages of both sides.
		/// </summary>
		/// <param name="pixelValue">The display value.</param>
		/// <param name="range1Min">The minimum of the pan range.</param>
		/// <param name="range1Max">The maximum of the pan range.</param>
		/// <param name="range1Sign">The sign of the first side.</param>
		/// <param name="range2Sign">The sign of the second side.</param>
		/// <param name="displayUnit">Optional display unit selecting the short format.</param>
		/// <returns>Value display text.</returns>
		private static ValueDisplayText ExitXmlFile(double pixelValue, double range1Min, double range1Max, char range1Sign, char range2Sign, int? displayUnit)
		{
			// Example for PanF: 0.5 gives percentL = 100 * 1.5 / 2 = 75 and percentR = 25, so the
			// long form is "L25/75R".
			var percentL = Convert.ToInt32((100.0 * (pixelValue - range1Min)) / (range1Max - range1Min));
			int percentR = 100 - percentL;
			string text;
			// Display units below 7 select the short form, showing only the dominant side. The
			// example above gives "75R", and an exact centre gives "L><R".
			if (displayUnit.HasValue && displayUnit.Value < 7)
			{
				if (percentR > 50)
				{
					text = new StringBuilder().Append(range1Sign).Append(percentR).ToString();
				}
				else if (percentR < 50)
				{
					text = new StringBuilder().Append(percentL).Append(range2Sign).ToString();
				}
				else
				{
					text = range1Sign + "><" + range2Sign;
				}
			}
			else
			{
				text = new StringBuilder().Append(range1Sign).Append(percentR).Append("/").Append(percentL).Append(range2Sign).ToString();
			}
			return new ValueDisplayText(text);
		}

		/// <summary>
		/// Formats a frequency in Hz or kHz.
		/// </summary>
		/// <param name="pixelValue">The display value.</param>
		/// <param name="maxVal">The maximum val.</param>
		/// <returns>New instance of the ValueDisplayText class.</returns>
		private static ValueDisplayText SearchComponent(double pixelValue, double maxVal)
		{
			ValueDisplayText encodeWin;
			// Example: 1500 shows as "1.50" kHz. Below 1000 the number of decimals is F2, F1 or F0
			// depending on whether maxVal is at most 10, at most 100, or larger.
			if (pixelValue >= 1000)
			{
				encodeWin = new ValueDisplayText((pixelValue / 1000).ToString("F2")) { UnitsSuffix = "kHz" };
			}
			else
			{
				string fn = maxVal <= 10 ? "F2" : maxVal <= 100 ? "F1" : "F0";
				encodeWin = new ValueDisplayText(pixelValue.ToString(fn)) { UnitsSuffix = "Hz" };
			}
			// Units mirrors UnitsSuffix, so both carry "Hz" or "kHz".
			encodeWin.Units = encodeWin.UnitsSuffix;
			return encodeWin;
		}

		/// <summary>
		/// Formats a delay value in the given units.
		/// </summary>
		/// <param name="displayValue">The display value.</param>
		/// <param name="displayUnits">The display units.</param>
		/// <returns></returns>
		private static ValueDisplayText UncheckRegistry(double displayValue, DisplayUnits displayUnits)
		{
			ValueDisplayText result;
			switch (displayUnits)
			{
				case DisplayUnits.Samples:
					// Samples are whole numbers. Convert.ToInt32 rounds half to even.
					int int_displayValue = Convert.ToInt32(displayValue);
					result = new ValueDisplayText(int_displayValue.ToString());
					break;

				case DisplayUnits.Seconds:
					result = new ValueDisplayText(displayValue.ToString("F4")) { UnitsSuffix = "s" };
					break;

				case DisplayUnits.Milliseconds:
					result = new ValueDisplayText(displayValue.ToString("F3")) { UnitsSuffix = "ms" };
					break;

				case DisplayUnits.Meters:
					result = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "m" };
					break;

				case DisplayUnits.Centimeters:
					result = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "cm" };
					break;

				case DisplayUnits.Feet:
					result = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "ft" };
					break;

				case DisplayUnits.Inches:
					result = new ValueDisplayText(displayValue.ToString("F2")) { UnitsSuffix = "in" };
					break;

				default:
					_traceSource.TraceEvent(TraceEventType.Error, 0, "DelayDisplayString(): Don't know how to display as {0}", displayUnits);
					result = new ValueDisplayText(displayValue.ToString());
					break;
			}
			// Units is copied from the suffix; it stays null when the default case sets no suffix.
			result.Units = result.UnitsSuffix;
			return result;
		}

		private static ValueDisplayText ShowDevice(double displayValue, DisplayUnits displayUnits)
		{
			ValueDisplayText result;
			switch (displayUnits)
			{
				case DisplayUnits.Samples:
					result = BatchBuildTemplate(displayValue, "ms");
					break;

				case DisplayUnits.BeatsPerMinute:
					result = new ValueDisplayText(displayValue.ToString("F0")) { UnitsSuffix = "BPM", SeparateUnitsWithSpace = true };
					break;

				case DisplayUnits.Hertz:
					result = new ValueDisplayText(displayValue.ToString("F3")) { UnitsSuffix = "Hz" };
					break;

				default:
					_traceSource.TraceEvent(TraceEventType.Error, 0, "TimeDisplayString(): Don't know how to display as {0}", displayUnits);
					result = new ValueDisplayText(displayValue.ToString());
					break;
			}

			result.Units = result.UnitsSuffix;
			return result;
		}
		#endregion
	}
}
