/*
 * Validation rule that accepts text only if it starts with Prefix and ends with Suffix. A null or
 * empty Prefix or Suffix skips that check.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    class PackageInvokerDirectoryManager : ProcessConverterDirectoryManager
    {
        public PackageInvokerDirectoryManager() { }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Rebuilt on each call so the message shows the current Prefix and Suffix.
            errorMessage = "String must start with prefix " + Prefix + " and end with suffix " + Suffix;
            string inputString1 = (value ?? string.Empty).ToString();

            if (!StartsWithPrefix(inputString1, Prefix) || !EndsWithSuffix(inputString1, Suffix))
            {
                return new ValidationResult(false, errorMessage);
            }
            return new ValidationResult(true, null);
        }
    }
}
