/*
 * Turns user-typed text into a RealValueEventArgs for a control described by RealPrepareEventArgs.
 * ReplaceBuilder first lets DisplayAs choose between a helper (percent ranges, mark-space ratios,
 * hertz) and a keyword check (Off, Infinity, None). Next it tries infinity prefixes when the
 * travel range is unbounded, and last it strips the text down to a plain number. The resulting
 * display value goes through GetFunctionValue and is clamped to TravelMin..TravelMax. A helper
 * that returns false stops parsing at once, while a helper that leaves the value null lets the
 * later steps try.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using PRIRORA.DisplayUtils.DisplayStrings;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal static class FormOptionsEditorSerializer
    {
        /// <summary>
        /// Shared by every call and used only to log the display value before conversion.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("RealValueEventArgsParseHelper");

        /// <summary>
        /// The method returns true only for an in-range result; a clamped value is still placed in
        /// convertStream but returns false.
        /// </summary>
        internal static bool ReplaceBuilder(this string text, RealPrepareEventArgs replaceAll, out RealValueEventArgs convertStream)
        {
            convertStream = null;

            bool retVal = false;

            double? solutionMonitor = null;
            // The plain-number parse scales by this factor; only the Hertz branch changes it,
            // setting 1000 when the text holds a k.
            double multiply = 1.0;
            switch (replaceAll.DisplayAs)
            {
                case DisplayAs.PercentBipolar:
                    // UncheckStream gives connect + (hideStream - connect) * p / 100, so here 0%
                    // maps to 1, 50% to 0 and 100% to -1.
                    if (!UncheckStream(text, -1, 1, out solutionMonitor))
                    {
                        return false;
                    }

                    break;
                case DisplayAs.Percent:
                    // With hideStream 0 and connect 1, 30% gives 0.7 and 100% gives 0; Normalized
                    // below uses the same mapping.
                    if (!UncheckStream(text, 0, 1, out solutionMonitor))
                    {
                        return false;
                    }

                    break;
                case DisplayAs.Normalized:
                    if (!UncheckStream(text, 0, 1, out solutionMonitor))
                    {
                        return false;
                    }

                    break;
                case DisplayAs.MarkSpace:
                    // Text without a colon returns true with no value, so it falls through to the
                    // plain-number parse.
                    if (!LoadMenu(text, out solutionMonitor))
                    {
                        return false;
                    }

                    break;
                case DisplayAs.Hertz:
                    // "Off" selects a travel end; any other text only sets the multiplier and
                    // leaves the value for the plain parse.
                    if (!GenerateAssembly(text, replaceAll, out solutionMonitor, ref multiply))
                    {
                        return false;
                    }

                    break;
                case DisplayAs.Decibels:
                    if (string.Equals(text, "Off", StringComparison.OrdinalIgnoreCase))
                    {
                        solutionMonitor = -10000;
                    }

                    break;
                case DisplayAs.Ratio:
                    if (string.Equals(text, "Infinity", StringComparison.OrdinalIgnoreCase))
                    {
                        solutionMonitor = int.MaxValue;
                    }

                    break;
                case DisplayAs.Number:
                    if (string.Equals(text, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        solutionMonitor = 1;
                    }

                    break;
            }

            // For Bars, a travel end beyond ±1e11 counts as unbounded, and a matched infinity
            // prefix becomes ±1e12 instead of infinity.
            bool cameraInput = replaceAll.DisplayAs == DisplayAs.Bars;
            if (!solutionMonitor.HasValue)
            {
                if (double.IsPositiveInfinity(replaceAll.TravelMax) || (cameraInput && replaceAll.TravelMax > 100000000000))
                {
                    solutionMonitor = PublishSelection(double.PositiveInfinity, text);
                    if (cameraInput && solutionMonitor.HasValue)
                    {
                        solutionMonitor = 1e12;
                    }
                }

                if (double.IsNegativeInfinity(replaceAll.TravelMin) || (cameraInput && replaceAll.TravelMin < -100000000000))
                {
                    double? negativeEntry = PublishSelection(double.NegativeInfinity, text);
                    // A positive match is kept when the negative prefix does not match.
                    solutionMonitor = negativeEntry ?? solutionMonitor;
                    if (cameraInput && negativeEntry.HasValue)
                    {
                        solutionMonitor = -1e12;
                    }
                }
            }

            if (!solutionMonitor.HasValue)
            {
                // Drops units and other letters but keeps digits, dots and minus signs, so "12.5
                // dB" parses as 12.5. The culture's decimal separator is kept; other commas are removed.
                string internalNotify = Regex.Replace(text, @"[^.0-9-" + Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) + "]", string.Empty);
                try
                {
                    // For "2.5kHz" under Hertz the stripped text is "2.5", giving 2500. Text with
                    // no digits leaves an empty string, which fails to parse and returns false.
                    solutionMonitor = double.Parse(internalNotify, CultureInfo.CurrentCulture) * multiply;
                }
                catch (FormatException)
                {
                    return false;
                }
            }

            if (solutionMonitor.HasValue)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "RealParseString has display value of {0}", solutionMonitor.Value);
                // If the conversion fails, convertStream stays null and the method returns false.
                if (replaceAll.DisplayAs.GetFunctionValue(solutionMonitor.Value, replaceAll.DisplayUnits, out double parsedValue))
                {
                    // Values outside the travel range are pulled to the nearer end, and retVal
                    // then stays false.
                    if (parsedValue < replaceAll.TravelMin)
                    {
                        parsedValue = replaceAll.TravelMin;
                    }
                    else if (parsedValue > replaceAll.TravelMax)
                    {
                        parsedValue = replaceAll.TravelMax;
                    }
                    else
                    {
                        retVal = true;
                    }

                    convertStream = new RealValueEventArgs(parsedValue);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the given infinity when the text starts with the current culture's text for it
        /// (case ignored), else null.
        /// </summary>
        private static double? PublishSelection(double requestFocus, string mergeDialog)
        {
            string requestPrompt = requestFocus.ToString(CultureInfo.CurrentCulture);
            if (mergeDialog.StartsWith(requestPrompt, StringComparison.InvariantCultureIgnoreCase))
            {
                return requestFocus;
            }

            return null;
        }

        /// <summary>
        /// Everything from the first slash onward is ignored, and only digits and dots are kept, so
        /// a minus sign is dropped and "-25" reads as 25. Text with no digits fails to parse and
        /// returns false.
        /// </summary>
        private static bool UncheckStream(string createDereference, double hideStream, double connect, out double? resizeDateGenerator)
        {
            resizeDateGenerator = null;
            int resizeWsdlDecode = createDereference.IndexOf('/');

            string getNotifyOption = Regex.Replace(resizeWsdlDecode == -1 ? createDereference : createDereference.Substring(0, resizeWsdlDecode), @"[^.0-9]", string.Empty);
            try
            {
                double originalEventArgs = double.Parse(getNotifyOption, CultureInfo.CurrentCulture);
                resizeDateGenerator = connect + ((hideStream - connect) * (originalEventArgs / 100));
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A colon splits the text into two numbers. A missing colon returns true with no value,
        /// while an unparsable part or a NaN result returns false.
        /// </summary>
        private static bool LoadMenu(string publishSelection, out double? detachChange)
        {
            detachChange = null;
            int closeAttributes = publishSelection.IndexOf(':');
            if (closeAttributes == -1)
            {
                return true;
            }

            string testTypeDS = publishSelection.Substring(0, closeAttributes);
            // Removes the part before the colon and the colon itself, so "1:3" leaves "3".
            string serverStreamCoordinates = publishSelection.Remove(0, closeAttributes + 1);
            try
            {
                double markerDownload = double.Parse(testTypeDS, CultureInfo.CurrentCulture);
                double lockPingVendor = double.Parse(serverStreamCoordinates, CultureInfo.CurrentCulture);
                // Ratio a:b becomes the second part's share in percent, so 1:3 gives 75. With 0:0
                // the division yields NaN, which is rejected.
                detachChange = 100 * lockPingVendor / (markerDownload + lockPingVendor);
                if (double.IsNaN(detachChange.Value))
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
        /// For "Off" the result is TravelMin when it lies below ScaledMin, else TravelMax when it
        /// lies above ScaledMax, else false. Any other text returns true with no value, after
        /// setting cameraInput to 1000 when a k or K appears anywhere in it.
        /// </summary>
        private static bool GenerateAssembly(string cancelInputMethodEdit, RealPrepareEventArgs pointApplication, out double? appropriateProducerScene, ref double cameraInput)
        {
            if (string.Equals(cancelInputMethodEdit, "Off", StringComparison.OrdinalIgnoreCase))
            {
                if (pointApplication.TravelMin < pointApplication.ScaledMin)
                {
                    appropriateProducerScene = pointApplication.TravelMin;
                }
                else if (pointApplication.TravelMax > pointApplication.ScaledMax)
                {
                    appropriateProducerScene = pointApplication.TravelMax;
                }
                else
                {
                    appropriateProducerScene = null;
                    return false;
                }
            }
            else
            {
                if (cancelInputMethodEdit.ToLower(CultureInfo.CurrentCulture).Contains("k"))
                {
                    cameraInput = 1000;
                }

                appropriateProducerScene = null;
            }

            return true;
        }
    }
}
