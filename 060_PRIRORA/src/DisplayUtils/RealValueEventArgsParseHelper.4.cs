namespace PRIRORA.DisplayUtils
{
    #region Using Directives

    using System;

    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    /// Extension methods to convert from raw string inputs into real value event args. 
    /// </summary>
    internal static class RealValueEventArgsParseHelper
    {
        // ReSharper disable once InconsistentNaming
        private static readonly SeverityTraceSource log = new SeverityTraceSource(
            "RealValueEventArgsParseHelper");

        #region Methods

        /// <summary>
        /// Converts a raw string value into the real value event args.
        /// </summary>
        /// <param name="input">
        /// The raw string value. 
        /// </param>
        /// <param name="prepareArgs">
        /// The real prepare event args containing info about the travels min and max. 
        /// </param>
        /// <param name="result">
        /// The resulting real value args. 
        /// </param>
        /// <returns>
        /// True if we were successful, false if not. 
        /// </returns>
        internal static bool TryParseRealValue(
            this string input, RealPrepareEventArgs prepareArgs, out RealValueEventArgs result)
        {
            // The result stays null on every early failure, and it is set whenever
            // GetFunctionValue succeeds, even when the value is then clamped.
            result = null;
            var success = false;
            double? value = null;
            // Only the frequency parser changes this, to 1000 when the text holds a "k", so "2.5k"
            // becomes 2500.
            var multiplier = 1d;

            switch (prepareArgs.DisplayAs)
            {
                case DisplayAs.BalanceFileNar:
                    if (!TryParsePercentage(input, -1.0, 1.0, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.FadeFileNar:
                    if (!TryParsePercentage(input, 0.0, 1.0, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.WidthFileNar:
                    if (!TryParsePercentage(input, 0.0, 1.0, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.MixNar:
                    if (!TryParseMix(input, out value))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.FrequencyHz:
                    if (!TryParseFrequency(input, prepareArgs, out value, ref multiplier))
                    {
                        return false;
                    }

                    break;

                case DisplayAs.Decibels:
                    // Only "Off" is handled here; other decibel text is read as a number further
                    // down.
                    if (string.Equals(input, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any text that is not "Off" leaves the value unset and falls through to
                        // the general number parse below.
                        value = -10000d;
                    }

                    break;

                case DisplayAs.AutoPanLfoSteps:
                    if (string.Equals(input, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        value = int.MaxValue;
                    }

                    break;

                case DisplayAs.Quantity:
                    if (string.Equals(input, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        value = 1;
                    }

                    break;
            }

            // Infinity words are checked only when no special case above produced a value.
            if (!value.HasValue)
            {
                bool isInfinite = prepareArgs.DisplayAs == DisplayAs.Infinite;
                // For Infinite, a travel bound beyond 1e11 counts as infinite, and a typed
                // infinity maps to ±1e12 rather than a true infinity.
                if (double.IsPositiveInfinity(prepareArgs.TravelMax) || (isInfinite && prepareArgs.TravelMax > 1e11))
                {
                    value = MatchInfinity(double.PositiveInfinity, input);
                    if (isInfinite && value.HasValue)
                    {
                        value = 1e12;
                    }
                }

                // This check runs only when the positive one gave no value, so when both bounds
                // are infinite text matching either infinity gives a value.
                if (!value.HasValue && (double.IsNegativeInfinity(prepareArgs.TravelMin) || (isInfinite && prepareArgs.TravelMin < -1e11)))
                {
                    value = MatchInfinity(double.NegativeInfinity, input);
                    if (isInfinite && value.HasValue)
                    {
                        value = -1e12;
                    }
                }
            }

            if (!value.HasValue)
            {
                // All characters except digits, '.' and '-' are dropped, so units typed after the
                // number are ignored. For example "-6 dB" reads as -6.
                string converted = System.Text.RegularExpressions.Regex.Replace(input, "[^.0-9-]", string.Empty);

                try
                {
                    // Text with no digits left, or with several dots or dashes, throws
                    // FormatException here and gives false. double.Parse reads '.' as the decimal
                    // separator in every culture.
                    value = double.Parse(converted, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            // The display value is converted back to the engine value before the travel range is
            // checked.
            if (value.HasValue
                && prepareArgs.DisplayAs.GetFunctionValue(value.Value, prepareArgs.DisplayUnits, out var functionValue))
            {
                // A value outside the travel range is clamped into a result, but the method still
                // returns false; callers must check the result as well as the return value.
                if (functionValue < prepareArgs.TravelMin)
                {
                    functionValue = prepareArgs.TravelMin;
                }
                else if (functionValue > prepareArgs.TravelMax)
                {
                    functionValue = prepareArgs.TravelMax;
                }
                else
                {
                    success = true;
                }

                result = new RealValueEventArgs(functionValue);
            }

            return success;
        }

        /// <summary>
        /// Checks whether the input starts with the text of the given infinity.
        /// </summary>
        /// <param name="infinity">
        /// The infinity value to look for
        /// </param>
        /// <param name="input">
        /// The input string to check
        /// </param>
        /// <returns>
        /// The infinity value if the input matches, otherwise null.
        /// </returns>
        private static double? MatchInfinity(double infinity, string input)
        {
            // This is culture-dependent text for the infinity, compared as a prefix without regard
            // to case.
            string text = infinity.ToString();
            if (input.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
            {
                return infinity;
            }

            return null;
        }

        private static bool TryParsePercentage(string input, double min, double max, out double? value)
        {
            value = null;
            int slashIndex = input.IndexOf('/');
            // Only the part before a '/' is read, and the minus sign is dropped, so "L30/70R"
            // reads as 30.
            string converted = System.Text.RegularExpressions.Regex.Replace(slashIndex == -1 ? input : input.Substring(0, slashIndex), "[^.0-9]", string.Empty);
            try
            {
                double percentage = double.Parse(converted);

                // The percentage gives max at 0 and min at 100. For example, with -1 to 1, 30
                // gives 1 + (-2)(0.3) = 0.4.
                value = max + (min - max) * (percentage / 100.0);
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        private static bool TryParseMix(string input, out double? value)
        {
            value = null;
            int colonIndex = input.IndexOf(':');
            if (colonIndex == -1)
            {
                // Text with no colon returns success with no value, so the caller parses it as a
                // plain number.
                return true;
            }

            string leftText = input.Substring(0, colonIndex);
            string rightText = input.Remove(0, colonIndex + 1);

            try
            {
                double left = double.Parse(leftText);
                double right = double.Parse(rightText);
                if (left + right == 0)
                {
                    return false;
                }

                // The wet share as a percentage. For example, "30:70" gives 100·70/100 = 70.
                value = 100.0 * right / (left + right);
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        private static bool TryParseFrequency(
            string input, RealPrepareEventArgs prepareArgs, out double? value, ref double multiplier)
        {
            if (string.Equals(input, "Off", StringComparison.OrdinalIgnoreCase))
            {
                // "Off" maps to whichever travel end lies outside the scaled range, the same range
                // the display uses to show "Off".
                if (prepareArgs.TravelMin < prepareArgs.ScaledMin)
                {
                    value = prepareArgs.TravelMin;
                }
                else if (prepareArgs.TravelMax > prepareArgs.ScaledMax)
                {
                    value = prepareArgs.TravelMax;
                }
                else
                {
                    value = null;
                    return false;
                }
            }
            else
            {
                // Any 'k' anywhere in the text, not only a "kHz" suffix, sets the ×1000
                // multiplier.
                if (input.ToLower().Contains("k"))
                {
                    multiplier = 1000;
                }

                value = null;
            }

            return true;
        }

        #endregion
    }
}
