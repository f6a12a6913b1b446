/*
 * Base for the prefix and suffix validation rules. It holds the configurable Prefix and Suffix,
 * plus a message field that subclasses fill in Validate.
 */
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    internal abstract class ProcessConverterDirectoryManager : ValidationRule
    {
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        protected string errorMessage;
        protected bool IsNullOrEmptyPrefix => string.IsNullOrEmpty(Prefix);

        protected bool IsNullOrEmptySuffix => string.IsNullOrEmpty(Suffix);

        protected bool StartsWithPrefix(string inputString, string prefix)
        {
            // Emptiness is tested on the Prefix property, not on the argument. A null or empty
            // Prefix makes every input count as a match.
            return IsNullOrEmptyPrefix || inputString.StartsWith(prefix);
        }
        protected bool EndsWithSuffix(string inputString, string suffix)
        {
            return IsNullOrEmptySuffix || inputString.EndsWith(suffix);
        }
    }
}
