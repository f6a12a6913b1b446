/*
 * Stores two values, a T0 under transparentIdentifier0 and a T1 under paramDrivers, as an
 * immutable pair with value-based equality. The constructor is the only place the readonly fields
 * are assigned, so an instance never changes after creation. Equals and GetHashCode read the same
 * two properties, which keeps them consistent: instances that compare equal also produce the same
 * hash.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class DirectoryTableStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 transparentIdentifierValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 paramDriversValue;

        [DebuggerHidden]
        public DirectoryTableStubLoader(T0 transparentIdentifier, T1 paramDrivers)
        {
            transparentIdentifierValue = transparentIdentifier;
            paramDriversValue = paramDrivers;
        }

        public T0 transparentIdentifier0
        {
            get
            {
                return transparentIdentifierValue;
            }
        }
        public T1 paramDrivers
        {
            get
            {
                return paramDriversValue;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            // The printed label is "<>h__TransparentIdentifier0" rather than the property name
            // transparentIdentifier0.
            builder.Append("{ <>h__TransparentIdentifier0 = ");
            builder.Append(transparentIdentifier0);
            builder.Append(", paramDrivers = ");
            builder.Append(paramDrivers);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument, or an instance of another generic instantiation, makes this false
            // without throwing.
            var variable = value as DirectoryTableStubLoader<T0, T1>;
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(transparentIdentifier0, variable.transparentIdentifier0)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(paramDrivers, variable.paramDrivers);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Under C#'s default unchecked context the multiplications wrap around the int range
            // instead of throwing. For example, if both components hash to 0, the result is just
            // the seed times -1521134295 twice, truncated to 32 bits.
            var hashCode = -782980573;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(transparentIdentifier0);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(paramDrivers);
            return hashCode;
        }
    }
}
