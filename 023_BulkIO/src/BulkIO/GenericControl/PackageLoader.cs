using System;
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Extensions;

namespace BulkIO.GenericControl
{
    /// <summary>
    /// Contains a range of ports and a name.
    /// </summary>
    internal sealed class PackageLoader<T0, T1>
    {
        /// <summary>
        /// Hidden from the debugger in favour of the read-only properties.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 portRangeValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 newNameValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageLoader{T0, T1}"/> class.
        /// </summary>
        /// <param name="portRange">The range of ports.</param>
        /// <param name="newName">The name.</param>
        [System.Diagnostics.DebuggerHidden]
        public PackageLoader(T0 portRange, T1 newName)
        {
            this.portRangeValue = portRange;
            this.newNameValue = newName;
        }

        /// <summary>
        /// Gets the range of ports.
        /// </summary>
        public T0 portRange
        {
            get { return portRangeValue; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public T1 newName
        {
            get { return newNameValue; }
        }

        /// <inheritdoc cref="object.Equals(object)"/>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // Equality holds only for the same closed generic type with both the range and the
            // name equal by their default comparers.
            var other = value as PackageLoader<T0, T1>;
            return other != null
                && EqualityComparer<T0>.Default.Equals(portRangeValue, other.portRangeValue)
                && EqualityComparer<T1>.Default.Equals(newNameValue, other.newNameValue);
        }

        /// <inheritdoc cref="object.GetHashCode()"/>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            unchecked
            {
                // Same hash scheme as RegistryInfo but with its own seed; both parts are mixed
                // unchecked so arithmetic overflow wraps silently.
                return ((
                    -617921513
                    * -1521134295)
                    + EqualityComparer<T0>.Default.GetHashCode(portRangeValue))
                    * -1521134295
                    + EqualityComparer<T1>.Default.GetHashCode(newNameValue);
            }
        }

        /// <inheritdoc cref="object.ToString()"/>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Null members print as empty text instead of throwing.
            return string.Format((IFormatProvider)null, "{{ portRange = {0}, newName = {1} }}", portRangeValue?.ToString(), newNameValue?.ToString());
        }
    }
}
