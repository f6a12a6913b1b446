/*
 * Validation rule that rejects a value starting with Prefix or ending with Suffix, testing null as
 * an empty string.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    class ProcessLoader : ActivityType
    {
        public ProcessLoader()
        {
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ErrorMessage = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;
            string test = ( value ?? string.Empty ).ToString();
            // The explicit empty tests are needed because both helpers return true for an empty
            // Prefix or Suffix, which negated would reject everything; with Prefix "A", "Ax" fails
            // and "xA" passes.
            return IsNullOrEmptyPrefix || !LoadCondition(test, Prefix) ? ( IsNullOrEmptySuffix || !FormatLine(test, Suffix) ? new ValidationResult(true, null) : new ValidationResult(false, ErrorMessage) ) : new ValidationResult(false, ErrorMessage);
        }
    }
}
