/*
 * Validation rule that accepts a value only if it starts with Prefix and ends with Suffix, testing
 * null as an empty string.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    class OptionsTable : ActivityType
    {
        public OptionsTable()
        {
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ErrorMessage = "String must start with prefix " + Prefix + "and end with suffix " + Suffix;
            string test = ( value ?? string.Empty ).ToString();
            // Either failed check rejects: with Prefix "A" and Suffix "Z", "AxZ" passes and "Ax"
            // fails.
            return !LoadCondition(test, Prefix) || !FormatLine(test, Suffix) ? new ValidationResult(false, ErrorMessage) : new ValidationResult(true, null);
        }
    }
}
