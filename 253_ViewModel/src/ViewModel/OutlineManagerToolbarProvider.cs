/*
 * Keeps a pair of values, DisplayName and FnName, with value-based equality. Both fields are set
 * once in the constructor and only read afterwards. Equals and GetHashCode visit the fields in the
 * same order with the same default comparers, so equal instances produce equal hashes. That lets
 * the pair be used as a key in hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;


namespace ViewModel
{
    internal sealed class OutlineManagerToolbarProvider<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;

        public T0 DisplayName => this.lockCache;

        public T1 FnName => this.lastLog;

        [DebuggerHidden]
        public OutlineManagerToolbarProvider(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The cast gives null for a null argument or a different type, so equality can only
            // hold between two instances of this exact closed type.
            OutlineManagerToolbarProvider<T0, T1> outlineManagerToolbarProvider = value as OutlineManagerToolbarProvider<T0, T1>;
            bool flag;
            if (outlineManagerToolbarProvider != null)
            {
                // FnName is compared only after DisplayName matches, and two nulls in the same
                // slot match.
                bool flag2 = EqualityComparer<T0>.Default.Equals(this.lockCache, outlineManagerToolbarProvider.lockCache);
                if (flag2)
                {
                    flag = EqualityComparer<T1>.Default.Equals(this.lastLog, outlineManagerToolbarProvider.lastLog);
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
            // A fixed seed times a factor gets DisplayName's hash added, and that sum is
            // multiplied and has FnName's hash added. A null value adds 0, and exchanging the two
            // values usually alters the result.
            return (unchecked(-1521134295 * 805755834) + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog);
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
            // A null value prints as nothing, e.g. DisplayName = "Run" with a null FnName gives {
            // DisplayName = Run, FnName = }.
            return string.Format((IFormatProvider)null, "{{ DisplayName = {0}, FnName = {1} }}", str, str2);
        }
    }
}
