/*
 * Accepts blank text or text at least MinChars long, and treats null as blank. With MinChars 3, ""
 * and "abc" pass while "ab" fails.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class MinCharsOrBlankValidationRule : ValidationRule
    {
        private int minChars;

        public MinCharsOrBlankValidationRule()
        {

        }

        public int MinChars { get { return minChars; } set { minChars = value; } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = (value ?? string.Empty).ToString();
            // The length > 0 test is what lets blank input through, unlike MinCharsValidationRule.
            if (str.Length > 0 && str.Length < MinChars)
            {
                return new ValidationResult(false, string.Format("A Minimum of {0} characters is required.", MinChars));
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
