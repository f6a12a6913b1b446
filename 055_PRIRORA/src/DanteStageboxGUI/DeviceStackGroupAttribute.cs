/*
 * A validation rule that rejects input that starts with the configured Prefix or ends with the
 * configured Suffix. A null input is tested as an empty string. A null or empty Prefix or Suffix
 * is left out of the test.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DanteStageboxGUI {
    sealed class DeviceStackGroupAttribute : PathScopeGroupAttribute {

        public DeviceStackGroupAttribute() : base() {
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
            error = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;

            string stringValue = (value ?? string.Empty).ToString();

            // The emptiness guards are needed because IsPrefix and IsSuffix return true for an
            // empty Prefix or Suffix, which would otherwise reject every input.
            if ( !IsNullOrEmptyPrefix && IsPrefix( stringValue, Prefix ) || !IsNullOrEmptySuffix && IsSuffix( stringValue, Suffix ) ) {
                return new ValidationResult( false, error + Prefix );
            }

            return new ValidationResult( true, null );
        }
    }
}
