/*
 * An immutable triple of typeData, canMake and numBlocks values with value semantics. Equals
 * requires all three fields to match under the default comparers for their types. GetHashCode
 * folds the same three fields in the same order, so equal triples always share a hash and can be
 * used as dictionary or set keys. ToString lists the three fields by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.RalneRen;

namespace PRIRORA.RalneRen
{
    internal sealed class ServerLoaderConditionSet<TTypeData, TCanMake, TNumBlocks>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TTypeData typeDataValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TCanMake canMakeValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TNumBlocks numBlocksValue;

        [DebuggerHidden]
        public ServerLoaderConditionSet(TTypeData typeData, TCanMake canMake, TNumBlocks numBlocks)
        {
            this.typeDataValue = typeData;
            this.canMakeValue = canMake;
            this.numBlocksValue = numBlocks;
        }

        /// <summary>
        /// The public properties only expose the fields set in the constructor; nothing changes
        /// them afterwards, so a stored key keeps its hash.
        /// </summary>
        public TTypeData typeData
        {
            get { return typeDataValue; }
        }

        public TCanMake canMake
        {
            get { return canMakeValue; }
        }

        public TNumBlocks numBlocks
        {
            get { return numBlocksValue; }
        }

        [DebuggerHidden]
        public override bool Equals(object o)
        {
            // The cast rejects null and every other type. The comparisons stop at the first field
            // that differs, checking typeData, then canMake, then numBlocks.
            var other = o as ServerLoaderConditionSet<TTypeData, TCanMake, TNumBlocks>;
            return
                other != null &&
                EqualityComparer<TTypeData>.Default.Equals(typeDataValue, other.typeDataValue) &&
                EqualityComparer<TCanMake>.Default.Equals(canMakeValue, other.canMakeValue) &&
                EqualityComparer<TNumBlocks>.Default.Equals(numBlocksValue, other.numBlocksValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each field's hash is added after multiplying the running value, so the same values
            // in a different field order usually give a different hash.
            return ((unchecked(-115141738 * -1521134295) + EqualityComparer<TTypeData>.Default.GetHashCode(typeDataValue)) * -1521134295 + EqualityComparer<TCanMake>.Default.GetHashCode(canMakeValue)) * -1521134295 + EqualityComparer<TNumBlocks>.Default.GetHashCode(numBlocksValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Fields print with their own ToString, and null ones print as empty, for example "{
            // typeData = a, canMake = True, numBlocks = 4 }".
            return string.Format(
                null,
                "{{ typeData = {0}, canMake = {1}, numBlocks = {2} }}",
                this.typeDataValue == null ? null : this.typeDataValue.ToString(),
                this.canMakeValue == null ? null : this.canMakeValue.ToString(),
                this.numBlocksValue == null ? null : this.numBlocksValue.ToString());
        }
    }
}
