/*
 * Holds small generic records of two or three read-only values, compared by value. Equality and
 * hashing run each component through its type's default equality comparer, and ToString lists the
 * components by name.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    #region Site

    /// <summary>
    /// Immutable pair exposed as header and valueStrings.
    /// </summary>
    internal sealed class TemplateSite<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 currentFilter;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 wrapperList;

        [System.Diagnostics.DebuggerHidden]
        public TemplateSite(T0 currentFilter, T1 wrapperList)
        {
            this.currentFilter = currentFilter;
            this.wrapperList = wrapperList;
        }

        public T0 header { get { return currentFilter; } }
        public T1 valueStrings { get { return wrapperList; } }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The "as" cast yields null for null or any other type, including other type
            // arguments, so those are never equal.
            var other = value as TemplateSite<T0, T1>;
            return other != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(currentFilter, other.currentFilter)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperList, other.wrapperList);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed and, for each component in order, multiplies by a fixed
            // factor and adds that component's hash. Equal pairs therefore hash alike, and the
            // order of the components matters.
            return (unchecked(-376138652 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(currentFilter)) * -1521134295
                + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperList);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces, and a null component prints as empty text.
            // For example, header 3 with valueStrings "a" gives "{ header = 3, valueStrings = a
            // }".
            return string.Format(null, "{{ header = {0}, valueStrings = {1} }}", currentFilter?.ToString(), wrapperList?.ToString());
        }
    }

    /// <summary>
    /// Immutable triple exposed as header, valueStrings and width.
    /// </summary>
    internal sealed class XmlFileDesigner<T0, T1, T2>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 currentFilter;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 wrapperList;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 previousMessage;

        [System.Diagnostics.DebuggerHidden]
        public XmlFileDesigner(T0 currentFilter, T1 wrapperList, T2 previousMessage)
        {
            this.currentFilter = currentFilter;
            this.wrapperList = wrapperList;
            this.previousMessage = previousMessage;
        }

        public T0 header { get { return currentFilter; } }
        public T1 valueStrings { get { return wrapperList; } }
        public T2 width { get { return previousMessage; } }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as XmlFileDesigner<T0, T1, T2>;
            // Equal only when all three components match in order.
            return other != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(currentFilter, other.currentFilter)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperList, other.wrapperList)
                && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(previousMessage, other.previousMessage);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Same mixing as the pair, with one more multiply-and-add step for width.
            return ((unchecked(2038596359 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(currentFilter)) * -1521134295
                + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperList)) * -1521134295
                + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(previousMessage);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // For example, 1, "x" and 5 give "{ header = 1, valueStrings = x, width = 5 }".
            return string.Format(null, "{{ header = {0}, valueStrings = {1}, width = {2} }}", currentFilter?.ToString(), wrapperList?.ToString(), previousMessage?.ToString());
        }
    }
#endregion
}
