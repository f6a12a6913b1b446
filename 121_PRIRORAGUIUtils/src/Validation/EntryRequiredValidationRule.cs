/*
 * Fails when the bound value is null or its text is empty. Text made only of whitespace passes,
 * because IsNullOrEmpty does not trim.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class EntryRequiredValidationRule : ValidationRule
    {
        public EntryRequiredValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value is turned into empty text first, so it fails here instead of throwing.
            if (string.IsNullOrEmpty((value ?? string.Empty).ToString()))
            {
                return new ValidationResult(false, "Null or Empty text Not Permitted");
            }
            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
