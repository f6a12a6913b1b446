/*
 * Wraps two values, exposed as vm and n, and compares instances by content. The constructor
 * assigns both readonly fields, and no member changes them afterwards. Equals and GetHashCode use
 * each type's default comparer in the same field order, so instances that are equal hash the same.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xml.Serialization;


namespace ViewModel
{
    internal sealed class PartitionManagerToolbarProvider<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;

        public T0 vm => this.lockCache;

        public T1 n => this.lastLog;

        [DebuggerHidden]
        public PartitionManagerToolbarProvider(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // A null argument or an object of any other type makes the cast fail and the result
            // false.
            PartitionManagerToolbarProvider<T0, T1> partitionManagerToolbarProvider = value as PartitionManagerToolbarProvider<T0, T1>;
            bool flag;
            if (partitionManagerToolbarProvider != null)
            {
                // The default comparer for the first type decides first, and n is only compared
                // when vm matches; two nulls are equal.
                bool flag2 = EqualityComparer<T0>.Default.Equals(this.lockCache, partitionManagerToolbarProvider.lockCache);
                if (flag2)
                {
                    flag = EqualityComparer<T1>.Default.Equals(this.lastLog, partitionManagerToolbarProvider.lastLog);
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
            // Mixes the hashes as seed times factor plus vm's hash, then times the factor plus n's
            // hash. A null field contributes 0, and the field order affects the outcome.
            return (unchecked(-1521134295 * 1812331539) + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog);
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
            // Null fields are written as empty text, e.g. vm = null and n = 2 prints { vm = , n =
            // 2 }.
            return string.Format((IFormatProvider)null, "{{ vm = {0}, n = {1} }}", str, str2);
        }
    }
}
