/*
 * Removes every character other than digits, the period and the minus sign, then passes the text
 * to the base rule's min/max double checks, so "12.5 dB" is checked as "12.5". Values that are not
 * strings, null included, fail at once with a format message.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class IgnoreNonNumericMinMaxDoubleValidationRule : MinMaxDoubleValidationRule
    {
        private readonly string nonNumericPattern = @"[^0-9.-]";

        public IgnoreNonNumericMinMaxDoubleValidationRule() : base()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = value as string;
            if (str == null)
                return new ValidationResult(false, "Input value invalid format");
            string newValue = Regex.Replace(str, nonNumericPattern, string.Empty);
            return base.Validate(newValue, cultureInfo);
        }
    }
}
