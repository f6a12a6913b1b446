/*
 * Bundles two values of any types into a read-only pair with value equality. The constructor fills
 * two fields and DisplayName and FnName return them. The three overrides format, compare and hash
 * from those fields alone, so two instances built from equal values are interchangeable.
 */
using System;
using System.Diagnostics;

namespace ViewModel
{

    /// <summary>
    /// Class for the PageProviderStubLoader.
    /// </summary>
    internal sealed class PageProviderStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 urlList;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 cancelInitialized;

        /// <summary>
        /// Stores the arguments as given without checks, so either may be null.
        /// </summary>
        [DebuggerHidden]
        public PageProviderStubLoader(T0 urlList, T1 cancelInitialized)
        {
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
        }
        public T0 DisplayName
        {
            get
            {
                return this.urlList;
            }
        }
        public T1 FnName
        {
            get
            {
                return this.cancelInitialized;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            // Produces text such as { DisplayName = a, FnName = b } by concatenating each value's
            // string form.
            return "{ DisplayName = "+ this.urlList +", FnName = "+ this.cancelInitialized +" }";
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Short-circuits: the second field is compared only when the cast succeeds and the
            // first fields match.
            var tempCast = value as PageProviderStubLoader<T0, T1>;
            return tempCast != null
                    && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.urlList, tempCast.urlList)
                    && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.cancelInitialized, tempCast.cancelInitialized);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The first field's hash is multiplied again at the second step, so swapping the two
            // values generally changes the result.
            var hashCode = -738755650;
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.urlList);
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.cancelInitialized);
            return hashCode;
        }
    }
}
