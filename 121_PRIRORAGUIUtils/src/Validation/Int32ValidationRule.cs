/*
 * Passes only text that int.TryParse accepts as a 32-bit integer. Null becomes empty text and
 * fails, and so does any number outside the Int32 range.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class Int32ValidationRule : ValidationRule
    {
        public Int32ValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!int.TryParse((value ?? string.Empty).ToString(), out int result))
            {
                return new ValidationResult(false, "value isn't valid Int32");
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
