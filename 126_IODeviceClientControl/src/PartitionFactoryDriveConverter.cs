/*
 * Immutable pair of a token and a reason value with value semantics: Equals and GetHashCode both
 * use each field's default equality comparer, and ToString prints the fields under the property
 * names. An attribute that takes a string and discards it is declared alongside.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.IODevice.ClientControl
{
    internal sealed class PartitionFactoryDriveConverter<TToken, TReason>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TToken nameToken;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TReason reasonCount;

        [DebuggerHidden]
        public PartitionFactoryDriveConverter(TToken nameToken, TReason reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public TToken classification
        {
             get
             {
                 return nameToken;
             }
        }

        public TReason handler
        {
             get
             {
                 return reasonCount;
             }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as PartitionFactoryDriveConverter<TToken, TReason>;
            // Null, or any other type including another generic instantiation, is unequal.
            return other != null
                && EqualityComparer<TToken>.Default.Equals(nameToken, other.nameToken)
                && EqualityComparer<TReason>.Default.Equals(reasonCount, other.reasonCount);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is a constant product; adding then multiplying per field makes field order
            // matter.
            var hash = unchecked(-1509531970 * -1521134295);
            hash = unchecked((hash + EqualityComparer<TToken>.Default.GetHashCode(nameToken)) * -1521134295);
            return unchecked(hash + EqualityComparer<TReason>.Default.GetHashCode(reasonCount));
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Null fields print as empty text; the doubled braces emit literal braces.
            return string.Format((IFormatProvider)null, "{{ classification = {0}, handler = {1} }}",
                nameToken?.ToString(), reasonCount?.ToString());
        }
    }

    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
