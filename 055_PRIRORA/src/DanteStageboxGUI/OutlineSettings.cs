/*
 * A validation rule that passes a value only when its string form starts with Prefix and ends with
 * Suffix. It uses the shared ReferenceContext checks, so a null or empty prefix or suffix counts
 * as matched.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace DanteStageboxGUI
{
class OutlineSettings : ReferenceContext
{
    public OutlineSettings(){}

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        errorMessage = "String must start with prefix " + Prefix + "and end with suffix " + Suffix;

        // Null becomes an empty string, which fails once a nonempty prefix or suffix is set.
        string text = (value ?? string.Empty).ToString();

        if(!StartsWithPrefix(text, Prefix) || !EndsWithSuffix(text, Suffix))
        {
            return new ValidationResult(false, errorMessage);
        }
        return new ValidationResult(true, null);
    }
}
}
