namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Text.RegularExpressions;

    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Helper class for parsing out value event Args From their Real event args and a string.
    /// </summary>
	internal static class RealValueEventArgsParseHelper
    {
        /// <summary>
        /// The track source
        /// </summary>
        private static readonly SeverityTraceSource TrackSource = new SeverityTraceSource(nameof(RealValueEventArgsParseHelper));

        /// <summary>
        /// Parses the text into a real value, clamped to the travel range.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="realPrepareEventArgs">The event args.</param>
        /// <param name="newValueEventArgs">The new value event args.</param>
        /// <returns>true if the text was parsed and lies within the travel range</returns>
        internal static bool TryParseRealValue(this string text, RealPrepareEventArgs realPrepareEventArgs, out RealValueEventArgs newValueEventArgs)
        {
			newValueEventArgs = null;
			var allGood = false;
			double? travelValue = null;
            var displayAsUnitsFactor = 1.0;

			switch (realPrepareEventArgs.DisplayAs)
			{
				case DisplayAs.BalanceAsSignedPercentKBal:
					// Percentages map onto -1..1 for balance; see GetValueForDisplayPercentage for
					// the direction of the mapping.
					if ( GetValueForDisplayPercentage( text, -1.0, 1.0, out travelValue ) == false)
					{ 
						return false;
					}
					break;
				case DisplayAs.PercentDryWet:
				case DisplayAs.PercentWetDry:
					if ( GetValueForDisplayPercentage( text, 0.0, 1.0, out travelValue ) == false)
					{
						return false;
					}
					break;
				case DisplayAs.RatioAsTProtSProt:
					if ( GetTravelValueForRatioTProtToSProt( text, out travelValue ) == false)
					{
						return false;
					}
					break;
				case DisplayAs.FrequencyInHz:
					if ( GetTravelValueForFrequency( text, realPrepareEventArgs, out travelValue, ref displayAsUnitsFactor ) == false)
					{
						return false;
					}
					break;
				case DisplayAs.OnOff:
					if ( string.Compare( text, "Off", StringComparison.OrdinalIgnoreCase ) == 0)
					{
						// Special words are tried first; any other text falls through to numeric
						// parsing below.
						travelValue = -10000;
					}
					break; 

				case DisplayAs.Infinity:
					if ( string.Compare(text, "Infinity", StringComparison.OrdinalIgnoreCase) == 0)
					{
						travelValue = Int32.MaxValue;
					}

					break;
                
				case DisplayAs.NoneToInfinity:
					if (string.Compare(text, "None", StringComparison.OrdinalIgnoreCase) == 0)
					{
						travelValue = 1;
					}
				
					break; 
			}

			if ( travelValue == null )
			{
				var isDecibels = realPrepareEventArgs.DisplayAs == DisplayAs.Decibels;
				
				// Decibel ranges above 1e11 are treated as unbounded, so "Infinity" text maps to a
				// finite 1e12 rather than a true infinity.
				if (double.IsPositiveInfinity(realPrepareEventArgs.TravelMax) || (isDecibels && realPrepareEventArgs.TravelMax > 100000000000))
				{
				    travelValue = ConvertableInfinity(double.PositiveInfinity, text);
				    if (isDecibels && travelValue != null)
				    {
				        travelValue = 1e12;
				    }
				}
				if (travelValue == null && (double.IsNegativeInfinity(realPrepareEventArgs.TravelMin) || (isDecibels && realPrepareEventArgs.TravelMin < -100000000000)))
				{
				    travelValue = ConvertableInfinity(double.NegativeInfinity, text);
				    if (isDecibels && travelValue != null)
				    {
				        travelValue = -1e12;
				    }
				}
			}

			if ( travelValue == null )
			{
				//	rats
				// remove all non-character, non-number, characters from string then  convert to a value.

				var sSpecialGenericChars =
					Regex.Replace(text, @"[^.,0-9-]", "");

				try
				{
					// this is a number , maybe?
					travelValue = double.Parse(sSpecialGenericChars) * displayAsUnitsFactor;
				}
				catch (FormatException) // was .Parse exception
				{
					return false;
				}
			}

			// Text is read in display units; it is converted back to the function value before
			// clamping against the travel range.
			if ( travelValue != null && DisplayAsUnitsConverterExtensions.GetFunctionValue(realPrepareEventArgs.DisplayAs, travelValue.Value, realPrepareEventArgs.DisplayUnits, out var functionValue))
			{
				if (functionValue < realPrepareEventArgs.TravelMin)
				{
					functionValue = realPrepareEventArgs.TravelMin;
				}
				else if (functionValue > realPrepareEventArgs.TravelMax)
				{
					functionValue = realPrepareEventArgs.TravelMax;
				}
				else
				{
					// Only an in-range value counts as success; a clamped value is still returned,
					// but the result is false.
					allGood = true;
				}
				
				newValueEventArgs = new RealValueEventArgs(functionValue);
			}

			return allGood;

		}

        /// <summary>
        /// Returns the given infinity if the text starts with its string representation.
        /// </summary>
        /// <param name="generalInfinity">the positive or negative infinity</param>
        /// <param name="text">the text to test</param>
        /// <returns>the infinity, or null if the text does not denote it</returns>
        private static double? ConvertableInfinity(double generalInfinity, string text)
		{
			// Uses the current culture's infinity string, so what text matches depends on culture.
			var uninfinity = generalInfinity.ToString();
			if (text.StartsWith(uninfinity, StringComparison.InvariantCultureIgnoreCase))
			{
				return generalInfinity;
			}

			return null;
		}

		/// <summary>
		/// Gets the travel value for a percentage given in the text, mapped onto the given range.
		/// </summary>
		/// <param name="text">the text; anything after a '/' is ignored</param>
		/// <param name="actualMin">the value reached at 100 percent</param>
		/// <param name="actualMax">the value at 0 percent</param>
		/// <param name="travelValue">the resulting travel value</param>
		/// <returns>false if the text holds no number</returns>
		private static bool GetValueForDisplayPercentage(string text, double actualMin, double actualMax, out double? travelValue)
		{
			travelValue = null;
            var displayAsMax = 100;
            
            var indexOfSlash = text.IndexOf( '/' );
			// Only text before a '/' counts and only digits and '.' are kept, so a minus sign is
			// dropped.
			var displayAs = Regex.Replace((indexOfSlash == -1 ? text : text.Substring(0, indexOfSlash)), @"[^.0-9]", "");

			try
			{
				// get the value of the input as a percent
				var displayAsPercent = double.Parse(displayAs);

				// calc the travel value, based on min, max, and displayValuePercent.
				travelValue = actualMax + (actualMin - actualMax) * (displayAsPercent / displayAsMax);
			}
			catch (FormatException)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the travel value for a ratio given as "first:second".
		/// </summary>
		/// <param name="text">the text</param>
		/// <param name="travelValue">the resulting travel value, or null if the text holds no ':'</param>
		private static bool GetTravelValueForRatioTProtToSProt(string text, out double? travelValue)
		{
			travelValue = null;

			var indexOfColon = text.IndexOf(':');
			if (indexOfColon == -1)
			{
				// No ':' means this is not a ratio; returning true with a null value lets the
				// caller try other parsing.
				return true;
			}

			var displayAssStringFirst = text.Substring(0, indexOfColon);
			var displayAssStringSecond = text.Remove(0, indexOfColon + 1);

			try
			{
				var prot = double.Parse(displayAssStringFirst);
				var sProt = double.Parse(displayAssStringSecond);
				// Share of the second part as a percentage; e.g. "1:3" gives 75. "0:0" divides
				// zero by zero.
				travelValue = 100d * sProt / (prot + sProt);
				if (double.IsNaN(travelValue.Value))
				{
					return false;
				}
			}
			catch (FormatException)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Handles "Off" and the "k" multiplier for frequency text.
		/// </summary>
		/// <param name="text">The string argument</param>
		/// <param name="realPrepareEventArgs">the travel and scaled ranges</param>
		/// <param name="travelValue">the travel value for "Off", otherwise null</param>
		/// <param name="displayFactor">set to 1000 if the text holds a "k"</param>
		private static bool GetTravelValueForFrequency(string text, RealPrepareEventArgs realPrepareEventArgs, out double? travelValue, ref double displayFactor)
		{
			travelValue = null;

			if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
			{
				// "Off" maps to whichever travel end lies beyond the scaled range; with no such
				// end the text is rejected.
				if (realPrepareEventArgs.TravelMin < realPrepareEventArgs.ScaledMin)
				{
					travelValue = realPrepareEventArgs.TravelMin;
				}
				else if (realPrepareEventArgs.TravelMax > realPrepareEventArgs.ScaledMax)
				{
					travelValue = realPrepareEventArgs.TravelMax;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// Any 'k' anywhere in the text, not just a suffix, turns on the thousands factor.
				if (text.ToLower().Contains("k"))
				{
					displayFactor = 1000d;
				}
			}

			return true;
		}
	}
}
