using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// The group list editor serializer.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposable", Justification = "<Pending>")]
    internal class GroupListEditorSerializer : TemplateQueueEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupListEditorSerializer"/> class.
        /// </summary>
        public GroupListEditorSerializer()
        {
        }

        /// <summary>
        /// Checks that the value starts with the prefix and ends with the suffix.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="cultureInfo">
        /// The culture info.
        /// </param>
        /// <returns>
        /// the tested the validation model result.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The message is rebuilt on every call, so it reflects the current Prefix and Suffix.
            // No space is inserted before "and", so prefix "A" gives "...prefix Aand end with
            // suffix ...".
            this.errorMessage = $"String must start with prefix {this.Prefix}" + "and end with suffix " + $"{this.Suffix}";
            string text = (value ?? string.Empty).ToString();
            // Both conditions must hold. A null value becomes empty text, which passes only when
            // neither a prefix nor a suffix is set.
            if (this.StartsWithPrefix(text, this.Prefix) && this.EndsWithSuffix(text, this.Suffix))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, this.errorMessage);
        }
    }
}
