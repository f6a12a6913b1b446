using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// Input validation: content must start with the specified prefix
    /// and / or end with the specified suffix.
    /// </summary>
    internal class ToolbarSetActivityQueue : NodeTableActivityQueue
    {
        public ToolbarSetActivityQueue() : base() { }

        /// <summary>
        /// Check if validate is passed
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value,
            CultureInfo cultureInfo)
        {
            // The message is rebuilt on each call, so it always shows the current Prefix and
            // Suffix, with blanks where they are unset.
            errorMessage = "String must start with prefix " + Prefix +
                          " and end with suffix " + Suffix;

            string userInput = (value ?? string.Empty).ToString();
            // Input fails if either end is wrong; when neither is set, everything passes.
            if (!StartsWithPrefix(userInput, Prefix) ||
                !EndsWithSuffix(userInput, Suffix))
            {
                return new ValidationResult(false, errorMessage);
            }

            return new ValidationResult(true, null);
        }
    }
}
