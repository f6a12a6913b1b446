/*
 * Rejects text that begins with Prefix or ends with Suffix. An unset affix imposes nothing.
 */
using System.Windows.Controls;
using System.Globalization;
using System;

namespace DanteStageboxGUI
{
    class DiskContextDatabaseEditor : DeploymentManagerDatabaseEditor
    {
        public DiskContextDatabaseEditor()
            : base() { }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Rebuilt on each call, so it shows the current Prefix and Suffix.
            errorMessage = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;

            string text = ( value ?? string.Empty ).ToString( );

            // If OK, return true
            if (( IsNullOrEmptyPrefix || !StartsWithPrefix(text, Prefix) ) == true)
                if (( IsNullOrEmptySuffix || !EndsWithSuffix(text, Suffix) ) == true)
                    return new ValidationResult(true, null);

            // Reached when either test fails. With Prefix "ab", the text "abc" lands here.
            return new ValidationResult(false, errorMessage);
        }
    }
}
