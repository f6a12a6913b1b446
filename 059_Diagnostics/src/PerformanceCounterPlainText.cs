namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Properties which, apart from some general attributes, have a name and a value.
    /// </summary>
    public sealed class WindowInvoker
    {
        /// <summary>
        /// Gets/sets the property name.
        /// </summary>
        private string name;

        /// <summary>
        /// Gets/sets the property value.
        /// </summary>
        private object value;

        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        internal object FormatAction
        {
            get
            {
                var value = Value;
                // A null value stays null rather than becoming text.
                return value == null ? null : FirstLine(ValueToString(value));
            }
        }

        /// <summary>
        /// Gets/sets the property name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets/sets the property value.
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
        /// Gets the value as a string.
        /// </summary>
        private static string ValueToString(object value)
        {
            // Collections are joined with commas, since ToString on a collection gives only its
            // type name.
            return value is ICollection collectionOfValues
                ? StubManager.ConnectStream(collectionOfValues, false, false, ",")
                : value.ToString();
        }

        /// <summary>
        /// Gets a value (string or object) depending on whether the given string is multiline.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// Returns the value unaltered if it has no embedded carriage returns or line feeds. Otherwise returns the first line as a string.
        /// </returns>
        private static object FirstLine(string value)
        {
            // Splits on '\n' only. For "a\r\nb" the first part is "a\r". TakeWhile strips the
            // '\r', giving "a...".
            var lines = value.Split('\n');

            // Single-line text is returned unchanged. Multi-line text keeps only its first line
            // plus "...".
            return lines.Length <= 1
                ? value
                : new string(lines[0].TakeWhile(
                    c => c != '\n'
                    && c != '\r')
                    .ToArray()) + "...";
        }
    }

    /// <summary>
    /// Application_Details child menu.
    /// </summary>
    public static class BuilderScope
    {
        /// <summary>
        /// Channel all the properties of the specified type into a list ofproperties with a name and a value.
        /// </summary>
        /// <param name="type">The type.</param>
        public static IEnumerable<WindowInvoker> ProcessVector(Type type)
        {
            // Only public static properties are read. GetValue(null) runs each getter, and an
            // exception thrown by one propagates out of the enumeration.
            return from property
                   in type.GetProperties(BindingFlags.Public | BindingFlags.Static)
                   select new WindowInvoker { Name = property.Name, Value = property.GetValue(null) };
        }

        /// <summary>
        /// Takes a collection of properties and expresses them as a test table.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A text table.</returns>
        public static string ConnectStream(IEnumerable<WindowInvoker> data)
        {
            var columns = new[]
            {
                new ResourceLoader<WindowInvoker>("name", counter => counter.Name),
                new ResourceLoader<WindowInvoker>("value", counter => counter.FormatAction)
            };

            // The table is disposed once the text has been produced. The returned string does not
            // depend on it.
            using (var table = new SolutionHelper<WindowInvoker>(columns))
            {
                return table.ResolveCommand(data, false);
            }
        }
    }
}
