/*
 * WPF validation rules that check text bound to controls. Each rule turns a null value into an
 * empty string before checking it. One rule caps the length. The other two share Prefix and Suffix
 * settings from an abstract base: one requires the text to have the prefix and suffix, the other
 * forbids them. Each rule returns a ValidationResult that holds an error message when the check
 * fails.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    internal class TemplateInfoMethodTree : ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        /// <summary>
        /// Defaults to 0, so until MaxChars is set, only an empty or null value passes.
        /// </summary>
        private int maxChars;

        public TemplateInfoMethodTree()
        {
        }

        public int MaxChars
        {
            get { return maxChars; }
            set { maxChars = value; }
        }


        /// <summary>
        /// With MaxChars 12, a 13-character string fails with the message ending in "12", and a
        /// 12-character string passes.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!IsWithinLength((value ?? string.Empty).ToString(), MaxChars))
            {
                return new ValidationResult(false, string.Concat(ErrorMsg, MaxChars));
            }

            return new ValidationResult(true, null);
        }

        private static bool IsWithinLength(string text, int maxLength)
        {
            return text.Length <= maxLength;
        }
    }

    internal abstract class PackageTreeMethodTree : ValidationRule
    {
        /// <summary>
        /// Rebuilt on each Validate call, so the message always shows the current Prefix and
        /// Suffix.
        /// </summary>
        protected string errorMessage;


        private string prefix;
        private string suffix;
        protected PackageTreeMethodTree()
        {
        }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }

        protected bool IsNullOrEmptyPrefix
        {
            get { return string.IsNullOrEmpty(Prefix); }
        }

        protected bool IsNullOrEmptySuffix
        {
            get { return string.IsNullOrEmpty(Suffix); }
        }

        /// <summary>
        /// A null or empty Prefix property counts as a match for any text, so an unset prefix adds
        /// no restriction.
        /// </summary>
        protected bool StartsWithPrefix(string text, string expectedPrefix)
        {
            return IsNullOrEmptyPrefix || text.StartsWith(expectedPrefix);
        }

        protected bool EndsWithSuffix(string text, string expectedSuffix)
        {
            return IsNullOrEmptySuffix || text.EndsWith(expectedSuffix);
        }
    }
    internal class EditorSerializerMethodTree : PackageTreeMethodTree
    {
        public EditorSerializerMethodTree()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            errorMessage = "String must start with prefix " + Prefix + " and end with suffix " + Suffix;
            string text = (value ?? string.Empty).ToString();
            if (!StartsWithPrefix(text, Prefix) || !EndsWithSuffix(text, Suffix))
            {
                return new ValidationResult(false, errorMessage);
            }
            return new ValidationResult(true, null);
        }

    }

    internal class MethodAttributeMethodTree : PackageTreeMethodTree
    {
        public MethodAttributeMethodTree()
        {
        }


        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            errorMessage = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;
            string text = (value ?? string.Empty).ToString();
            // The empty-prefix test has to come first because StartsWithPrefix reports a match
            // when Prefix is empty. Without it, an unset prefix would block every value. With
            // Prefix "ab" and no suffix, "abc" fails and "xbc" passes.
            if (IsNullOrEmptyPrefix || !StartsWithPrefix(text, Prefix))
            {
                if (IsNullOrEmptySuffix || !EndsWithSuffix(text, Suffix))
                    return new ValidationResult(true, null);
            }
            return new ValidationResult(false, errorMessage);
        }

    }

    internal enum GroupInfoMethodTree
    {
        OwnAll,
        TakeAll,
        ReleaseAll
    }
}
