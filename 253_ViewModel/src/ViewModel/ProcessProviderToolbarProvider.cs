/*
 * Holds a control value and a number value, read through control and number, and gives instances
 * value equality. Both fields are fixed in the constructor. Equals and GetHashCode consult the
 * same default comparers in the same order, which keeps equal instances at equal hashes. ToString
 * shows both values.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xml.Serialization;


namespace ViewModel
{
    internal sealed class ProcessProviderToolbarProvider<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;

        public T0 control => this.lockCache;

        public T1 number => this.lastLog;

        [DebuggerHidden]
        public ProcessProviderToolbarProvider(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Null, or any object that is not this exact generic type, fails the cast and compares
            // unequal.
            ProcessProviderToolbarProvider<T0, T1> processProviderToolbarProvider = value as ProcessProviderToolbarProvider<T0, T1>;
            bool flag;
            if (processProviderToolbarProvider != null)
            {
                // number is checked only when control already matches, and two null controls count
                // as the same.
                bool flag2 = EqualityComparer<T0>.Default.Equals(this.lockCache, processProviderToolbarProvider.lockCache);
                if (flag2)
                {
                    flag = EqualityComparer<T1>.Default.Equals(this.lastLog, processProviderToolbarProvider.lastLog);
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
            // Begins with a fixed seed times a factor, adds control's hash, multiplies by the
            // factor again and adds number's hash. Null adds 0, and swapping the two values
            // usually gives another hash.
            return (unchecked(-1521134295 * 2065487868) + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog);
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
            // A null value appears as empty text, e.g. control = null and number = 7 gives {
            // control = , number = 7 }.
            return string.Format((IFormatProvider)null, "{{ control = {0}, number = {1} }}", str, str2);
        }
    }
}
