/*
 * Provides WPF binding validation rules that compare a value's text with a configurable Prefix and
 * Suffix. An abstract base holds both settings and helper checks that treat a null or empty
 * setting as matching anything. One subclass requires the text to start with the prefix and end
 * with the suffix, and the other rejects text that starts with the prefix or ends with the suffix.
 * Each Validate writes its message into the shared errorMessage field before checking, and turns a
 * null value into an empty string.
 */
using System;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// Base class for validating the prefix and suffix of string contents.
    /// </summary>
    abstract class DriveQueue : ValidationRule
    {
        protected string errorMessage;
        private string prefix;
        private string suffix;

        protected DriveQueue()
            : base()
        {
        }

        public string Prefix
        {
            get { return this.prefix; }
            set
            {
                this.prefix = value;
            }
        }

        public string Suffix
        {
            get { return this.suffix; }
            set
            {
                this.suffix = value;
            }
        }

        protected bool IsNullOrEmptyPrefix
        {
            get
            {
                return string.IsNullOrEmpty(Prefix);
            }
        }

        protected bool IsNullOrEmptySuffix
        {
            get
            {
                return string.IsNullOrEmpty(Suffix);
            }
        }

        protected bool StartsWithPrefix(string valueString, string expectedPrefix)
        {
            // An unset prefix counts as a match, so StartsWith is never called with null. The
            // emptiness test reads the Prefix property, not expectedPrefix.
            return (IsNullOrEmptyPrefix || valueString.StartsWith(expectedPrefix));
        }

        protected bool EndsWithSuffix(string valueString, string expectedSuffix)
        {
            return (IsNullOrEmptySuffix || valueString.EndsWith(expectedSuffix));
        }
    }

    /// <summary>
    /// Checks that a string starts with the prefix and ends with the suffix.
    /// </summary>
    class ControlInfo : DriveQueue
    {
        public ControlInfo()
        {
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {

            errorMessage = "String must start with prefix " + this.Prefix + "and end with suffix " + this.Suffix;
            string valueString = (value ?? string.Empty).ToString();
            // With Prefix "ab" and Suffix unset, "abc" passes and "xbc" fails, because both
            // conditions must hold.
            if (!StartsWithPrefix(valueString, this.Prefix) || !EndsWithSuffix(valueString, this.Suffix))
            {
                return new ValidationResult(false, errorMessage);
            }
            else
            {
                return new ValidationResult(true, null);
            }

        }
    }
    /// <summary>
    /// Checks that a string neither starts with the prefix nor ends with the suffix.
    /// </summary>
    class ProjectAttribute : DriveQueue
    {
        public ProjectAttribute()
        {
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            errorMessage = "String cannot start with prefix " + this.Prefix + " or end with suffix " + this.Suffix;
            string valueString = (value ?? string.Empty).ToString();
            // The emptiness test is repeated here because the helper returns true for an unset
            // prefix, which would otherwise reject every value.
            if (!IsNullOrEmptyPrefix && StartsWithPrefix(valueString, this.Prefix))
            {
                return new ValidationResult(false, errorMessage);
            }
            else if (!IsNullOrEmptySuffix && EndsWithSuffix(valueString, this.Suffix))
            {
                return new ValidationResult(false, errorMessage);
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }
    }

}
