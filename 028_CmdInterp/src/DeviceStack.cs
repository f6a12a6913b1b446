/*
 * Holds two values of any types as one immutable object; equality, hashing and the text form all
 * come from both items taken together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// The two read-only properties return the constructor arguments unchanged, so an instance's
    /// hash code stays stable for its whole life.
    /// </summary>
    internal sealed class DeviceStack<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item2;

        [DebuggerHidden]
        public DeviceStack(T0 item1,T1 item2)
        {
            this.item1=item1;
            this.item2=item2;
        }

        public T0 header
        {
            get
            {
                return this.item1;
            }
        }

        public T1 valueStrings
        {
            get
            {
                return this.item2;
            }
        }
        
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Any other object type, including the three-value tuple, fails the cast and compares
            // unequal; otherwise both items must match under their default comparers.
            var tuple=value as DeviceStack<T0, T1>;
            return
                tuple!=null&&
                EqualityComparer<T0>.Default.Equals(item1,tuple.item1)&&
                EqualityComparer<T1>.Default.Equals(item2,tuple.item2);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Folds the second item's hash onto the seeded first one; unchecked keeps the
            // arithmetic wrapping silently when the products overflow.
            return
                unchecked((1713651506*-1521134295+
                EqualityComparer<T0>.Default.GetHashCode(item1))*-1521134295+
                EqualityComparer<T1>.Default.GetHashCode(item2));
        }
        
        [DebuggerHidden]
        public override string ToString()
        {
            // A null item prints as empty text, for example "{ header = a, valueStrings =  }".
            return string.Format(null,"{{ header = {0}, valueStrings = {1} }}",this.item1?.ToString(),this.item2?.ToString());
        }
    }
}
