/*
 * Holds a read-only pair made of a grp value of type T0 and a componentId value of type T1, fixed
 * at construction. Equality, hashing and text output are all derived from these two values. Two
 * separately built instances with equal components are therefore interchangeable as keys in hashed
 * collections.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class DirectoryHelperStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 grpValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 componentIdValue;

        [DebuggerHidden]
        public DirectoryHelperStubLoader(T0 grp, T1 componentId)
        {
            grpValue = grp;
            componentIdValue = componentId;
        }

        public T0 grp
        {
            get
            {
                return grpValue;
            }
        }
        public T1 componentId
        {
            get
            {
                return componentIdValue;
            }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("{ grp = ");
            builder.Append(grp);
            builder.Append(", componentId = ");
            builder.Append(componentId);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for a different type or a different T0/T1 combination, which
            // makes the result false before any component is compared.
            var variable = value as DirectoryHelperStubLoader<T0, T1>;
            return variable != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(grp, variable.grp)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(componentId, variable.componentId);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Computes (seed × -1521134295 + hash(grp)) × -1521134295 + hash(componentId). Because
            // the first hash is multiplied again, swapping the two values generally gives a
            // different result, and a null component adds 0.
            var hashCode = -1855270063;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(grp);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(componentId);
            return hashCode;
        }
    }
}
