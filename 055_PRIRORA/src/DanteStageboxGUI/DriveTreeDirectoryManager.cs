/*
 * Validation rule that rejects any value whose text is longer than MaxChars characters. A null
 * value is treated as an empty string and so always passes.
 */
using System.Globalization;
using System.Windows.Controls;


namespace DanteStageboxGUI
{
    class DriveTreeDirectoryManager : ValidationRule
    {
        const string ErrorMsg = "String exceeded expected length of ";

        public DriveTreeDirectoryManager() { }
        /// <summary>
        /// Defaults to 0, so only empty input passes until this is set. A negative value rejects
        /// every input.
        /// </summary>
        public int MaxChars { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string inputString = (value ?? string.Empty).ToString();

            if (!IsWithinLength(inputString, MaxChars))
            {
                return new ValidationResult(false, ErrorMsg + MaxChars);
            }
            return new ValidationResult(true, null);
        }

        static bool IsWithinLength(string inputString, int maxLength)
        {
            return inputString.Length <= maxLength;
        }

    }
}
