/*
 * Converts text typed for a real-valued setting into a RealValueEventArgs, and declares an
 * abstract base whose name/value members all return empty strings. PublishLine first tries a
 * keyword or format chosen by args.DisplayAs, then an infinity spelling when the travel bounds
 * allow one, then a plain number. Whatever display value it finds goes to GetFunctionValue and is
 * then clamped to the travel range. The private helpers return false to reject the text, or true
 * with a null result to let the general numeric parse run. ParseOffOrMultiplier can also set the
 * multiplier that parse applies.
 */
namespace PRIRORA.DisplayUtils
{
    using PRIRORA.DisplayUtils.DisplayStrings;
    using PRIRORA.Severity;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Every IRepresentsNameValue member here returns an empty string, so a subclass inherits blank
    /// names and format unless it supplies its own.
    /// </summary>
    internal abstract class ComponentDictionaryMethodTree : IRepresentsNameValue
    {
        #region Protected Constructors

        protected ComponentDictionaryMethodTree()
        {
        }

        #endregion Protected Constructors

        #region IRepresentsNameValue Members

        public string LongName => string.Empty;

        public string ShortName => string.Empty;

        public string FormatComponent
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion IRepresentsNameValue Members
    }

    internal static class XmlFileEditorMethodTree
    {
        #region Private Fields

        /// <summary>
        /// Shared by the whole static class; PublishLine logs each display value it reaches at
        /// Information level.
        /// </summary>
        private static SeverityTraceSource trace = new SeverityTraceSource("RealValueEventArgsParseHelper");

        #endregion Private Fields

        #region Internal Methods

