using System;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies the string format type to use in determining display/textbox validation patterns. Defaults to Text if not specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class StringFormatSpecifierAttribute : Attribute
    {
        private readonly StringFormatSpecifier m_formatSpecifier;

        /// <summary>
        /// Create a new instance for a specific format type.
        /// </summary>
        /// <param name="formatSpecifier">Format Type.</param>
        public StringFormatSpecifierAttribute(StringFormatSpecifier formatSpecifier)
        {
            // Stored without validation; when the attribute is absent the summary says Text is
            // assumed, which is applied by whoever reads it.
            m_formatSpecifier = formatSpecifier;
        }

        /// <summary>
        /// Get the str8ing format specifier for this parameter
        /// </summary>
        public StringFormatSpecifier FormatSpecifier
        {
            get
            {
                // Returns the specifier exactly as passed to the constructor.
                return m_formatSpecifier;
            }
        }
    }
}
