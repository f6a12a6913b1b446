/*
 * A validation rule that fails a value whose string form starts with Prefix or ends with Suffix. A
 * null or empty prefix or suffix never causes failure.
 */
using System;
using System.Windows.Controls;
using System.Globalization;


namespace DanteStageboxGUI
{
class SelectionQueue : ReferenceContext
{
    public SelectionQueue(){}

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        errorMessage = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;
        string text = (value ?? string.Empty).ToString();
        // Each side fails only when its bound is set and matched; with Prefix "x" and no Suffix,
        // "xy" fails and "yx" passes.
        if(!(IsNullOrEmptyPrefix || !StartsWithPrefix(text, Prefix)) || (!(IsNullOrEmptySuffix || !EndsWithSuffix(text, Suffix))))
        {
            return new ValidationResult(false, errorMessage);
        }
        return new ValidationResult(true, null);
    }
}
}
