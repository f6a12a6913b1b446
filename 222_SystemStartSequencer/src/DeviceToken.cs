/*
 * Immutable generic pair with value semantics: the constructor sets two readonly fields, the
 * xElement and attribute properties read them, and equality, hashing and text all work field by
 * field. The debugger attributes hide the fields and keep the debugger from stepping into these
 * members.
 */
using System;
using System.Collections.Generic;

namespace SystemStartSequencer
{
    internal sealed class DeviceToken<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 nextOutput;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 urlCollection;

        [System.Diagnostics.DebuggerHidden]
        public DeviceToken(T0 nextOutput, T1 urlCollection)
        {
            this.nextOutput = nextOutput;
            this.urlCollection = urlCollection;
        }

        public T0 xElement
        {
            get { return this.nextOutput; }
        }

        public T1 attribute
        {
            get { return this.urlCollection; }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The class is sealed, so only the same closed generic type matches; null or any other
            // type gives false, and the default comparers treat two null fields as equal.
            var anon = value as DeviceToken<T0, T1>;
            return anon != null
                   && EqualityComparer<T0>.Default.Equals(this.nextOutput, anon.nextOutput)
                   && EqualityComparer<T1>.Default.Equals(this.urlCollection, anon.urlCollection);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(976970602 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.nextOutput)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.urlCollection);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string format = "{{ xElement = {0}, attribute = {1} }}";
            object[] values = new object[2];
            T0 first = this.nextOutput;
            // A null field becomes a null entry, which string.Format prints as empty: (3, null)
            // gives { xElement = 3, attribute =  }.
            values[0] = (object)first != null ? first.ToString() : null;
            T1 second = this.urlCollection;
            values[1] = (object)second != null ? second.ToString() : null;
            return string.Format((IFormatProvider)null, format, values);
        }
    }
}
