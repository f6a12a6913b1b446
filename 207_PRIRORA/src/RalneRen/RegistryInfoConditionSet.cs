/*
 * An immutable pair exposed as b1 and b2, with value equality and hashing through the default
 * comparers for each type, so two instances holding equal values count as the same key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.RalneRen
{
    internal sealed class RegistryInfoConditionSet<TB1, TB2>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TB1 typeData;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TB2 canMake;

        [DebuggerHidden]
        public RegistryInfoConditionSet(TB1 typeData, TB2 canMake)
        {
            this.typeData = typeData;
            this.canMake = canMake;
        }

        public TB1 b1
        {
            get { return typeData; }
        }

        public TB2 b2
        {
            get { return canMake; }
        }

        [DebuggerHidden]
        public override bool Equals(object o)
        {
            // Null, other types and other type arguments fail the cast and compare unequal.
            // Otherwise both fields must match, and the second is checked only if the first is
            // equal.
            var other = o as RegistryInfoConditionSet<TB1, TB2>;
            return
                other != null &&
                EqualityComparer<TB1>.Default.Equals(typeData, other.typeData) &&
                EqualityComparer<TB2>.Default.Equals(canMake, other.canMake);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Both hashes are folded into a fixed seed in field order, keeping the hash consistent
            // with Equals.
            return (unchecked(332923711 * -1521134295) + EqualityComparer<TB1>.Default.GetHashCode(typeData)) * -1521134295 + EqualityComparer<TB2>.Default.GetHashCode(canMake);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null field prints as empty, for example "{ b1 = x, b2 = }".
            return string.Format(
                null,
                "{{ b1 = {0}, b2 = {1} }}",
                this.typeData == null ? null : this.typeData.ToString(),
                this.canMake == null ? null : this.canMake.ToString());
        }
    }
}
