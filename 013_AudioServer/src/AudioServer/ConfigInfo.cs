/*
 * Bundles two values of caller-chosen types, exposed as MatrixChan and DesiredDisplayNum, into an
 * object that cannot change after construction. Its Equals, GetHashCode and ToString overrides all
 * read the same two fields, giving content-based comparison suited to hashed collections.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class ConfigInfo<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public ConfigInfo(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 MatrixChan
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 DesiredDisplayNum
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ConfigInfo<T0, T1> other = value as ConfigInfo<T0, T1>;
            // For example, (1, "a") and (1, "b") pass the first check and fail the second, so the
            // result is false.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Each step multiplies the running value by the same constant before adding the next
            // member's hash, so swapping the two members usually changes the result.
            return (unchecked(1582038501 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ MatrixChan = {0}, DesiredDisplayNum = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            // A nullable or reference member that is null is passed on as null, without calling
            // ToString on it.
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
