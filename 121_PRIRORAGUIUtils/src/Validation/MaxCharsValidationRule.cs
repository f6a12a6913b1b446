/*
 * Fails when the text is longer than MaxChars. A length equal to the limit passes, so with
 * MaxChars 5 "abcde" passes and "abcdef" fails.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class MaxCharsValidationRule : ValidationRule
    {
        /// <summary>
        /// Starts at 0, so unless MaxChars is set, every non-empty text fails.
        /// </summary>
        private int maxChars;

        public MaxCharsValidationRule()
        {

        }

        public int MaxChars { get { return maxChars; } set { maxChars = value; } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if ((value ?? string.Empty).ToString().Length > MaxChars)
            {
                return new ValidationResult(false, "Maximum number of allowed characters was reached");
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
