/*
 * An immutable pair of two values of any types, read through left and right and fixed at
 * construction. Two pairs are equal when both components are equal by their types' default
 * comparers. The hash code mixes both component hashes, so equal pairs hash alike, which lets a
 * pair serve as a dictionary key or set element.
 */
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib
{
    internal sealed class SolutionDesignerConditionInfo<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 activeManager;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 wrapperSet;

        [System.Diagnostics.DebuggerHidden]
        public SolutionDesignerConditionInfo(T0 activeManager, T1 wrapperSet)
        {
            this.activeManager = activeManager;
            this.wrapperSet = wrapperSet;
        }

        public T0 left
        {
            get { return activeManager; }
        }

        public T1 right
        {
            get { return wrapperSet; }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast gives null for a null argument or any other type, including a pair with
            // other type arguments, so Equals returns false for those.
            var g = value as SolutionDesignerConditionInfo<T0, T1>;
            return g != null
                && EqualityComparer<T0>.Default.Equals(activeManager, g.activeManager)
                && EqualityComparer<T1>.Default.Equals(wrapperSet, g.wrapperSet);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // With unchecked, the multiply-and-add steps wrap on overflow instead of throwing.
            unchecked
            {
                int result = -1447504999;
                result = result * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(activeManager);
                result = result * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(wrapperSet);

                return result;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Null components become empty text, and doubled braces print literally, giving for
            // example { left = 1, right = x }.
            return string.Format(null, "{{ left = {0}, right = {1} }}"
                    , activeManager?.ToString(), wrapperSet?.ToString());
        }
    }
}
