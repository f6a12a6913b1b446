/*
 * Abstract base for WPF validation rules that hold a Prefix and a Suffix, with an errorMessage
 * field that subclasses fill in Validate. StartsWithPrefix and EndsWithSuffix return true whenever
 * the stored Prefix or Suffix is null or empty, so an unset bound matches any text.
 */
using System;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    abstract class ReferenceContext : ValidationRule
    {
        /// <summary>
        /// Subclasses assign this on every Validate call and return it as the failure message.
        /// </summary>
        protected string errorMessage;

        protected ReferenceContext()
        {
        }

        public string Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                prefix = value;
            }
        }

        public string Suffix
        {
            get
            {
                return suffix;
            }
            set
            {
                suffix = value;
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

        private string prefix;

        private string suffix;
        /// <summary>
        /// The emptiness test reads the Prefix property rather than start, so callers pass Prefix
        /// as start; string.StartsWith(string) compares using the current culture.
        /// </summary>
        protected bool StartsWithPrefix(string text, string start)
        {
            return IsNullOrEmptyPrefix || text.StartsWith(start);
        }

        protected bool EndsWithSuffix(string text, string end)
        {
            // As above, the emptiness test reads Suffix rather than end.
            return IsNullOrEmptySuffix || text.EndsWith(end);
        }
    }
}
