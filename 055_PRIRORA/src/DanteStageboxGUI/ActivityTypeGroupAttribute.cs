/*
 * A WPF validation rule that fails when the input's string form is longer than MaxChars and
 * otherwise passes. A null value is checked as an empty string. MaxChars starts at 0, so any
 * non-empty input fails until the limit is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DanteStageboxGUI {
    sealed class ActivityTypeGroupAttribute : ValidationRule {
        const string ErrorMsg = "String exceeded expected length of ";

        int _maxChars;
        
        public ActivityTypeGroupAttribute() : base() {
        }

        public int MaxChars {
            get { return _maxChars; }
            set { _maxChars = value; }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
            // With MaxChars 5, "hello" (length 5) passes and "hello!" (length 6) fails.
            if (!IsWithinMaxChars( ( value ?? string.Empty ).ToString(), MaxChars ) ) {
                return new ValidationResult( false, ErrorMsg + MaxChars );
            }

            return new ValidationResult( true, null );
        }

        static bool IsWithinMaxChars( string stringValue, int maxChars ) {
            return ( stringValue.Length <= maxChars );
        }
    }
}
