/*
 * Bundles three values of caller-chosen types into a readonly holder with value-based equality,
 * hashing and text output. All three methods read the fields in the same order, and only the
 * constructor assigns them, so equal instances stay interchangeable as hash keys.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class StreamInvoker<T0, T1, T2>
    {
        /// <summary>
        /// The getters use different names from these fields: curRegular reads activeSession,
        /// curPath reads parentLock and curInUse reads optionsCache.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        private readonly T2 optionsCache;
        public StreamInvoker(T0 activeSession, T1 parentLock, T2 optionsCache)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
            this.optionsCache = optionsCache;
        }
        public T0 curRegular
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 curPath
        {
            get
            {
                return this.parentLock;
            }
        }
        public T2 curInUse
        {
            get
            {
                return this.optionsCache;
            }
        }
        public override bool Equals(object value)
        {
            // Returns false for null and for types other than this exact StreamInvoker
            // instantiation. Otherwise it compares the three fields in order and returns on the
            // first mismatch.
            if (value is StreamInvoker<T0, T1, T2> invoker)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, invoker.activeSession))
                {
                    return false;
                }
                if (!EqualityComparer<T1>.Default.Equals(this.parentLock, invoker.parentLock))
                {
                    return false;
                }
                return EqualityComparer<T2>.Default.Equals(this.optionsCache, invoker.optionsCache);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Multiplies the running value and adds the next field's hash for each of the three
            // fields in turn. For example, two triples whose middle values differ generally get
            // different codes. Null fields add 0.
            return ((((unchecked(399922239 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock)) * -1521134295) + EqualityComparer<T2>.Default.GetHashCode(this.optionsCache);
        }
        public override string ToString()
        {
            // A null field leaves an empty slot, so (true, null, false) prints "{ curRegular =
            // True, curPath = , curInUse = False }".
            string str = "{{ curRegular = {0}, curPath = {1}, curInUse = {2} }}";
            object[] os = new object[3];
            object[] objArray2 = os;
            int index = 0;
            T0 activeSession = this.activeSession;
            objArray2[index] = (activeSession != null) ? activeSession.ToString() : null;
            object[] objArray3 = os;
            int num2 = 1;
            T1 parentLock = this.parentLock;
            objArray3[num2] = (parentLock != null) ? parentLock.ToString() : null;
            object[] objArray4 = os;
            int num3 = 2;
            T2 optionsCache = this.optionsCache;
            objArray4[num3] = (optionsCache != null) ? optionsCache.ToString() : null;
            return string.Format(null, str, os);
        }
    }
}
