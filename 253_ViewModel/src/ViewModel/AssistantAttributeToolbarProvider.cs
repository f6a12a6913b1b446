/*
 * Bundles five values behind the read-only properties DisplayName, FnName, Regularity, Regular and
 * FunctionLocation, and gives the bundle value equality. The constructor stores each argument in
 * its readonly field, and nothing writes to those fields again. Equals and GetHashCode walk the
 * fields in the same fixed order with the same default comparers. Because of that, any two
 * instances that compare equal also produce the same hash, which keyed collections need. ToString
 * renders the same five values for display.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;


namespace ViewModel
{
    internal sealed class AssistantAttributeToolbarProvider<T0, T1, T2, T3, T4>
    {
        /// <summary>
        /// The backing fields are hidden from the debugger's variable view; the public properties
        /// show the same values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 lockCache;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 lastLog;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 userDataMap;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T3 parentPath;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T4 currentTimer;

        public T0 DisplayName => this.lockCache;

        public T1 FnName => this.lastLog;

        public T2 Regularity => this.userDataMap;

        public T3 Regular => this.parentPath;

        public T4 FunctionLocation => this.currentTimer;

        [DebuggerHidden]
        public AssistantAttributeToolbarProvider(T0 lockCache, T1 lastLog, T2 userDataMap, T3 parentPath, T4 currentTimer)
        {
            this.lockCache = lockCache;
            this.lastLog = lastLog;
            this.userDataMap = userDataMap;
            this.parentPath = parentPath;
            this.currentTimer = currentTimer;
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Anything that is not exactly this closed generic type, null included, falls through
            // to the false branches below.
            AssistantAttributeToolbarProvider<T0, T1, T2, T3, T4> assistantAttributeToolbarProvider = value as AssistantAttributeToolbarProvider<T0, T1, T2, T3, T4>;
            bool flag;
            if (assistantAttributeToolbarProvider != null)
            {
                // Fields are compared in the order DisplayName, FnName, Regularity, Regular,
                // FunctionLocation, and the first mismatch makes the result false without
                // comparing the rest. Two nulls in the same position count as a match.
                bool flag2 = EqualityComparer<T0>.Default.Equals(this.lockCache, assistantAttributeToolbarProvider.lockCache);
                if (flag2)
                {
                    bool flag3 = EqualityComparer<T1>.Default.Equals(this.lastLog, assistantAttributeToolbarProvider.lastLog);
                    if (flag3)
                    {
                        bool flag4 = EqualityComparer<T2>.Default.Equals(this.userDataMap, assistantAttributeToolbarProvider.userDataMap);
                        if (flag4)
                        {
                            bool flag5 = EqualityComparer<T3>.Default.Equals(this.parentPath, assistantAttributeToolbarProvider.parentPath);
                            if (flag5)
                            {
                                // This is reached only when the first four fields all matched, so
                                // the result depends on the fifth field alone.
                                flag = EqualityComparer<T4>.Default.Equals(this.currentTimer, assistantAttributeToolbarProvider.currentTimer);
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
            // Folds the five field hashes into one value. It starts from a seed times a factor,
            // then multiplies the running value by that factor and adds the next field's hash,
            // five times. For example, with all fields null each step adds 0, so the result is
            // only the seed repeatedly multiplied. Changing a field or reordering the values
            // usually changes the hash.
            return ((((unchecked(-1521134295 * 898776173) + EqualityComparer<T0>.Default.GetHashCode(this.lockCache)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.lastLog)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.userDataMap)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.parentPath)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(this.currentTimer);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Each field is turned into text separately, and a null field becomes a null string
            // instead of calling ToString on it.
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
            T2 userDataMap = this.userDataMap;
            string str3;
            if (userDataMap != null)
            {
                str3 = userDataMap.ToString();
            }
            else
            {
                str3 = null;
            }
            T3 parentPath = this.parentPath;
            string str4;
            if (parentPath != null)
            {
                str4 = parentPath.ToString();
            }
            else
            {
                str4 = null;
            }
            T4 currentTimer = this.currentTimer;
            string str5;
            if (currentTimer != null)
            {
                str5 = currentTimer.ToString();
            }
            else
            {
                str5 = null;
            }
            // string.Format writes null arguments as empty text, so an instance with only
            // DisplayName set to "x" prints { DisplayName = x, FnName = , Regularity = , Regular =
            // , FunctionLocation = }.
            return string.Format((IFormatProvider)null, "{{ DisplayName = {0}, FnName = {1}, Regularity = {2}, Regular = {3}, FunctionLocation = {4} }}", str, str2, str3, str4, str5);
        }
    }
}