        /// <summary>
        /// Returns true only when a value was produced and lay inside [TravelMin, TravelMax]. An
        /// out-of-range value is clamped and still placed in result while the method returns false,
        /// so callers must check result as well as the return value. Result stays null when parsing
        /// or GetFunctionValue fails.
        /// </summary>
        internal static bool PublishLine(this string text, RealPrepareEventArgs args, out RealValueEventArgs result)
        {
            result = null;
            bool inRange = false;
            double? displayValue;
            displayValue = default(double?);

            // Stays 1 unless the Bookmark case sees a "k", which makes "2k" parse to 2000.
            double multiplier = 1;

            switch (args.DisplayAs)
            {
                case DisplayAs.RadiusWidth:
                    // With these arguments ParsePercent computes 1 − 2 × percent / 100, so "25%"
                    // gives 0.5 and "100%" gives −1.
                    if (!ParsePercent(text, -1d, 1d, out displayValue))
                        return false;
                    break;
                case DisplayAs.PercentWidth:
                    // Here the result is 1 − percent / 100, so "25%" gives 0.75.
                    if (!ParsePercent(text, 0d, 1d, out displayValue))
                        return false;
                    break;
                case DisplayAs.PercentHeight:
                    if (!ParsePercent(text, 0d, 1d, out displayValue))
                        return false;
                    break;
                case DisplayAs.DockPercent:
                    if (!ParseRatio(text, out displayValue))
                        return false;
                    break;
                case DisplayAs.Bookmark:
                    if (!ParseOffOrMultiplier(text, args, out displayValue, ref multiplier))
                        return false;
                    break;
                // The keyword cases set a value only on an exact case-insensitive match; any other
                // text falls through to the infinity and numeric steps.
                case DisplayAs.AutoOrOffRegister:
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                        displayValue = -10000d;
                    break;
                case DisplayAs.InfinityRegister:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                        displayValue = int.MaxValue;
                    break;
                case DisplayAs.NoneOrAutoRegister:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                        displayValue = 1;
                    break;
            }

            // Attempt to adjust for infinity
            if (!displayValue.HasValue)
            {
                bool isAngle = args.DisplayAs == DisplayAs.Angle;
                // Angles treat bounds beyond ±1e11 as unbounded, and a matched infinity is then
                // replaced by ±1e12 so a finite number reaches GetFunctionValue.
                if (double.IsPositiveInfinity(args.TravelMax) || (isAngle && (args.TravelMax > 100000000000)))
                {
                    displayValue = MatchInfinity(double.PositiveInfinity, text);
                    if (isAngle && displayValue.HasValue)
                        displayValue = 1000000000000;
                }
                // This check runs only when the positive one found no match, so when both bounds
                // are infinite text matching either infinity keeps a value.
                if (!displayValue.HasValue && (double.IsNegativeInfinity(args.TravelMin) || (isAngle && (args.TravelMin < -100000000000))))
                {
                    displayValue = MatchInfinity(double.NegativeInfinity, text);
                    if (isAngle && displayValue.HasValue)
                        displayValue = -1000000000000;
                }
            }

            // Parse string
            if (!displayValue.HasValue)
            {
                // The culture's decimal separator becomes '.', and everything except digits, dots
                // and minus signs is dropped, so "12,5 %" under a comma culture becomes "12.5".
                // Empty or multi-dot leftovers throw FormatException and reject the text.
                string digits = Regex.Replace(text.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."), "[^.0-9-]", string.Empty);
                try
                {
                    displayValue = double.Parse(digits, CultureInfo.InvariantCulture) * (double)multiplier;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            // Write value
            if (displayValue.HasValue)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "RealParseString has display value of {0}", displayValue.Value);
                if (args.DisplayAs.GetFunctionValue(displayValue.Value, args.DisplayUnits, out var functionValue))
                {
                    // Clamping keeps result inside the travel range but leaves inRange false.
                    if (functionValue < args.TravelMin)
                        functionValue = args.TravelMin;
                    else if (functionValue > args.TravelMax)
                        functionValue = args.TravelMax;
                    else
                        inRange = true;

                    result = new RealValueEventArgs(functionValue);
                }
            }
            return inRange;
        }

        #endregion Internal Methods

        #region Private Methods

        private static double? MatchInfinity(double infinity, string text)
        {
            // The culture's own spelling of infinity is matched as a case-insensitive prefix, so
            // trailing text after it is accepted.
            var infinityText = infinity.ToString(CultureInfo.CurrentCulture);
            if (text.StartsWith(infinityText, StringComparison.InvariantCultureIgnoreCase))
                return infinity;
            return null;
        }

        /// <summary>
        /// Only digits and dots before any '/' are kept, which also discards a minus sign. The
        /// result is low + (high − low) × percent / 100, so percent 0 maps to low and 100 maps to
        /// high.
        /// </summary>
        private static bool ParsePercent(string text, double high, double low, out double? result)
        {
            result = default(double?);
            int slashIndex = text.IndexOf('/');
            string digits = Regex.Replace(slashIndex == -1 ? text : text.Substring(0, slashIndex), "[^.0-9]", string.Empty);
            try
            {
                double percent = double.Parse(digits, CultureInfo.CurrentCulture);
                result = low + ((high - low) * (percent / 100d));
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }

        private static bool ParseRatio(string text, out double? result)
        {
            result = default(double?);
            int colonIndex = text.IndexOf(':');
            // Text without a colon is not a ratio; returning true with a null result hands it to
            // the general numeric parse.
            if (colonIndex == -1)
                return true;
            string leftText = text.Substring(0, colonIndex);
            string rightText = text.Remove(0, colonIndex + 1);
            try
            {
                double left = double.Parse(leftText, CultureInfo.CurrentCulture);
                double right = double.Parse(rightText, CultureInfo.CurrentCulture);
                // Gives the right part's share as a percentage: "1:3" yields 100 × 3 / 4 = 75,
                // while "0:0" produces NaN and is rejected.
                result = 100 * right / (left + right);
                if (double.IsNaN(result.Value))
                    return false;
            }
            catch (FormatException)
            {
                return false;
            }
            return true;
        }

        private static bool ParseOffOrMultiplier(string text, RealPrepareEventArgs args, out double? result, ref double multiplier)
        {
            // "Off" selects whichever travel bound extends past the scaled range, checking the
            // lower bound first; if neither does, the text is rejected.
            if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
            {
                if (args.TravelMin < args.ScaledMin)
                    result = args.TravelMin;
                else if (args.TravelMax > args.ScaledMax)
                    result = args.TravelMax;
                else
                {
                    result = null;
                    return false;
                }
            }
            else
            {
                // A "k" anywhere in the text sets the thousand multiplier; the number itself is
                // left to the general parse.
                if (text.ToLower(CultureInfo.CurrentCulture).Contains("k"))
                    multiplier = 1000;
                result = null;
            }
            return true;
        }

        #endregion Private Methods
    }
}
