/*
 * Checks the form of an OSC address without a regular expression. Blank input passes. Any other
 * text must start with '/', must not end with '/', and must contain none of the characters in
 * s_invalidChars. The first check that fails supplies the message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class OscAddressValidationRule : ValidationRule
    {
        public OscAddressValidationRule()
        {
        }

        /// <summary>
        /// A HashSet gives a constant-time lookup for each character in the scan below.
        /// </summary>
        private static readonly HashSet<char> s_invalidChars = new HashSet<char>
        {
            ' ', '#', ',', '?', '[', ']', '{', '}'
        };

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string oscAddressStr = (value ?? string.Empty).ToString();

            if (oscAddressStr == string.Empty)
            {
                return ValidationResult.ValidResult;
            }

            // Validators have to be fast, so don't use a regex
            // First verify the forward slashes are good
            if (!oscAddressStr.StartsWith("/"))
            {
                return new ValidationResult(false, @"OSC address should start with a '/'");
            }

            // A lone "/" passes the start check but fails here.
            if (oscAddressStr.EndsWith("/"))
            {
                return new ValidationResult(false, @"OSC address should not end with a '/'");
            }

            // Verify no invalid characters are present
            foreach (var c in oscAddressStr)
            {
                // Example: "/mixer/ch 1" fails on the space.
                if (s_invalidChars.Contains(c))
                {
                    return new ValidationResult(false, @"OSC address contains an invalid character");
                }
            }

            return ValidationResult.ValidResult;
        }
    }
}
