/*
 * Immutable pair of grp and componentId with member-wise equality, hashing and text form, so equal
 * pairs land in the same hash bucket and compare equal.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class PluginAttributeMethodTree<T0, T1>
    {
        public T0 grp { get; }
        public T1 componentId { get; }

        public PluginAttributeMethodTree(T0 grp, T1 componentId)
        {
            this.grp = grp;
            this.componentId = componentId;
        }

        public override bool Equals(object value)
        {
            // The type pattern rejects null and objects of other types before any member is
            // compared.
            return value is PluginAttributeMethodTree<T0, T1> t &&
                   EqualityComparer<T0>.Default.Equals(grp, t.grp) &&
                   EqualityComparer<T1>.Default.Equals(componentId, t.componentId);
        }

        public override int GetHashCode()
        {
            // A null member adds 0, so a pair with both members null hashes to the seed multiplied
            // through alone.
            return ((unchecked(992558743 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(grp)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(componentId);
        }

        public override string ToString()
        {
            return string.Format("{{ grp = {0}, componentId = {1} }}", grp?.ToString(), componentId?.ToString());
        }
    }
}
