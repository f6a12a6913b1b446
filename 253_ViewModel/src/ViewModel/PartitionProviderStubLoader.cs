/*
 * Wraps two values of any types in an immutable pair compared by content. The values are set once
 * by the constructor and read through redunancyRank and cardNumber. Text, equality and hash code
 * all derive from those two fields.
 */
using System;
using System.Diagnostics;

namespace ViewModel
{

    /// <summary>
    /// Class for the PartitionProviderStubLoader.
    /// </summary>
    internal sealed class PartitionProviderStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 urlList;

        /// <summary>
        /// Like the first field, hidden from debugger displays; it backs cardNumber.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 cancelInitialized;

        [DebuggerHidden]
        public PartitionProviderStubLoader(T0 urlList, T1 cancelInitialized)
        {
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
        }
        /// <summary>
        /// Reads the urlList field despite the different name; with no setters, the value never
        /// changes after construction.
        /// </summary>
        public T0 redunancyRank
        {
            get
            {
                return this.urlList;
            }
        }
        public T1 cardNumber
        {
            get
            {
                return this.cancelInitialized;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            return "{ redunancyRank = "+ this.urlList +", cardNumber = "+ this.cancelInitialized +" }";
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var tempCast = value as PartitionProviderStubLoader<T0, T1>;
            // For example, pairs (1, 2) and (1, 2) are equal, while (1, 2) and (1, 3) fail on the
            // second comparison.
            return tempCast != null
                    && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.urlList, tempCast.urlList)
                    && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.cancelInitialized, tempCast.cancelInitialized);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Overflow wraps in the default unchecked context, so the result can be any int,
            // negative included.
            var hashCode = -1692612188;
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.urlList);
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.cancelInitialized);
            return hashCode;
        }
    }
}
