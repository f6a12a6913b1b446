using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// Inherited class for editor validation
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposable", Justification = "<Pending>")]
    internal class ActionConverterEditorSerializer : ValidationRule
    {
        /// <summary>
        /// Model error message for Text field editor, this value is not Localizable hence direct assignment is available
        /// </summary>
        private const string ErrorMsg = "String exceeded expected length of ";

        /// <summary>
        /// The maximum number of characters
        /// </summary>
        private int maxChars;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionConverterEditorSerializer"/> class.
        /// </summary>
        public ActionConverterEditorSerializer()
        {
        }

        /// <summary>
        /// Gets or sets the maximum number of characters.
        /// </summary>
        public int MaxChars
        {
            get
            {
                return this.maxChars;
            }

            set
            {
                // No range check is made here; zero allows only empty text and any negative value
                // rejects all input.
                this.maxChars = value;
            }
        }

        /// <summary>
        /// Performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="ValidationResult" /> object.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value is checked as empty text, so it always passes when MaxChars is zero or
            // more. The length counts UTF-16 code units, not visible characters.
            if (IsWithinLength((value ?? string.Empty).ToString(), this.MaxChars))
            {
                return new ValidationResult(true, null);
            }

            // The limit is appended straight after the message text, so MaxChars 32 gives "String
            // exceeded expected length of 32".
            return new ValidationResult(false, $"{ErrorMsg}{this.MaxChars}");
        }

        /// <summary>
        /// Checks whether the text fits within the maximum length.
        /// </summary>
        /// <param name="text">
        /// The text to check.
        /// </param>
        /// <param name="maxLength">
        /// The maximum number of characters.
        /// </param>
        /// <returns>
        /// the tested bool value
        /// </returns>
        private static bool IsWithinLength(string text, int maxLength)
        {
            // The bound is inclusive: with a limit of 5, "abcde" passes and "abcdef" fails. A
            // negative limit rejects every value, even empty text.
            return text.Length <= maxLength;
        }
    }
}
