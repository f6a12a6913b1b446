/*
 * Holds three values of any types as one immutable object, with value-based equality, a matching
 * hash code and a readable text form; the three read-only properties return the values passed to
 * the constructor, in the same order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Instances never change after construction, so equal instances keep equal hash codes and can
    /// serve as dictionary keys.
    /// </summary>
    internal sealed class DeploymentEventArgs<T0, T1, T2>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 item1;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 item2;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 item3;

        [DebuggerHidden]
        public DeploymentEventArgs(T0 item1,T1 item2,T2 item3)
        {
            this.item1=item1;
            this.item2=item2;
            this.item3=item3;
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

        public T2 width
        {
            get
            {
                return this.item3;
            }
        }
        
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var tuple=value as DeploymentEventArgs<T0, T1, T2>;
            // Gives false for null or for any object not of this exact closed generic type, then
            // compares the items pairwise with each type's default comparer, so two null items
            // count as equal.
            return
                tuple!=null&&
                EqualityComparer<T0>.Default.Equals(item1,tuple.item1)&&
                EqualityComparer<T1>.Default.Equals(item2,tuple.item2)&&
                EqualityComparer<T2>.Default.Equals(item3,tuple.item3);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed and folds in each item's hash in order, so swapping two
            // items usually changes the result; unchecked lets the multiplications wrap instead of
            // throwing on overflow.
            return
                unchecked(((1762513860*-1521134295+
                EqualityComparer<T0>.Default.GetHashCode(item1))*-1521134295+
                EqualityComparer<T1>.Default.GetHashCode(item2))*-1521134295+
                EqualityComparer<T2>.Default.GetHashCode(item3));
        }
        
        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces print literal braces, and a null item shows as empty text because
            // the null-conditional call yields null.
            return string.Format(null,"{{ header = {0}, valueStrings = {1}, width = {2} }}",this.item1?.ToString(),this.item2?.ToString(),this.item3?.ToString());
        }
    }
}
