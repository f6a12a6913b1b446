/*
 * Accepts only text that begins with Prefix and ends with Suffix, skipping any unset affix.
 */
using System.Windows.Controls;
using System.Globalization;

namespace DanteStageboxGUI
{
    class NodeTreeDatabaseEditor : DeploymentManagerDatabaseEditor
    {
        public NodeTreeDatabaseEditor()
            : base() { }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            errorMessage = "String must start with prefix " + Prefix + " and end with suffix " + Suffix;
            // Null becomes empty text, which fails whenever a non-empty affix is set.
            string text = ( value ?? string.Empty ).ToString( );

            // With Prefix "a" and Suffix "z", "abz" passes and "abc" fails.
            if (StartsWithPrefix(text, Prefix) && EndsWithSuffix(text, Suffix))
            {
                return new ValidationResult(true, null);
            }
            else
            {
                return new ValidationResult(false, errorMessage);
            }
        }
    }
}
