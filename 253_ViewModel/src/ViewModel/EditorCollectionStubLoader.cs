/*
 * Pairs two values of arbitrary types into an immutable object compared by content. Both values
 * are fixed at construction and read back through the s and io properties. The formatting,
 * equality and hashing overrides reuse the same fields, which keeps Equals and GetHashCode
 * consistent for hashed collections.
 */
using System;
using System.Diagnostics;

namespace ViewModel
{

    /// <summary>
    /// Class for the EditorCollectionStubLoader.
    /// </summary>
    internal sealed class EditorCollectionStubLoader<T0, T1>
    {
        /// <summary>
        /// Kept out of the debugger's variable view; inspection goes through s and io.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 urlList;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 cancelInitialized;

        [DebuggerHidden]
        public EditorCollectionStubLoader(T0 urlList, T1 cancelInitialized)
        {
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
        }
        public T0 s
        {
            get
            {
                return this.urlList;
            }
        }
        public T1 io
        {
            get
            {
                return this.cancelInitialized;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            return "{ s = "+ this.urlList +", io = "+ this.cancelInitialized +" }";
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Requires the exact same closed generic type, then compares each field with its
            // type's default equality comparer, which also copes with null.
            var tempCast = value as EditorCollectionStubLoader<T0, T1>;
            return tempCast != null
                    && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.urlList, tempCast.urlList)
                    && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.cancelInitialized, tempCast.cancelInitialized);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed differs from the sibling pair classes; each step computes hash *
            // -1521134295 + field hash.
            var hashCode = 1481231096;
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.urlList);
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.cancelInitialized);
            return hashCode;
        }
    }
}
