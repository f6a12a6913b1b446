using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// Validates that the input does not exceed a maximum length.
    /// </summary>
    internal class FunctionConverterActivityQueue : ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        /// <summary>
        /// Defaults to zero until MaxChars is set, and then any non-empty input fails.
        /// </summary>
        private int maxChars;

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public FunctionConverterActivityQueue()
        { }

        /// <summary>
        /// How many characters are allowed in the target
        /// text input field
        /// </summary>
        public int MaxChars
        {
            get { return maxChars; }
            set { maxChars = value; }
        }

        /// <summary>
        /// Check if validate is passed
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value,
            CultureInfo cultureInfo)
        {
            // A null value becomes an empty string, so an empty field always passes whenever
            // MaxChars is zero or more.
            string userInput = (value ?? string.Empty).ToString();
            if (!IsWithinLength(userInput, MaxChars))
            {
                // The message carries the limit itself, e.g. a MaxChars of 32 gives "String
                // exceeded expected length of 32".
                return new ValidationResult(false,
                    ErrorMsg + MaxChars.ToString());
            }
            return new ValidationResult(true, null);
        }

        /// <summary>
        /// input text length validate.
        /// </summary>
        /// <returns></returns>
        private static bool IsWithinLength(string text, int maxLength)
        {
            // Length counts UTF-16 code units, so a character outside the Basic Multilingual Plane
            // uses two of the allowed characters.
            return text.Length <= maxLength;
        }
    }
}
