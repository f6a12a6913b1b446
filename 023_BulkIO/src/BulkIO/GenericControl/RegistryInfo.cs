/*
 * An immutable generic pair of a port and a name with value semantics: two instances are equal
 * when both components compare equal under the default equality comparer, the hash code combines
 * both components, and ToString renders both fields.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl
{
    /// <summary>
    /// Pairs a port with a name.
    /// </summary>
    internal sealed class RegistryInfo<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 portValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 nameValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryInfo{T0, T1}"/> class.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="name">The name.</param>
        [System.Diagnostics.DebuggerHidden]
        public RegistryInfo(T0 port, T1 name)
        {
            this.portValue = port;
            this.nameValue = name;
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        public T0 port
        {
            get { return portValue; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public T1 name
        {
            get { return nameValue; }
        }

        /// <inheritdoc cref="object.Equals(object)"/>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or an object of another type, including a RegistryInfo with
            // different type arguments, leaves other null and the result false.
            var other = value as RegistryInfo<T0, T1>;
            return other != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(portValue, other.portValue)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(nameValue, other.nameValue);
        }

        /// <inheritdoc cref="object.GetHashCode()"/>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Lets the multiplications wrap on overflow even when the build enables overflow
            // checking.
            unchecked
            {
                // The seed is multiplied, the port hash added, the sum multiplied again and the
                // name hash added; the default comparer gives 0 for a null component.
                return ((
                    -1629290530
                    * -1521134295)
                    + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(portValue))
                    * -1521134295
                    + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(nameValue);
            }
        }

        /// <inheritdoc cref="object.ToString()"/>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces, so port P and name N give "{ port = P, name = N
            // }"; a null field prints as empty.
            return string.Format((System.IFormatProvider)null, "{{ port = {0}, name = {1} }}", portValue?.ToString(), nameValue?.ToString());
        }
    }
}
