/*
 * Parses text a user typed back into a RealValueEventArgs for a control, the reverse of
 * RealDisplayString. TryParseRealValue first lets a DisplayAs-specific helper read the text or set
 * a scale. Next it tries infinity words for controls with unbounded limits, then falls back to a
 * plain number stripped of other characters. The display value is converted through
 * GetFunctionValue and held within TravelMin..TravelMax. A helper returns false on text it cannot
 * read, and a helper that returns true with a null value hands the text on to the generic number
 * parse.
 */
using System;
using System.Text.RegularExpressions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Helper functions to do the reverse conversion... from the StringText back to the NetworkValue.
    /// To sit alongside the RealValue.RealDisplayString() function and co...
    /// </summary>
    static internal class RealValueEventArgsParseHelper
    {
        static readonly SeverityTraceSource Trace = new SeverityTraceSource("RealValueEventArgsParseHelper", true);

        /// <summary>
        /// Returns true only when the text parses and the calibrated value lies inside
        /// TravelMin..TravelMax. A value outside is clamped to the nearer limit and still returned
        /// through valueAsRealValue, but the result is false; when parsing or conversion fails,
        /// valueAsRealValue stays null.
        /// </summary>
        internal static bool TryParseRealValue(this string displayString, RealPrepareEventArgs controldef, out RealValueEventArgs valueAsRealValue)
        {
            valueAsRealValue       = null;
            var  success           = false;
            double? displayAsValue = null;
            // Multiplier for the generic number parse; ParseFrequency sets it to 1000 when the
            // text contains a k, so "2.5kHz" becomes 2500.
            var displayAsScale     = 1.0;
            switch (controldef.DisplayAs)
            {
                case DisplayAs.Panoramix :
                    if (!ParsePercentPair(displayString,-1.0,1.0,out displayAsValue))
                        return (false);
                    break;
                case DisplayAs.Panpercent :
                    if (!ParsePercentPair(displayString, 0.0, 1.0,out displayAsValue))
                        return (false);
                    break;
                case DisplayAs.MirrorRatio :
                    if (!ParseRatio(displayString, out displayAsValue))
                        return (false);
                    break;
                case DisplayAs.Frequency :
                    if (!ParseFrequency(displayString, controldef, out displayAsValue, ref displayAsScale))
                        return (false);
                    break;
                case DisplayAs.PlusMinusDb :
                    if (displayString.Equals("Off",StringComparison.OrdinalIgnoreCase))
                        displayAsValue = -10000.0;
                    break;
            }
            if (!displayAsValue.HasValue)
            {
                // Integer controls accept infinity words even with finite limits, as long as the
                // limit lies beyond 1e11 in magnitude, and store them as 1e12 or -1e12 instead of
                // a true infinity.
                bool AllowsInfinities = (controldef.DisplayAs == DisplayAs.Integer);
                // && binds tighter than ||, so this reads: TravelMax is positive infinity, or this
                // is an Integer control whose TravelMax exceeds 1e11.
                if (Double.IsPositiveInfinity(controldef.TravelMax) || AllowsInfinities && (controldef.TravelMax > 100000000000))
                {
                    displayAsValue = ParseInfinity(Double.PositiveInfinity, displayString);
                    if (AllowsInfinities && displayAsValue.HasValue)
                        displayAsValue = 1000000000000.0;
                }
                // Negative infinity is tried only when the positive word did not match.
                if (!displayAsValue.HasValue && (Double.IsNegativeInfinity(controldef.TravelMin) || AllowsInfinities && (controldef.TravelMin < -100000000000)))
                {
                    displayAsValue = ParseInfinity(Double.NegativeInfinity, displayString);
                    if (AllowsInfinities && displayAsValue.HasValue)
                        displayAsValue = -1000000000000.0;
                }
            }
            if (!displayAsValue.HasValue)
            {
                // The culture's decimal separator becomes '.', and then every character other than
                // digits, '.' and '-' is dropped, so "12.5 ms" parses as 12.5; text with no digits
                // throws FormatException and fails.
                var numericPart             = Regex.Replace(displayString.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, "."), "[^.0-9-]", ""); // remove non-numeric parts.
                try
                {
                    displayAsValue = Double.Parse(numericPart, System.Globalization.CultureInfo.InvariantCulture)*displayAsScale;
                }
                catch (FormatException)
                {
                    return (false);
                }
            }
            // Calibrate it.
            double actualValue;
            // GetFunctionValue turns the display value into the network value; if it fails, the
            // method returns false with no value.
            if (displayAsValue.HasValue && controldef.DisplayAs.GetFunctionValue(displayAsValue.Value, controldef.DisplayUnits, out actualValue))
            {
                if (actualValue < controldef.TravelMin)
                {
                    actualValue = controldef.TravelMin;
                }
                else if (actualValue > controldef.TravelMax)
                {
                    actualValue = controldef.TravelMax;
                }
                else // valid value passed here...
                {
                    success = true;
                }
                valueAsRealValue = new RealValueEventArgs(actualValue);
            }
            return (success);
        }

        /// <summary>
        /// Compares the start of the text, ignoring case, with the current culture's text for the
        /// given infinity.
        /// </summary>
        static double? ParseInfinity(double dPosOrNegInf, string displayString)
        {
            var dPosOrNegInfStr = dPosOrNegInf.ToString();
            return displayString.StartsWith(dPosOrNegInfStr, StringComparison.InvariantCultureIgnoreCase) ? dPosOrNegInf : (double?) null;
        }

        /// <summary>
        /// Reads only the left-hand percentage, before any '/', and maps 0% to hiScale and 100% to
        /// lowScale. Example for Panoramix: "L25/75R" gives 25 and 1 + (-2)*0.25 = 0.5, the value
        /// FormatBalance showed. Minus signs are stripped along with the letters.
        /// </summary>
        static bool ParsePercentPair(string displayString, double lowScale, double hiScale, out double? displayAsValue)
        {
            displayAsValue   = null;
            var slashAt      = displayString.IndexOf('/');
            var string1      = ((slashAt == -1) ? displayString : displayString.Substring(0,slashAt));
            var numericPart1 = Regex.Replace(string1,  "[^.0-9]",  "");
            try
            {
                var percent1       = Double.Parse(numericPart1);
                displayAsValue   = hiScale + (lowScale-hiScale)*(percent1/100.0);
            }
            catch (FormatException)
            {
                 return (false);
            }
            return (true);
        }

        /// <summary>
        /// Text without a colon returns true with no value, so the plain number parse reads it.
        /// "70:30" gives 100*30/(70+30) = 30, the inverse of FormatRatio; "0:0" gives NaN and
        /// fails.
        /// </summary>
        static bool ParseRatio(string displayString, out double? displayAsValue)
        {
            displayAsValue    = null;
            var colonAt       = displayString.IndexOf(':');
            if (colonAt == -1)
                return (true);
            var string1       = displayString.Substring(0,colonAt);
            var string2       = displayString.Remove(0,colonAt+1);
            try
            {
                var ratio1      = Double.Parse(string1);
                var ratio2      = Double.Parse(string2);
                displayAsValue   = 100.0*ratio2/(ratio1+ratio2);
                if (Double.IsNaN(displayAsValue.Value))
                    return (false);
            }
            catch (FormatException)
            {
                 return (false);
            }
            return (true);
        }

        /// <summary>
        /// Off picks TravelMin when it lies below ScaledMin, or else TravelMax when it lies above
        /// ScaledMax, since those are values the display shows as Off; if neither lies outside the
        /// scaled range, Off fails. Other text leaves the value to the generic parse, with a scale
        /// of 1000 when it contains k in either case.
        /// </summary>
        static bool ParseFrequency(string displayString, RealPrepareEventArgs controldef, out double? displayAsValue, ref double displayAsScale)
        {
            if (displayString.Equals("Off",StringComparison.OrdinalIgnoreCase))
            {
                if (controldef.TravelMin < controldef.ScaledMin)
                    displayAsValue = controldef.TravelMin;
                else if (controldef.TravelMax > controldef.ScaledMax)
                    displayAsValue = controldef.TravelMax;
                else
                {
                    displayAsValue = null;
                    return (false);
                }
            }
            else
            {
                if (displayString.ToLower().Contains("k"))
                    displayAsScale = 1000.0;
                displayAsValue = null;
            }
            return (true);
        }
    }
}
