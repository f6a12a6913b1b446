/*
 * Accepts a bound value in WPF validation only when its text is no longer than MaxChars. Null
 * values become empty text first.
 */
using System.Windows.Controls;
using System.Globalization;

namespace DanteStageboxGUI
{
    class AspectSettingsDatabaseEditor : ValidationRule
    {
        /// <summary>
        /// Defaults to 0, so a rule whose MaxChars is never set accepts only empty text.
        /// </summary>
        int maxChars;
        const string ErrorMsg = "String exceeded expected length of ";

        public AspectSettingsDatabaseEditor() { }
                        
        public int MaxChars
        {
            get { return maxChars; }
            set { maxChars = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string   text;

            // Is a string
            text = ( value ?? string.Empty ).ToString( );

            // If OK, return true
            if (IsWithinLength(text, MaxChars))
                return new ValidationResult(true, null);
            else
                return new ValidationResult(false, ErrorMsg + MaxChars);
        }
        /// <summary>
        /// A limit of 3 accepts "abc" and rejects "abcd".
        /// </summary>
        private static bool IsWithinLength(string text, int maxLength)
        {
            return text.Length <= maxLength;
        }
    }
}
