/*
 * Holds an immutable pair of values of two generic types and gives it value semantics. Two
 * instances are equal when both fields are equal under the default comparers of their types, and
 * the hash mixes both fields. ToString prints both, and the pair is read through component and
 * formatLabel.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.ConsoleIO
{
    internal sealed class ReferenceContext<TComponentType, TStyleType>
    {
        private readonly TComponentType captionID;
        private readonly TStyleType firstAddress;

        public ReferenceContext(TComponentType captionID, TStyleType firstAddress)
        {
            this.captionID = captionID;
            this.firstAddress = firstAddress;
        }

        public TComponentType component { get { return captionID; } }

        public TStyleType formatLabel { get { return firstAddress; } }

        /// <summary>
        /// Returns false for null and for any other type, including this class with other type
        /// arguments; null fields compare equal to null.
        /// </summary>
        public override Boolean Equals(Object value)
        {
            return value is ReferenceContext<TComponentType, TStyleType> &&
                   EqualityComparer<TComponentType>.Default.Equals(captionID, ((ReferenceContext<TComponentType, TStyleType>)value).captionID) &&
                   EqualityComparer<TStyleType>.Default.Equals(firstAddress, ((ReferenceContext<TComponentType, TStyleType>)value).firstAddress);
        }

        public override Int32 GetHashCode()
        {
            // Equal pairs always give equal hashes, because the same default comparers are used as
            // in Equals.
            return (unchecked(-1311562358 * -1521134295) + EqualityComparer<TComponentType>.Default.GetHashCode(captionID)) * -1521134295 + EqualityComparer<TStyleType>.Default.GetHashCode(firstAddress);
        }

        public override String ToString()
        {
            return String.Format("{{ component = {0}, formatLabel = {1} }}", captionID, firstAddress);
        }
    }
}
