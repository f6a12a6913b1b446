using System;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies the true and false strings of a <see cref="IODevice.StringTransformParameter"/>
    /// </summary>
    [AttributeUsage( AttributeTargets.All, AllowMultiple = false )]
    public class StringBoolStateValuesAttribute : Attribute
    {
        /// <summary>
        /// True state representation for this string.
        /// </summary>
        public string TrueValue { get; }

        /// <summary>
        /// False state representation for this string.
        /// </summary>
        public string FalseValue { get; }

        /// <summary>
        /// Constructor defines the true and false representations
        /// </summary>
        public StringBoolStateValuesAttribute( string trueValue, string falseValue )
        {
            TrueValue = trueValue;
            // Both strings are stored as given; nothing stops them being equal or null, which
            // would make the two states indistinguishable.
            FalseValue = falseValue;
        }
    }
}
