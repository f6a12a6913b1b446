/*
 * An immutable pair of a control-group value and a function-group value, with value equality. Two
 * tokens built from equal parts compare equal and hash alike, so they can act as dictionary or set
 * keys. Equals, GetHashCode and ToString only read the two readonly fields, which the constructor
 * sets once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.AssignerGroups
{
    internal sealed class BitmapToken<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 containedControlGroupValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 containedFunctionGroupValue;

        [DebuggerHidden]
        public BitmapToken(T0 containedControlGroup, T1 containedFunctionGroup)
        {
            this.containedControlGroupValue = containedControlGroup;
            this.containedFunctionGroupValue = containedFunctionGroup;
        }

        public T0 containedControlGroup
        {
            get
            {
                return containedControlGroupValue;
            }
        }

        public T1 containedFunctionGroup
        {
            get
            {
                return containedFunctionGroupValue;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast gives null for a null argument or any other type, and either returns
            // false; otherwise each field is compared with its type's default comparer, which also
            // treats two nulls as equal.
            BitmapToken<T0, T1> e = value as BitmapToken<T0, T1>;
            return e != null && EqualityComparer<T0>.Default.Equals(containedControlGroupValue, e.containedControlGroupValue) && EqualityComparer<T1>.Default.Equals(containedFunctionGroupValue, e.containedFunctionGroupValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The hash starts from a fixed seed, then mixes in the control-group hash and then the
            // function-group hash, so the order of the fields affects the result.
            return (unchecked(-1265860483 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(containedControlGroupValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(containedFunctionGroupValue);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // A null field becomes a null argument, which string.Format renders as empty text; the
            // doubled braces print as literal braces.
            return string.Format(null, "{{ containedControlGroup = {0}, containedFunctionGroup = {1} }}", new object[] { containedControlGroupValue?.ToString(), containedFunctionGroupValue?.ToString() });
        }
    }
}
