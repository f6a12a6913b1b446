/*
 * Stores two values, read back through n and i, and treats two instances as equal when both stored
 * values are equal under their types' default comparers. The fields are fixed in the constructor.
 * The matching Equals and GetHashCode keep equal instances hashing alike, and ToString formats
 * both values for display.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xml.Serialization;


namespace ViewModel
{
    internal sealed class ContextProviderToolbarProvider<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;

        public T0 n => this.lockCache;

        public T1 i => this.lastLog;

        [DebuggerHidden]
        public ContextProviderToolbarProvider(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The cast fails for null and for every other type, and the method then returns false.
            ContextProviderToolbarProvider<T0, T1> contextProviderToolbarProvider = value as ContextProviderToolbarProvider<T0, T1>;
            bool flag;
            if (contextProviderToolbarProvider != null)
            {
                // The comparison stops at the first field when it differs. Two null values in the
                // same field are considered equal.
                bool flag2 = EqualityComparer<T0>.Default.Equals(this.lockCache, contextProviderToolbarProvider.lockCache);
                if (flag2)
                {
                    flag = EqualityComparer<T1>.Default.Equals(this.lastLog, contextProviderToolbarProvider.lastLog);
                }
                else
                {
                    flag = false;
                }
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is multiplied by a fixed factor, n's hash is added, the sum is multiplied
            // again and i's hash is added. Order matters, and a null field adds 0 to the result.
            return (unchecked(-1521134295 * -304081485) + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            T0 lockCache = this.lockCache;
            string str;
            if (lockCache != null)
            {
                str = lockCache.ToString();
            }
            else
            {
                str = null;
            }
            T1 lastLog = this.lastLog;
            string str2;
            if (lastLog != null)
            {
                str2 = lastLog.ToString();
            }
            else
            {
                str2 = null;
            }
            // Null fields come out as empty text, so n = 3 with a null i prints { n = 3, i = }.
            return string.Format((IFormatProvider)null, "{{ n = {0}, i = {1} }}", str, str2);
        }
    }
}
