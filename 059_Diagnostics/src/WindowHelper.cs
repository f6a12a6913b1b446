namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections;
    using System.Linq;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Useful for printing a property of a thing.
    /// </summary>
    public sealed class WindowHelper
    {
        /// <summary>
        /// A key to associate to the property value.
        /// </summary>
        private string key;

        /// <summary>
        /// A property value.
        /// </summary>
        private object value;

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public string Name
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public object Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Extract the value as text, cut to its first line.
        /// </summary>
        internal object DisplayValue
        {
            get
            {
                object message = this.Value;

                // A null value shows as null rather than as a string.
                return message == null ? null : FirstLine(Encode(message));
            }
        }

        /// <summary>
        /// Encode as a string.
        /// </summary>
        /// <param name="message">something</param>
        /// <returns>a string</returns>
        private static string Encode(object message)
        {
            ICollection asCollection = message as ICollection;
            if (asCollection != null)
            {
                // Collections are joined with "," instead of showing the collection type's name
                // from ToString.
                return ConditionFactory.RemoveToolbox(asCollection, false, false, ",");
            }

            return message.ToString();
        }

        /// <summary>
        /// Remove excess new lines.
        /// </summary>
        /// <param name="message">something</param>
        /// <returns>something</returns>
        private static object FirstLine(string message)
        {
            string[] tokens = message.Split('\n');

            // If more than 1 token then drop the rest and append "..."
            //  else return the string as they are already tidy.
            return tokens.Length <= 1 ? message : new string(tokens[0].TakeWhile(x => x != '\n' && x != '\r').ToArray()) + "...";
        }
    }
}
