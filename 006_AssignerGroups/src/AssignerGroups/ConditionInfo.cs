/*
 * An immutable pair of a control id and a function id, compared by value: Equals, GetHashCode and
 * ToString all work from the two readonly fields the constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.AssignerGroups
{
    internal sealed class ConditionInfo<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 controlIdValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 functionIdValue;

        [DebuggerHidden]
        public ConditionInfo(T0 controlId, T1 functionId)
        {
            this.controlIdValue = controlId;
            this.functionIdValue = functionId;
        }

        public T0 controlId
        {
            get
            {
                return controlIdValue;
            }
        }

        public T1 functionId
        {
            get
            {
                return functionIdValue;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            ConditionInfo<T0, T1> e = value as ConditionInfo<T0, T1>;
            // Null or an object of another type yields false; otherwise both ids must match under
            // their types' default equality comparers.
            return e != null && EqualityComparer<T0>.Default.Equals(controlIdValue, e.controlIdValue) && EqualityComparer<T1>.Default.Equals(functionIdValue, e.functionIdValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash mixes a fixed seed with the controlId hash and then the functionId hash,
            // multiplying between steps, so equal pairs always hash alike.
            return (unchecked(529302619 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(controlIdValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(functionIdValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null id is passed as a null argument and shows as empty text between the literal
            // braces.
            return string.Format(null, "{{ controlId = {0}, functionId = {1} }}", new object[] { controlIdValue?.ToString(), functionIdValue?.ToString() });
        }
    }
}
