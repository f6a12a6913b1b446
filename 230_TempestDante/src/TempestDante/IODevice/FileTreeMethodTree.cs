/*
 * Immutable pair of a signal-level parameter and a slot number with value equality.
 * NetworkLoaderMethodTree.AssignSlots builds one pair for each meter-slot parameter and reads both
 * members back to request the set.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class FileTreeMethodTree<T0, T1>
    {
        public T0 signalLevelParameter { get; }
        public T1 slotNumber { get; }

        public FileTreeMethodTree(T0 signalLevelParameter, T1 slotNumber)
        {
            this.signalLevelParameter = signalLevelParameter;
            this.slotNumber = slotNumber;
        }

        public override bool Equals(object value)
        {
            return value is FileTreeMethodTree<T0, T1> t &&
                   EqualityComparer<T0>.Default.Equals(signalLevelParameter, t.signalLevelParameter) &&
                   EqualityComparer<T1>.Default.Equals(slotNumber, t.slotNumber);
        }

        public override int GetHashCode()
        {
            // The hash is a seed multiplied by a constant, plus the first member's hash, times the
            // constant again, plus the second member's hash. A null member adds 0 through the
            // default comparer.
            return ((unchecked(-936846134 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(signalLevelParameter)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(slotNumber);
        }

        public override string ToString()
        {
            return string.Format("{{ signalLevelParameter = {0}, slotNumber = {1} }}", signalLevelParameter?.ToString(), slotNumber?.ToString());
        }
    }
}
