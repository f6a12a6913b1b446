/*
 * Immutable two-member record holding transparentIdentifier2 and paramVersionActionHistory side by
 * side, with member-wise equality, hashing and a readable text form.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class LineLayoutMethodTree<T0, T1>
    {
        public T0 transparentIdentifier2 { get; }
        public T1 paramVersionActionHistory { get; }

        public LineLayoutMethodTree(T0 transparentIdentifier2, T1 paramVersionActionHistory)
        {
            this.transparentIdentifier2 = transparentIdentifier2;
            this.paramVersionActionHistory = paramVersionActionHistory;
        }

        public override bool Equals(object value)
        {
            // Equality needs both members to match under EqualityComparer<T>.Default, so for
            // reference types without an Equals override it comes down to reference identity.
            return value is LineLayoutMethodTree<T0, T1> t &&
                   EqualityComparer<T0>.Default.Equals(transparentIdentifier2, t.transparentIdentifier2) &&
                   EqualityComparer<T1>.Default.Equals(paramVersionActionHistory, t.paramVersionActionHistory);
        }

        public override int GetHashCode()
        {
            return ((unchecked(-1413259768 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(transparentIdentifier2)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(paramVersionActionHistory);
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, and a null member prints as an empty string
            // because string.Format renders null arguments as empty. The first label is the
            // literal text shown in the output, not the property name.
            return string.Format("{{ <>h__TransparentIdentifier2 = {0}, paramVersionActionHistory = {1} }}", transparentIdentifier2?.ToString(), paramVersionActionHistory?.ToString());
        }
    }
}
