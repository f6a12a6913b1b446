/*
 * WPF validation rules for text input: one checks a string against a DNS hostname pattern, one
 * caps its length, and two test a configurable prefix and suffix, one requiring both and one
 * rejecting either. Every Validate here turns a null value into an empty string before testing.
 * Each returns a failed ValidationResult with a message, or a valid one with no content. The two
 * affix rules share a base class that holds Prefix and Suffix and treats an unset affix as
 * matched.
 */
using System;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Globalization;

namespace DanteStageboxGUI
{
    internal class ReferenceHelperDriveConverter : ValidationRule
    {
        //since we depend on native C dll in this project, we use DNS hostname regex (5.2.6.4 from dante manual),
        //for dante device names and not Dante name regex (6.2.7 from dante manual)
        private const string ErrorMsg = "String does not respect DNS hostname rules";
        /// <summary>
        /// Dot-separated labels, each either one letter or digit, or letters, digits and hyphens
        /// that neither start nor end with a hyphen. "box-1.local" passes, while "-box" and "box."
        /// fail. The empty string also fails, because the last label needs at least one character.
        /// </summary>
        private const string DnsHostNameRegex = @"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$";

        public override ValidationResult Validate( object value, CultureInfo cultureInfo )
        {
            if (!Match(
                    ( value ?? string.Empty ).ToString( ),
                    DnsHostNameRegex
                )
            )
            {
                return new ValidationResult( false, ErrorMsg );
            }

            return new ValidationResult( true, null );
        }

        /// <summary>
        /// A new Regex is built on each call. The anchored pattern means Success only when the
        /// whole string fits.
        /// </summary>
        private static bool Match( string value, string regex ) => new Regex( regex ).Match( value ).Success;
    }

    internal class VectorSiteDriveConverter : ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        /// <summary>
        /// Defaults to 0, so until MaxChars is set only null or empty input passes.
        /// </summary>
        private int maxChars;

        public VectorSiteDriveConverter()
        {
        }

        public int MaxChars 
        {
            get => maxChars;
            set => maxChars = value;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!IsWithinLength((value ?? string.Empty).ToString(), MaxChars))
            {
                // The limit is appended to the message, so MaxChars 16 gives "String exceeded
                // expected length of 16".
                return new ValidationResult(false, ( ErrorMsg + MaxChars) );
            }

            return new ValidationResult(true, null);
        }

        private static bool IsWithinLength(string value, int maxLength)
        {
            // The limit is inclusive: a length equal to maxLength passes.
            return value.Length <= maxLength;
        }
    }

    internal abstract class OptionsDriveConverter : ValidationRule
    {
        /// <summary>
        /// Each subclass rebuilds this in Validate before using it, so it always reflects the
        /// current Prefix and Suffix.
        /// </summary>
        protected string errorMessage;
        private string prefix;
        private string suffix;
        
        public string Prefix
        {
            get => prefix;
            set => prefix = value;
        }

        public string Suffix
        {
            get => suffix;
            set => suffix = value;
        }

        protected bool IsNullOrEmptyPrefix => String.IsNullOrEmpty(Prefix);
        protected bool IsNullOrEmptySuffix => String.IsNullOrEmpty(Suffix);

        /// <summary>
        /// The emptiness test reads the Prefix property, not the parameter, and an unset Prefix
        /// makes every value pass; HasSuffix works the same way with Suffix.
        /// </summary>
        protected bool HasPrefix(string value, string prefix)
        {
            return IsNullOrEmptyPrefix || value.StartsWith(prefix);
        }

        protected bool HasSuffix(string value, string suffix)
        {
            return IsNullOrEmptySuffix || value.EndsWith(suffix);
        }
    }
    
    internal class DockingPaneTypeDriveConverter : OptionsDriveConverter
    {
        public DockingPaneTypeDriveConverter()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            errorMessage = "String must start with prefix " + Prefix + " and end with suffix " + Suffix;
            var valueString = (value ?? string.Empty).ToString();

            // Both affixes must match. With Prefix "CH" and Suffix "_A", "CH1_A" passes while
            // "CH1" fails.
            if (!HasPrefix(valueString, Prefix) || !HasSuffix(valueString, Suffix))
            {
                return new ValidationResult(false, errorMessage);
            }

            return new ValidationResult(true, null);
        }
    }
    internal class DockingPaneEditorDriveConverter : OptionsDriveConverter
    {
        public DockingPaneEditorDriveConverter()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            errorMessage = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;
            var valueString = (value ?? string.Empty).ToString();

            // HasPrefix is already true for an empty affix, so the explicit empty checks are what
            // let an unset affix through. A value fails only when it starts with a set Prefix or
            // ends with a set Suffix. With Prefix "tmp", "tmpX" fails and "Xtmp" passes.
            if (( IsNullOrEmptyPrefix || !HasPrefix(valueString, Prefix) ) &&
                ( IsNullOrEmptySuffix || !HasSuffix(valueString, Suffix) ))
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
