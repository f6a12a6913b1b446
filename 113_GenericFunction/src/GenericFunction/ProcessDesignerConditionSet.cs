/*
 * An immutable pair of two values of any types, read through the left and right properties and
 * compared by value. Equals and GetHashCode both judge each part through the default equality
 * comparer for its type, so pairs with equal parts are equal and hash alike. The debugger
 * attributes hide the fields and step over these members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GenericFunctionLib
{
    sealed internal class ProcessDesignerConditionSet<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 wrapperLength;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 wrapperAvailable;

        [DebuggerHidden]
        public ProcessDesignerConditionSet(T0 wrapperLength, T1 wrapperAvailable)
        {
            this.wrapperLength = wrapperLength;
            this.wrapperAvailable = wrapperAvailable;
        }

        public T0 left
        {
            get { return wrapperLength; }
        }

        public T1 right
        {
            get { return wrapperAvailable; }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or an object of any other type leaves obj null, so Equals returns
            // false.
            var obj = value as ProcessDesignerConditionSet<T0, T1>;
            return obj != null
                && EqualityComparer<T0>.Default.Equals(left, obj.left)
                && EqualityComparer<T1>.Default.Equals(right, obj.right);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The unchecked block lets the constant product overflow without a compile error; the
            // parts are mixed in order, so swapping left and right usually changes the hash.
            return (unchecked(-674265753 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.wrapperLength)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.wrapperAvailable);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces, and a null part prints as an empty slot.
            return string.Format(null, "{{ left = {0}, right = {1} }}"
                , left != null ? left.ToString() : null, right != null ? right.ToString() : null);
        }
    }
}
