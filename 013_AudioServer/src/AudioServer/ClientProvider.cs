/*
 * Carries two values of any types, assigned once by the constructor and read back through
 * curMatrix and curSnapshot. Equality, hashing and the text form all derive from those two
 * members, so the object behaves as an immutable value that compares and hashes by content rather
 * than by reference.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class ClientProvider<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nameToken;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 reasonCount;

        [System.Diagnostics.DebuggerHidden]
        public ClientProvider(T0 nameToken, T1 reasonCount)
        {
            this.nameToken = nameToken;
            this.reasonCount = reasonCount;
        }

        public T0 curMatrix
        {
            get
            {
                return this.nameToken;
            }
        }

        public T1 curSnapshot
        {
            get
            {
                return this.reasonCount;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            ClientProvider<T0, T1> other = value as ClientProvider<T0, T1>;
            // Because the class is sealed, the as-cast is enough to rule out derived types. A
            // mismatch in the first member skips the comparison of the second.
            return other != null && EqualityComparer<T0>.Default.Equals(this.nameToken, other.nameToken) && EqualityComparer<T1>.Default.Equals(this.reasonCount, other.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Only the constant product is marked unchecked, because a constant expression that
            // overflows is otherwise a compile error.
            return (unchecked(1808120591 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nameToken)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.reasonCount);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ curMatrix = {0}, curSnapshot = {1} }}";
            object[] values = new object[2];
            T0 first = this.nameToken;
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.reasonCount;
            values[1] = (object)second != null ? second.ToString() : null;
            // A null provider means the current culture. Each argument is already a string,
            // though, so culture matters only inside the members' own ToString calls.
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
