/*
 * Keeps two values of any types as a read-only pair with content-based equality. The constructor
 * stores them and vm and n return them. ToString, Equals and GetHashCode work from the same two
 * fields, so equal pairs hash alike.
 */
using System;
using System.Diagnostics;

namespace ViewModel
{

    /// <summary>
    /// Class for the PluginTypeStubLoader.
    /// </summary>
    internal sealed class PluginTypeStubLoader<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 urlList;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 cancelInitialized;

        /// <summary>
        /// Marked DebuggerHidden, so the debugger steps over this constructor rather than into it.
        /// </summary>
        [DebuggerHidden]
        public PluginTypeStubLoader(T0 urlList, T1 cancelInitialized)
        {
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
        }
        public T0 vm
        {
            get
            {
                return this.urlList;
            }
        }
        public T1 n
        {
            get
            {
                return this.cancelInitialized;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            // Values print in field order, vm first, then n.
            return "{ vm = "+ this.urlList +", n = "+ this.cancelInitialized +" }";
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var tempCast = value as PluginTypeStubLoader<T0, T1>;
            // Equality stays symmetric because the class is sealed, so no subclass can add fields
            // that one side ignores.
            return tempCast != null
                    && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.urlList, tempCast.urlList)
                    && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.cancelInitialized, tempCast.cancelInitialized);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Only the seed differs from the other pair classes, so identical values in two pair
            // types still hash differently.
            var hashCode = 417627815;
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.urlList);
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.cancelInitialized);
            return hashCode;
        }
    }
}
