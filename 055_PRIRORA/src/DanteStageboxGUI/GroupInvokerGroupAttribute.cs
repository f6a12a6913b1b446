/*
 * A validation rule that accepts input only when it starts with Prefix and ends with Suffix. A
 * null input is tested as an empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DanteStageboxGUI {
    sealed class GroupInvokerGroupAttribute : PathScopeGroupAttribute {

        public GroupInvokerGroupAttribute() : base() {
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
            error = "String must start with prefix " + Prefix + "and end with suffix " + Suffix;

            string stringValue = (value ?? string.Empty).ToString();

            // An unset Prefix or Suffix counts as matched. With Prefix "A" and Suffix "Z", "ABZ"
            // passes and "AB" fails.
            if (!IsPrefix( stringValue, Prefix ) || !IsSuffix( stringValue, Suffix ) ) {
                return new ValidationResult( false, error + Prefix );
            }

            return new ValidationResult( true, null );
        }
    }
}
