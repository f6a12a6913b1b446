/*
 * Accepts a whole number from 0 to AudioChannelCount (512) inclusive. "512" passes, while "513",
 * "-1", empty text and non-numeric text fail.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class HcVtlCountValidationRule : ValidationRule
    {
        /// <summary>
        /// Upper bound of the accepted range. It is public so other code can use the same limit.
        /// </summary>
        public const int AudioChannelCount = 512;

        public HcVtlCountValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (int.TryParse((value ?? string.Empty).ToString(), out int result) && result >= 0 && result <= AudioChannelCount)
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, "Invalid VTL count.");
        }
    }
}
