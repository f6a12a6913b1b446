using System;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies the value that a switch parameter attributed with this metadata starts with.
    /// </summary>
    public class BoolValueAttribute : Attribute
    {
        /// <summary>
        /// Create a new instance for a specific starting value.
        /// </summary>
        /// <param name="value">The value the switch starts with.</param>
        public BoolValueAttribute(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// The value the switch starts with.
        /// </summary>
        public bool Value { get; }
    }
}
