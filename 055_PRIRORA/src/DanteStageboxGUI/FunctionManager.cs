/*
 * A WPF validation rule that fails any value whose string form is longer than MaxChars characters,
 * and reports that limit at the end of its error message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    internal class FunctionManager : ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        /// <summary>
        /// Starts at 0, so until MaxChars is set only null or empty input passes.
        /// </summary>
        private int maxChars;

        public FunctionManager()
        {
        }

        public int MaxChars
        {
            get
            {
                return maxChars;
            }
            set
            {
                maxChars = value;
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null is treated as an empty string; with MaxChars 5, "hello" passes and "hello!"
            // fails.
            if (!IsWithinLength((value ?? string.Empty).ToString(), MaxChars))
            {
                return new ValidationResult(false, ErrorMsg + MaxChars);
            }
            return new ValidationResult(true, null);
        }

        private static bool IsWithinLength(string text, int maxLength)
        {
            return text.Length <= maxLength;
        }
    }
}
