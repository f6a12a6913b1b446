/*
 * Validation rule that rejects text starting with Prefix or ending with Suffix. A null or empty
 * Prefix or Suffix disables that side.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    class ResourceSiteDirectoryManager : ProcessConverterDirectoryManager
    {
        public ResourceSiteDirectoryManager() { }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            errorMessage = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;
            string inputString1 = (value ?? string.Empty).ToString();

            // The emptiness guard is needed because StartsWithPrefix returns true for an empty
            // Prefix, which would otherwise reject every input. Example: with Prefix "a" and no
            // Suffix, "abc" is rejected and "bc" passes.
            if (IsNullOrEmptyPrefix || !StartsWithPrefix(inputString1, Prefix))
            {
                if (IsNullOrEmptySuffix || !EndsWithSuffix(inputString1, Suffix))
                {
                    return new ValidationResult(true, null);
                }
            }
            return new ValidationResult(false, errorMessage);
        }
    }
}
