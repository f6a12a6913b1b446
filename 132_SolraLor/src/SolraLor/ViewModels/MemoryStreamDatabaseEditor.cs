/*
 * Immutable pair of an inputs value and an outputs value, compared by value, hashed from both
 * parts and printed as text.
 */
using System;
using System.Collections.Generic;

namespace SolraLor.ViewModels
{
    sealed class MemoryStreamDatabaseEditor<T0, T1>
    {
        readonly T0 first;
        readonly T1 second;

        public MemoryStreamDatabaseEditor(T0 first, T1 second)
        {
            this.first= first;
            this.second= second;
        }

        public T0 inputs => first;

        public T1 outputs => second;

        public override Boolean Equals(Object value)
        {
            // A value of another type, or of this pair with different type arguments, casts to
            // null and compares unequal.
            MemoryStreamDatabaseEditor<T0, T1> other= value as MemoryStreamDatabaseEditor<T0, T1>;
            return other is not null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        public override Int32 GetHashCode()
        {
            // unchecked lets the overflowing constant seed product compile; each part then adds
            // its default-comparer hash through a multiply-and-add step.
            return (unchecked(1876255155 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second);
        }

        public override String ToString()
        {
            // Braces are escaped by doubling, and a null part prints as empty text, e.g. "{ inputs
            // = 2, outputs =  }".
            return String.Format("{{ inputs = {0}, outputs = {1} }}", first?.ToString(), second?.ToString());
        }
    }
}
