/*
 * Pairs a port value with an index value and makes two instances equal when both values are equal.
 * The readonly fields are set only by the constructor. Equals and GetHashCode use the same
 * per-type default comparers, so equal pairs hash alike and the pair works as a key in hashed
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xml.Serialization;


namespace ViewModel
{
    internal sealed class AssistantCollectionToolbarProvider<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;

        public T0 port => this.lockCache;

        public T1 index => this.lastLog;

        [DebuggerHidden]
        public AssistantCollectionToolbarProvider(T0 lockCache, T1 lastLog)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // null and objects of any other type, including this class with other type arguments,
            // fail the cast and give false.
            AssistantCollectionToolbarProvider<T0, T1> assistantCollectionToolbarProvider = value as AssistantCollectionToolbarProvider<T0, T1>;
            bool flag;
            if (assistantCollectionToolbarProvider != null)
            {
                // The index is compared only once the port matches, and a null on both sides
                // counts as equal.
                bool flag2 = EqualityComparer<T0>.Default.Equals(this.lockCache, assistantCollectionToolbarProvider.lockCache);
                if (flag2)
                {
                    flag = EqualityComparer<T1>.Default.Equals(this.lastLog, assistantCollectionToolbarProvider.lastLog);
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
            // Combines a fixed seed with the port hash first and the index hash second, each step
            // multiplying by the same factor. Swapping port and index therefore usually gives a
            // different hash, and a null value adds 0.
            return (unchecked(-1521134295 * -1249147109) + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog);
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
            // A null port or index prints as empty text, e.g. { port = 80, index = } when index is
            // null.
            return string.Format((IFormatProvider)null, "{{ port = {0}, index = {1} }}", str, str2);
        }
    }
}
