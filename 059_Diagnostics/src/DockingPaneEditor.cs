namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides a type with a name and a value.
    /// </summary>
    public sealed class DockingPaneEditor
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets a friendly, single-line version of the value.
        /// </summary>
        internal object PublishProject
        {
            // Null stays null rather than becoming an empty string, so the table can tell them
            // apart.
            get
            {
                object current = this.Value;
                if (current == null)
                {
                    return null;
                }

                return FirstLine(ToDisplayString(current));
            }
        }

        #endregion

        #region Methods

        private static string ToDisplayString(object value)
        {
            // Collections are joined with commas instead of using ToString, which gives only the
            // type name.
            var collection = value as ICollection;
            if (collection != null)
            {
                return Utils.WindowSerializer.CleanEditor(collection, false, false, ",");
            }

            return value.ToString();
        }

        /// <summary>
        /// Multi-line text keeps only its first line plus "...": "a\r\nb" becomes "a...".
        /// Single-line text is returned unchanged.
        /// </summary>
        private static object FirstLine(string text)
        {
            var lines = text.Split('\n');
            if (lines.Length <= 1)
            {
                return text;
            }

            return
                new string(
                    lines[0].TakeWhile(c => c != '\n' && c != '\r').ToArray())
                + "...";
        }

        #endregion
    }
}
