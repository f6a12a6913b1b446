/*
 * Holds three values as one immutable unit with value semantics. The constructor stores them in
 * read-only fields, and three properties return them. Equals, GetHashCode and ToString all work
 * from the same three fields, so equal instances hash alike and print alike.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;

    internal sealed class BuilderSerializer<T0, T1, T2>
    {
        /// <summary>
        /// Hiding the fields from the debugger's variable windows leaves only the properties
        /// visible there, and the same applies to the other two fields.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T2 third;

        [System.Diagnostics.DebuggerHidden]
        public BuilderSerializer(T0 nameInstance, T1 handlerHandle, T2 childOutput)
        {
            this.first = nameInstance;
            this.second = handlerHandle;
            this.third = childOutput;
        }

        public T0 header
        {
            get
            {
                return first;
            }
        }

        public T1 valueStrings
        {
            get
            {
                return second;
            }
        }

        public T2 width
        {
            get
            {
                return third;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The "as" cast yields null for null, for any other type and for a holder with
            // different type arguments, so all of these compare unequal.
            BuilderSerializer<T0, T1, T2> other = value as BuilderSerializer<T0, T1, T2>;
            // Each field is compared with the default comparer for its type, which treats two null
            // fields as equal.
            return other != null && EqualityComparer<T0>.Default.Equals(first, other.first) && EqualityComparer<T1>.Default.Equals(second, other.second) && EqualityComparer<T2>.Default.Equals(third, other.third);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed and, for each field in order, multiplies by the same
            // constant and adds that field's hash, so swapping two values changes the result; a
            // null field adds 0.
            return ((unchecked(1762513860 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(second)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(third);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print as literal braces, giving for example { header = a,
            // valueStrings = b, width = 3 }; a null provider formats the values with the current
            // culture.
            return string.Format(null, "{{ header = {0}, valueStrings = {1}, width = {2} }}", new object[]{ first, second, third });
        }
    }
}
