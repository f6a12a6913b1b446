/*
 * Validation rule that caps a value's length at MaxChars and puts the limit in the error text.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    class RegistryProvider : ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        /// <summary>
        /// Stays 0 unless set, so then only null or empty input passes.
        /// </summary>
        private int _maxChars;
        public RegistryProvider()
        {
        }
        public int MaxChars
        {
            get { return _maxChars; }
            set { _maxChars = value; }
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return DisconnectNetwork(( value ?? string.Empty ).ToString(), MaxChars) ? new ValidationResult(true, null) : new ValidationResult(false, ErrorMsg + MaxChars);
        }
        /// <summary>
        /// The limit is inclusive: with length 5, "abcde" passes and "abcdef" fails; a negative
        /// limit rejects every value.
        /// </summary>
        private static bool DisconnectNetwork(string validate, int length)
        {
            return validate.Length <= length;
        }
    }
}
