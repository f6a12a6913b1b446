using System.Diagnostics.CodeAnalysis;

namespace DanteStageboxGUI
{
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// Base class for validation rules that check a prefix and a suffix.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposable", Justification = "<Pending>")]
    internal abstract class TemplateQueueEditorSerializer : ValidationRule
    {
        /// <summary>
        /// The error message.
        /// </summary>
        protected string errorMessage;

        /// <summary>
        /// The prefix.
        /// </summary>
        private string prefix;

        /// <summary>
        /// The suffix.
        /// </summary>
        private string suffix;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateQueueEditorSerializer"/> class.
        /// </summary>
        protected TemplateQueueEditorSerializer()
        {
        }

        /// <summary>
        /// Gets or sets the prefix.
        /// </summary>
        public string Prefix
        {
            get
            {
                return this.prefix;
            }

            set
            {
                // Setting null or empty turns the prefix check off in both derived rules rather
                // than requiring or forbidding an empty start.
                this.prefix = value;
            }
        }

        /// <summary>
        /// Gets or sets the suffix.
        /// </summary>
        public string Suffix
        {
            get
            {
                return this.suffix;
            }

            set
            {
                // Setting null or empty turns the suffix check off in both derived rules.
                this.suffix = value;
            }
        }

        /// <summary>
        /// Protected function to check if the prefix is empty and available
        /// </summary>
        protected bool IsNullOrEmptyPrefix => string.IsNullOrEmpty(this.Prefix);

        /// <summary>
        /// Protected function to check if the suffix is empty and available
        /// </summary>
        protected bool IsNullOrEmptySuffix => string.IsNullOrEmpty(this.Suffix);

        /// <summary>
        /// Checks whether the text starts with the prefix, or no prefix is set.
        /// </summary>
        /// <param name="text">
        /// The text to check.
        /// </param>
        /// <param name="start">
        /// The expected start.
        /// </param>
        /// <returns>
        /// the tested bool value
        /// </returns>
        protected bool StartsWithPrefix(string text, string start)
        {
            // An empty or null Prefix always passes, whatever start is given. Otherwise the
            // comparison uses String.StartsWith(string), which is culture-sensitive, so results
            // can depend on the current culture.
            return this.IsNullOrEmptyPrefix || text.StartsWith(start);
        }

        /// <summary>
        /// Checks whether the text ends with the suffix, or no suffix is set.
        /// </summary>
        /// <param name="text">
        /// The text to check.
        /// </param>
        /// <param name="end">
        /// The expected end.
        /// </param>
        /// <returns>
        /// the tested bool value
        /// </returns>
        protected bool EndsWithSuffix(string text, string end)
        {
            // An empty or null Suffix always passes. The check uses String.EndsWith(string), which
            // is culture-sensitive in the same way as the prefix check.
            return this.IsNullOrEmptySuffix || text.EndsWith(end);
        }
    }
}
