/*
 * Holds an immutable pair of values of two generic types and gives it value semantics. Two
 * instances are equal when both fields are equal under the default comparers of their types, and
 * the hash mixes both fields. ToString prints both, and the pair is read through DestString and
 * ParameterControlProvider.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.ConsoleIO
{
    internal sealed class FormDesigner<TPropertyType, TStorage>
    {
        private readonly TPropertyType captionID;
        private readonly TStorage firstAddress;

        public FormDesigner(TPropertyType captionID, TStorage firstAddress)
        {
            this.captionID = captionID;
            this.firstAddress = firstAddress;
        }

        public TPropertyType DestString { get { return captionID; } }

        public TStorage ParameterControlProvider { get { return firstAddress; } }

        /// <summary>
        /// Returns false for null and for any other type, including this class with other type
        /// arguments; null fields compare equal to null.
        /// </summary>
        public override Boolean Equals(Object value)
        {
            return value is FormDesigner<TPropertyType, TStorage> &&
                   EqualityComparer<TPropertyType>.Default.Equals(captionID, ((FormDesigner<TPropertyType, TStorage>)value).captionID) &&
                   EqualityComparer<TStorage>.Default.Equals(firstAddress, ((FormDesigner<TPropertyType, TStorage>)value).firstAddress);
        }

        public override Int32 GetHashCode()
        {
            // Equal pairs always give equal hashes, because the same default comparers are used as
            // in Equals.
            return (unchecked(-746894062 * -1521134295) + EqualityComparer<TPropertyType>.Default.GetHashCode(captionID)) * -1521134295 + EqualityComparer<TStorage>.Default.GetHashCode(firstAddress);
        }

        public override String ToString()
        {
            return String.Format("{{ DestString = {0}, ParameterControlProvider = {1} }}", captionID, firstAddress);
        }
    }
}
