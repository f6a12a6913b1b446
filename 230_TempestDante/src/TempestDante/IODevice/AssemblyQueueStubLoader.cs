/*
 * Holds an immutable pair of values, a T0 and a T1, set once by the constructor and read back
 * through two getter-only properties. Equals, GetHashCode and ToString all work from those
 * properties. Two instances with equal components therefore compare equal and hash alike, so the
 * pair can serve as a dictionary or hash-set key or as a grouping key.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class AssemblyQueueStubLoader<T0, T1>
    {
        /// <summary>
        /// Hiding both backing fields from the debugger leaves only the two properties visible when
        /// an instance is inspected.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 transparentIdentifierValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 paramVersionActionHistoryValue;

        [DebuggerHidden]
        public AssemblyQueueStubLoader(T0 transparentIdentifier, T1 paramVersionActionHistory)
        {
            transparentIdentifierValue = transparentIdentifier;
            paramVersionActionHistoryValue = paramVersionActionHistory;
        }

        public T0 transparentIdentifier1
        {
            get
            {
                return transparentIdentifierValue;
            }
        }
        public T1 paramVersionActionHistory
        {
            get
            {
                return paramVersionActionHistoryValue;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            // The first label printed is "<>h__TransparentIdentifier1", not the property name
            // transparentIdentifier1, so the text does not match the member it shows.
            builder.Append("{ <>h__TransparentIdentifier1 = ");
            builder.Append(transparentIdentifier1);
            builder.Append(", paramVersionActionHistory = ");
            builder.Append(paramVersionActionHistory);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var variable = value as AssemblyQueueStubLoader<T0, T1>;
            // Returns false for null or for any object that is not this exact closed generic type.
            // Components compare with their default comparers, so two null components count as
            // equal.
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(transparentIdentifier1, variable.transparentIdentifier1)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(paramVersionActionHistory, variable.paramVersionActionHistory);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            var hashCode = -125931864;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(transparentIdentifier1);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(paramVersionActionHistory);
            return hashCode;
        }
    }
}
