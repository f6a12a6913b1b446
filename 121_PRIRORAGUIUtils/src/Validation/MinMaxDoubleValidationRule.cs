/*
 * Checks numeric text against a range. MinMaxDoubleRangeChecker holds inclusive bounds and a limit
 * on digits after the decimal separator, where -1 means no limit, and the rule reads them through
 * ValidRange. Validate parses with the current culture, then checks the bounds, then the decimal
 * places. It reports one message, with the format message taking priority over range and range
 * over decimals. Without a ValidRange, only parsing is checked.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Linq;

namespace PRIRORA.GUIUtils.Validation
{
    public class MinMaxDoubleRangeChecker
    {
        private double minimum;

        private double maximum;

        private int maxNumDecimalPlaces;

        public MinMaxDoubleRangeChecker()
        {
            MaxNumDecimalPlaces = -1;//no decimal point limit by default
        }

        public double Minimum { get { return minimum; } set { minimum = value; } }
        public double Maximum { get { return maximum; } set { maximum = value; } }
        public int MaxNumDecimalPlaces { get { return maxNumDecimalPlaces; } set { maxNumDecimalPlaces = value; } }
    }

    public class MinMaxDoubleValidationRule : ValidationRule, IFixableValidationRule
    {
        private MinMaxDoubleRangeChecker validRange;

        public MinMaxDoubleValidationRule()
        {

        }

        public MinMaxDoubleRangeChecker ValidRange { get { return validRange; } set { validRange = value; } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            double result = double.MinValue;
            // value must be non-null, because ToString is called on it directly. A failed parse
            // leaves result at 0, but the format message still wins below.
            bool parsed = double.TryParse(value.ToString(), out result);
            bool rangeCheck = true;
            bool decimalCheck = true;
            if (validRange != null)
            {
                rangeCheck = result >= validRange.Minimum && result <= validRange.Maximum;
                if (rangeCheck)
                {
                    // Decimal places are counted only when the number is in range, so an
                    // out-of-range value reports just the range message.
                    if (ValidRange.MaxNumDecimalPlaces != -1)
                        decimalCheck = HasAllowedDecimalPlaces(value.ToString());
                }
            }
            string errorMessage = "";
            if (!parsed)
            {
                errorMessage = "The string is in incorrect format";
            }
            else if (!rangeCheck)
            {
                errorMessage = "The input integer is out of range";
            }
            else if (!decimalCheck)
            {
                errorMessage = "Too many numbers after the decimal point";
            }
            return new ValidationResult(parsed && rangeCheck && decimalCheck, errorMessage);
        }

        public string FixText(string text)
        {
            double result = double.MinValue;
            // Unparseable text leaves result at 0 and is clamped as if it were zero. With bounds 1
            // to 10, "abc" becomes "1", "15" becomes "10", and "5" comes back unchanged.
            // validRange must be set before this is called.
            double.TryParse(text, out result);
            bool changed = false;
            if (result < validRange.Minimum)
            {
                result = validRange.Minimum;
                changed = true;
            }
            else if (result > validRange.Maximum)
            {
                result = validRange.Maximum;
                changed = true;
            }
            if (changed)
                return result.ToString();
            else
                return text;
        }

        private bool HasAllowedDecimalPlaces(string text)
        {
            char[] delimiterChars = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToCharArray();
            // Splits on the current culture's decimal separator and drops empty pieces. With a
            // limit of 2, "3.14159" has "14159" as its second piece and fails, while "5." and
            // ".25" each leave one piece and pass.
            string[] words = text.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            if (words.Count() < 2)
                return true;
            return words[1].Length <= validRange.MaxNumDecimalPlaces;
        }
    }
}
