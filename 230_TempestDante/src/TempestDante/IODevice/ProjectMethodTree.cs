/*
 * Immutable pair of channelParamIdAndParamDriver and renraTroParamIdAttribute with value equality,
 * hashing and text form, usable as a composite key.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class ProjectMethodTree<T0, T1>
    {
        public T0 channelParamIdAndParamDriver { get; }
        public T1 renraTroParamIdAttribute { get; }

        public ProjectMethodTree(T0 channelParamIdAndParamDriver, T1 renraTroParamIdAttribute)
        {
            this.channelParamIdAndParamDriver = channelParamIdAndParamDriver;
            this.renraTroParamIdAttribute = renraTroParamIdAttribute;
        }

        public override bool Equals(object value)
        {
            // Both members must match. The second comparison runs only when the first succeeds,
            // because && short-circuits.
            return value is ProjectMethodTree<T0, T1> t &&
                   EqualityComparer<T0>.Default.Equals(channelParamIdAndParamDriver, t.channelParamIdAndParamDriver) &&
                   EqualityComparer<T1>.Default.Equals(renraTroParamIdAttribute, t.renraTroParamIdAttribute);
        }

        public override int GetHashCode()
        {
            // The properties are get-only and set in the constructor, so the hash stays stable
            // while an instance sits in a hash set, provided the member values themselves do not
            // change.
            return ((unchecked(-2106197627 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(channelParamIdAndParamDriver)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(renraTroParamIdAttribute);
        }

        public override string ToString()
        {
            return string.Format("{{ channelParamIdAndParamDriver = {0}, renraTroParamIdAttribute = {1} }}", channelParamIdAndParamDriver?.ToString(), renraTroParamIdAttribute?.ToString());
        }
    }
}
