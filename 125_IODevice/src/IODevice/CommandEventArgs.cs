using System;
using PRIRORA.Severity;

namespace PRIRORA.IODevice {
    /// <summary>
    /// Holds the text shown as the accepted values of every boolean parameter.
    /// </summary>
    public static class CommandEventArgs {
        public static string childHandler = "\"True\", \"False\"";
    }
    /// <summary>
    /// device parameter with a boolean formatted value
    /// </summary>
    /// <typeparam name="TNative">
    /// type of the native value</typeparam>
    public abstract class AssistantList<TNative> : ResourceInfo<TNative, bool> {
 
        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantList{TNative}"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        protected AssistantList(RegistrySet host) : base(host) {}
 
        /// <summary>
        /// compares two values
        /// </summary>
        /// <param name="first"> The first value</param>
        /// <param name="second">
        /// The second value</param>
        /// <returns>
        /// true if both values are equal</returns>
        protected sealed override bool ReducePartition(bool first, bool second) {
            return first == second;
        }
 
        /// <summary>
        /// parses a boolean text and requests it as the new value
        /// </summary>
        /// <param name="text"> The text to parse</param>
        /// <returns></returns>
        protected internal sealed override bool PrintSelection(string text) {
            bool value;
            // TryParse accepts "True" or "False" in any case with surrounding spaces; other text
            // is refused before any request is made.
            return Boolean.TryParse(text, out value) && RequestSet(value);
        }
 
        /// <summary>
        /// describes the accepted values
        /// </summary>
        public sealed override string PrintAspect {
            get { return CommandEventArgs.childHandler; }
        }
    }
}
