/*
 * Fails when the text is shorter than MinChars, counting null as empty, so blank input fails
 * whenever MinChars is above zero. MinChars starts at 0, which lets every value pass.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class MinCharsValidationRule : ValidationRule
    {
        private int minChars;

        public MinCharsValidationRule()
        {

        }

        public int MinChars { get { return minChars; } set { minChars = value; } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if ((value ?? string.Empty).ToString().Length < MinChars)
            {
                return new ValidationResult(false, string.Format("A Minimum of {0} characters is required.", MinChars));
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
