/*
 * Keeps a signalLevelParameter of type T0 and a slotNumber of type T1 together as one immutable
 * value. Both fields are readonly and assigned only in the constructor, and the two properties
 * expose them. Equality and hashing compare the two components by value, so rebuilding a pair from
 * the same inputs yields an object that matches the original in hashed collections.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class MemoryResolverStubLoader<T0, T1>
    {
        /// <summary>
        /// Marking the fields as never browsable keeps the debugger from showing each value twice,
        /// once as a field and once as its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 signalLevelParameterValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 slotNumberValue;

        [DebuggerHidden]
        public MemoryResolverStubLoader(T0 signalLevelParameter, T1 slotNumber)
        {
            signalLevelParameterValue = signalLevelParameter;
            slotNumberValue = slotNumber;
        }

        public T0 signalLevelParameter
        {
            get
            {
                return signalLevelParameterValue;
            }
        }
        public T1 slotNumber
        {
            get
            {
                return slotNumberValue;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("{ signalLevelParameter = ");
            builder.Append(signalLevelParameter);
            builder.Append(", slotNumber = ");
            builder.Append(slotNumber);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Both components must match for the result to be true. The second comparison is
            // skipped once the first fails, because && short-circuits.
            var variable = value as MemoryResolverStubLoader<T0, T1>;
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(signalLevelParameter, variable.signalLevelParameter)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(slotNumber, variable.slotNumber);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // For a pair whose two components both hash to 0, the value is the seed multiplied
            // twice by -1521134295 and wrapped to 32 bits. Different seeds in similar pair types
            // keep otherwise identical inputs from hashing alike.
            var hashCode = 1569696215;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(signalLevelParameter);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(slotNumber);
            return hashCode;
        }
    }
}
