/*
 * Rejects text that contains any character other than the digits 0-9 and the period, and FixText
 * can strip such characters out. IsTextDecimal returns true when a disallowed character is
 * present, so Validate fails when it returns true. Null and empty text pass.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Text;

namespace PRIRORA.GUIUtils.Validation
{
    public class DecimalCharsOnlyValidationRule : ValidationRule, IFixableValidationRule
    {
        public DecimalCharsOnlyValidationRule()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (IsTextDecimal((value ?? string.Empty).ToString()))
            {
                return new ValidationResult(false, "Only Decimal Characters Permitted [0-9.]");
            }
            return new ValidationResult(true, null);
        }

        /// <summary>
        /// The pattern matches any single disallowed character, so one match anywhere is enough.
        /// The number of periods is not counted, so "1.2.3" passes.
        /// </summary>
        public static bool IsTextDecimal(string str)
        {
            Regex regex = new Regex("[^0-9.]"); //regex that matches disallowed text
            return regex.IsMatch(str);
        }

        public string FixText(string text)
        {
            var newtext = new StringBuilder();
            if (IsTextDecimal(text))
            {
                Regex regex = new Regex("[^0-9.]"); //regex that matches disallowed text
                for (int i = 0; i < text.Length; i++)
                {
                    // Each character is tested on its own and kept only if it is allowed, so
                    // "12a.5b" becomes "12.5".
                    if (!regex.IsMatch(text[i].ToString()))
                        newtext.Append(text[i]);
                }
                text = newtext.ToString();
            }
            return text;
        }
    }
}
