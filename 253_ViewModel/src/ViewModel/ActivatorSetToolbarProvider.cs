/*
 * Holds two values, exposed read-only as s and io, and compares instances by those values rather
 * than by reference. The constructor sets both fields once and nothing changes them afterwards.
 * Equals, GetHashCode and ToString only read them, so an instance can be used as a dictionary key
 * or set member as long as the wrapped values keep stable hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xml.Serialization;


namespace ViewModel
{
    internal sealed class ActivatorSetToolbarProvider<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;

        public T0 s => this.lockCache;

        public T1 io => this.lastLog;

        [DebuggerHidden]
        public ActivatorSetToolbarProvider(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for a null argument or for any other type, including this
            // class with different type arguments, so all of those compare unequal.
            ActivatorSetToolbarProvider<T0, T1> activatorSetToolbarProvider = value as ActivatorSetToolbarProvider<T0, T1>;
            bool flag;
            if (activatorSetToolbarProvider != null)
            {
                // The default comparer treats two null fields as equal, and the second field is
                // compared only when the first one matches.
                bool flag2 = EqualityComparer<T0>.Default.Equals(this.lockCache, activatorSetToolbarProvider.lockCache);
                if (flag2)
                {
                    flag = EqualityComparer<T1>.Default.Equals(this.lastLog, activatorSetToolbarProvider.lastLog);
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
            // Starts from a fixed seed, then multiplies by a fixed factor and adds each field's
            // hash in order, so swapping the two values usually changes the result; a null field
            // adds 0.
            return (unchecked(-1521134295 * 1088769773) + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog);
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
            // A null field prints as nothing, e.g. s = "a" and io = null gives { s = a, io = };
            // the doubled braces in the format string are literal braces.
            return string.Format((IFormatProvider)null, "{{ s = {0}, io = {1} }}", str, str2);
        }
    }
}
