/*
 * Holds two values of any types as an immutable pair that compares by content. The constructor
 * stores both in read-only fields, and two properties expose them. ToString, Equals and
 * GetHashCode read only those fields, so pairs that compare equal also hash alike and can serve as
 * dictionary keys.
 */
using System;
using System.Diagnostics;

namespace ViewModel
{

    /// <summary>
    /// Class for the ControlDesignerStubLoader.
    /// </summary>
    internal sealed class ControlDesignerStubLoader<T0, T1>
    {
        /// <summary>
        /// Hidden from debugger windows, so the pair shows through its control and number
        /// properties instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 urlList;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 cancelInitialized;

        [DebuggerHidden]
        public ControlDesignerStubLoader(T0 urlList, T1 cancelInitialized)
        {
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
        }
        public T0 control
        {
            get
            {
                return this.urlList;
            }
        }
        public T1 number
        {
            get
            {
                return this.cancelInitialized;
            }
        }
        [DebuggerHidden]
        public override string ToString()
        {
            return "{ control = "+ this.urlList +", number = "+ this.cancelInitialized +" }";
        }
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast gives null for null, for another type, or for this class with other type
            // arguments, so each of those is unequal.
            var tempCast = value as ControlDesignerStubLoader<T0, T1>;
            return tempCast != null
                    && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.urlList, tempCast.urlList)
                    && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.cancelInitialized, tempCast.cancelInitialized);
        }
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a seed, then multiplies by a constant and adds each field's hash; a null
            // field adds 0.
            var hashCode = 755166807;
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.urlList);
            hashCode = -1521134295 * hashCode + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.cancelInitialized);
            return hashCode;
        }
    }
}
