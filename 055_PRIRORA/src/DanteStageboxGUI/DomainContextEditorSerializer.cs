using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// The domain context editor serializer.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposable", Justification = "<Pending>")]
    internal class DomainContextEditorSerializer : TemplateQueueEditorSerializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainContextEditorSerializer"/> class.
        /// </summary>
        public DomainContextEditorSerializer()
        {
        }

        /// <summary>
        /// Checks that the value neither starts with the prefix nor ends with the suffix.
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
        /// <seealso cref="System.Windows.Controls.ValidationRule.Validate(object, CultureInfo)"/>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            this.errorMessage = "String cannot start with prefix " + $"{this.Prefix}" + " or end with suffix " + $"{this.Suffix}";
            string text = (value ?? string.Empty).ToString();
            // The text is rejected if it starts with the prefix. An empty prefix never rejects, so
            // only the suffix check remains.
            if (this.IsNullOrEmptyPrefix || !this.StartsWithPrefix(text, this.Prefix))
            {
                // This is reached only when the prefix test passed. The value is accepted only if
                // it also does not end with the suffix.
                if (this.IsNullOrEmptySuffix || !this.EndsWithSuffix(text, this.Suffix))
                {
                    return new ValidationResult(true, null);
                }
            }

          return new ValidationResult(false, this.errorMessage);
        }
    }
}
