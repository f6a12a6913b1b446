using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// Base validation rule for checks against a prefix and a suffix.
    /// </summary>
    internal abstract class NodeTableActivityQueue : ValidationRule
    {
        /// <summary>
        /// validation error message.
        /// </summary>
        protected string errorMessage;
        private string prefix;
        private string suffix;

        protected NodeTableActivityQueue() { }

        /// <summary>
        /// input prefix: empty string to allow all entrance.
        /// </summary>
        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        /// <summary>
        /// input suffix: empty string to allow all entrance.
        /// </summary>
        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }

        protected bool IsNullOrEmptyPrefix => string.IsNullOrEmpty(Prefix);

        protected bool IsNullOrEmptySuffix => string.IsNullOrEmpty(Suffix);

        /// <summary>
        /// StartsWith without a comparison argument uses the current culture, so the match may not
        /// be purely ordinal.
        /// </summary>
        protected bool StartsWithPrefix(string text, string start)
        {
            // The check reads the Prefix property, not the start argument, so a null or empty
            // Prefix passes everything whatever is passed in.
            return IsNullOrEmptyPrefix || text.StartsWith(start);
        }

        protected bool EndsWithSuffix(string text, string end)
        {
            // The same applies here: a null or empty Suffix lets every input pass.
            return IsNullOrEmptySuffix || text.EndsWith(end);
        }
    }
}
