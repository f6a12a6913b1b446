/*
 * Shows values on a row of segmented digits ordered most significant first. RequestPrepare must
 * come first: it builds a law over the total segment count and, unless output validity is unknown,
 * arms the display; until then RequestDisplayValue does nothing. In normal mode each value is
 * formatted to fit the digit count, then CreateDigitsDataArray splits it into characters that
 * carry any following decimal point and left-pads them with blanks, and UpdateDisplays writes them
 * digit by digit. In test mode a real value is instead mapped through the law to a count of lit
 * segments spread across the digits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public class SegmentedDisplay : IDisplayer
    {
        #region Supporting types

        /// <summary>
        /// Immutable pair of a character and a trailing decimal point flag, one per physical digit.
        /// </summary>
        private class SegmentedDigitData
        {
            private readonly char charValue;
            private readonly bool hasDecimalPoint;

            /// <summary>
            /// Represents a character to be formatted ready for sending to a <see cref="SegmentedDigit"/>
            /// </summary>
            public SegmentedDigitData(char charValue = ' ', bool hasDecimalPoint = false)
            {
                this.charValue = charValue;
                this.hasDecimalPoint = hasDecimalPoint;
            }

            /// <summary>
            /// Character to display
            /// </summary>
            public char Character => charValue;

            /// <summary>
            /// True if a decimal point should follow this character
            /// </summary>
            public bool HasDecimalPoint => hasDecimalPoint;

            public override string ToString()
            {
                return $"SegmentedDigitData character: {Character}, has decimal point: {HasDecimalPoint}";
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Digits in display order, with index 0 as the leftmost, most significant one.
        /// </summary>
        private readonly IO.SegmentedDisplay.SegmentedDigit[] segmentedDigits;
        private readonly int nDigits;
        private bool inTestMode;
        private ILaw requestedText;
        /// <summary>
        /// Sum of GetNumberOfSegments over all digits, passed to the law builder as the segment
        /// count.
        /// </summary>
        private readonly int totalSegments;
        /// <summary>
        /// False until a prepare arrives with known output validity; while false, every
        /// RequestDisplayValue call returns at once.
        /// </summary>
        private bool haveReceivedPrepare;
        /// <summary>
        /// One dash per digit, shown for out-of-range or null values.
        /// </summary>
        private readonly string blankString;
        private readonly int minValue;
        private readonly int maxValue;
        // ReSharper disable once InconsistentNaming
        private readonly bool m_padIntsWithLeadingZeros;
        #endregion

        #region Public interface

        /// <summary>
        /// Create a 7Segment display assigner
        /// </summary>
        /// <param name="segmentedDigits">Pass a set of SegmentedDigits, from MSB to LSB,</param>
        /// <param name="padIntsWithLeadingZeros">True to pad with leading zeros, false to pad with spaces</param>
        public SegmentedDisplay(IO.SegmentedDisplay.SegmentedDigit[] segmentedDigits, bool padIntsWithLeadingZeros = true)
        {
            PriroraAssert.Assert(segmentedDigits != null,
                          "SegmentedDisplay provided null parameter for segmentedDigits");

            this.segmentedDigits = segmentedDigits;

            nDigits = segmentedDigits.Length;
            m_padIntsWithLeadingZeros = padIntsWithLeadingZeros;

            foreach (var segmentedDigit in segmentedDigits)
            {
                totalSegments += segmentedDigit.GetNumberOfSegments();
            }

            blankString = new string('-', nDigits);

            // A negative value loses one digit to the minus sign, so with 4 digits the accepted
            // range is -999 to 9999.
            minValue = (int)(-(Math.Pow((double)10, nDigits - 1) - 1));
            maxValue = (int)(Math.Pow((double)10, nDigits) - 1);
        }
        #endregion

        #region Private methods
        static readonly SeverityTraceSource Trace = new SeverityTraceSource("SegmentedDisplay", SourceLevels.Information);

        /// <summary>
        /// Shared padding entry for unused leading digits; its fields are readonly, so one instance
        /// can fill every gap.
        /// </summary>
        private static SegmentedDigitData emptyToken = new SegmentedDigitData(' ');

        /// <summary>
        /// Turning test mode on or off blanks every digit, so nothing from the previous mode stays
        /// lit until the next value arrives.
        /// </summary>
        public void SetTestMode(bool enable)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"Testmode set to {enable}");

            inTestMode = enable;

            foreach (var segmentedDigit in segmentedDigits)
            {
                segmentedDigit.TurnOff();
            }
        }

        public void RequestPrepare(PrepareEventArgs e)
        {
            // The law is rebuilt on every prepare; test mode later uses its FunctionToControl to
            // turn a real value into a segment count.
            requestedText = LawBuilder.MakeMeALaw(e, totalSegments, 0, 0.25, false, null, null);

            // Unknown validity disarms and blanks the display, so values are ignored until a
            // prepare with known validity arrives.
            haveReceivedPrepare = e.OutputValid != OutputValidity.OutputValidUnknown;

            if (!haveReceivedPrepare)
            {
                foreach (var segmentedDigit in segmentedDigits)
                {
                    segmentedDigit.TurnOff();
                }
            }
        }

        public void RequestDisplayValue(ValueEventArgs e, bool? controlTouched = null, uint? msSinceControlInput = null)
        {
            if (!haveReceivedPrepare)
            {
                return;
            }

            if (inTestMode)
            {
                // inTestMode sends REAL values
                var real = e as RealValueEventArgs;
                if (real == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, $"Testmode expecting real Args. Received {e}");
                    return;
                }

                // The law maps the real value to a total number of segments to light across the
                // whole display.
                var numSegmentsToUse = Convert.ToInt32(requestedText.FunctionToControl(real.RealValue));
                Trace.TraceEvent(TraceEventType.Verbose, 0, $"Converted {real.RealValue} to light up {numSegmentsToUse} segments");

                // test accumulates the segments of earlier digits, so each digit is passed what
                // remains: with two 8-segment digits and 11 segments, the first is passed 11 and
                // the second 3.
                var test = 0;
                for (var i = 0; i < nDigits; i++)
                {
                    var numSegmentsInThisOne = numSegmentsToUse - test;
                    var diginit = segmentedDigits[i];
                    diginit.DisplaySegmentCount(numSegmentsInThisOne);

                    test += diginit.GetNumberOfSegments();
                }
                return;
            }

            string showMe;

            // DisplayRealValueEventArgs is tested before RealValueEventArgs, so args matching both
            // are shown by EffectiveValue rather than RealValue.
            switch (e)
            {
                case TextValueEventArgs text:
                    // Text is cut to nDigits characters before decimal points are merged, so a
                    // point in the text uses up a character here but not a digit.
                    showMe = text.TxtValue.Truncate(nDigits);
                    break;
                case IntValueEventArgs integer:
                    showMe = FormatString(integer.IntValue);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Converted int '{0}' to '{1}'", integer.IntValue, showMe);
                    break;
                case NullableIntValueEventArgs nint:
                    showMe = FormatString(nint.NullableIntValue);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Converted nullable int '{0}' to '{1}'", nint.NullableIntValue, showMe);
                    break;
                case DisplayRealValueEventArgs displayReal:
                    showMe = FormatString(displayReal.EffectiveValue);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Converted display real value '{0}' to '{1}'", displayReal.EffectiveValue, showMe);
                    break;
                case RealValueEventArgs real:
                    showMe = FormatString(real.RealValue);
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Converted real value '{0}' to '{1}'", real.RealValue, showMe);
                    break;
                default:
                    // Unsupported args leave the digits showing whatever they last showed.
                    Trace.TraceEvent(TraceEventType.Warning, 0, $"Display received unsupported args{e}");
                    return;
            }

            var converted = CreateDigitsDataArray(showMe);

            UpdateDisplays(converted);
        }

        /// <summary>
        /// input[0] goes to the leftmost digit; the assert expects exactly one entry per digit,
        /// which CreateDigitsDataArray pads or cuts its output to.
        /// </summary>
        private void UpdateDisplays(SegmentedDigitData[] input)
        {
            PriroraAssert.Assert(input.Length == nDigits,
                            "SegmentedDisplay UpdateDisplays input array length didn't match number of segmented digits");

            for (var n = 0; n < nDigits; n++)
            {
                segmentedDigits[n].DisplayCharacter(input[n].Character, input[n].HasDecimalPoint);
            }
        }

        private bool OutOfRange(double value)
        {
            return value < minValue || value > maxValue;
        }


        /// <summary>
        /// With padding on, the width is nDigits, or one less for negatives so the sign fits: with
        /// 4 digits, 42 gives 0042 and -42 gives -042. Without padding, D gives the bare number and
        /// CreateDigitsDataArray pads it with leading spaces.
        /// </summary>
        private string FormatString(int source)
        {
            return OutOfRange(source)
                ? blankString
                : source.ToString(m_padIntsWithLeadingZeros ? "D" + (source < 0 ? nDigits - 1 : nDigits) : "D", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null value shows as the dash string.
        /// </summary>
        private string FormatString(int? source)
        {
            return source.HasValue
                ? FormatString(source.Value)
                : blankString;
        }

        private string FormatString(double value)
        {
            if (OutOfRange(value))
            {
                return blankString;
            }

            // The width of the rounded whole part, sign included, sets how many decimals fit in
            // the digits left over.
            var wholeLength = value.ToString("F0", CultureInfo.InvariantCulture).Length;
            // With 4 digits, 3.14159 rounds to 3, one character, so three decimals give 3.142,
            // whose point merges into the 3 to fill four digits; 123.4 keeps one decimal and
            // 9999.4 none.
            var decimalPlaces = Math.Max(0, nDigits - wholeLength);
            return value.ToString($"F{decimalPlaces}", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Process the input string to pull out array of character and decimal point (used if
        /// any character in the inpout is followed by a decimal point 
        /// </summary>
        private SegmentedDigitData[] CreateDigitsDataArray(string source)
        {
            // i is advanced an extra step when a point is merged, so it counts source characters,
            // not digits.
            int i;
            var retVal = new List<SegmentedDigitData>(nDigits);

            for (i = 0; i < source.Length; i++)
            {
                SegmentedDigitData digit;

                var character = source[i];
                // Reached only for a point not already merged into the previous character, such as
                // a leading point or the second of two in a row.
                if (character == '.')
                {
                    // warning - it shouldn't. We'll interpret it as a space with the decimal point
                    digit = new SegmentedDigitData(hasDecimalPoint: true);
                }
                else
                {
                    var cp = false;
                    // A following point is consumed with its character, so 3.142 becomes 3 with
                    // point, then 1, 4 and 2.
                    if (i + 1 < source.Length)
                    {
                        if (source[i + 1] == '.')
                        {
                            cp = true;
                            i++;
                        }
                    }
                    digit = new SegmentedDigitData(character, cp);
                }

                retVal.Add(digit);

                // Characters beyond the digit count are dropped once every digit has an entry.
                if (retVal.Count == nDigits)
                {
                    break;
                }
            }
            // Missing entries are inserted at the front, right-aligning the value: 42 on four
            // digits becomes two blanks, then 4 and 2.
            var leftOvers = nDigits - retVal.Count;
            for (i = 0; i < leftOvers; i++)
            {
                retVal.Insert(0, emptyToken);
            }

            return retVal.ToArray();
        }

        #endregion
    }

}
