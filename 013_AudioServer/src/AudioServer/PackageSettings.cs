/*
 * Keeps a value read as curTypeInfo together with one read as curListIndex, both generic and set
 * only in the constructor. Equals, GetHashCode and ToString are all defined over this pair, so
 * instances behave like immutable values: equal contents mean equal objects and equal hash codes.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class PackageSettings<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        /// <summary>
        /// Takes the two values by position and stores them as given, with no checks.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public PackageSettings(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 curTypeInfo
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 curListIndex
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            PackageSettings<T0, T1> other = value as PackageSettings<T0, T1>;
            // Both comparisons must succeed. The default comparers handle null members rather than
            // dereferencing them.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(-1596570994 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ curTypeInfo = {0}, curListIndex = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            // ToString is called only when the member is non-null, and a non-nullable value type
            // always takes this branch.
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
