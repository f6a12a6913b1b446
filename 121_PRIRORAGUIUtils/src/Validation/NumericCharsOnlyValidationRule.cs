/*
 * Accepts only text made entirely of the digits 0-9, and FixText can strip other characters out.
 * IsTextNumeric returns true when a disallowed character is present, so Validate fails when it
 * returns true. Unlike the decimal rule, empty or null text also fails here.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class NumericCharsOnlyValidationRule : ValidationRule, IFixableValidationRule
    {
        public NumericCharsOnlyValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = (value ?? string.Empty).ToString();
            if (string.IsNullOrEmpty(str) || IsTextNumeric(str))
            {
                return new ValidationResult(false, "Only Numeric Characters Permitted");
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }

        public static bool IsTextNumeric(string str)
        {
            // Signs and separators are disallowed too, so "-5" and "1.5" fail.
            Regex regex = new Regex("[^0-9]"); //regex that matches disallowed text
            return regex.IsMatch(str);
        }

        public string FixText(string text)
        {
            var newtext = new StringBuilder();
            if (IsTextNumeric(text))
            {
                Regex regex = new Regex("[^0-9]"); //regex that matches disallowed text
                for (int i = 0; i < text.Length; i++)
                {
                    // Keeps the digits in order, so "12-3a" becomes "123". Text with no disallowed
                    // characters is returned as given.
                    if (!regex.IsMatch(text[i].ToString()))
                        newtext.Append(text[i]);
                }
                text = newtext.ToString();
            }
            return text;
        }
    }
}
