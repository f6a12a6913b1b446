/*
 * Bundles three values of caller-chosen types into one object with value semantics: two instances
 * are equal, hash alike and print alike when their fields match pairwise. The constructor sets the
 * fields and nothing else writes them, so every member reads the same triple.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class ActionStack<T0, T1, T2>
    {
        /// <summary>
        /// The getter names differ from these fields: curSolo exposes activeSession, curInputNumber
        /// exposes parentLock and curFeedSlot exposes optionsCache.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        private readonly T2 optionsCache;
        public ActionStack(T0 activeSession, T1 parentLock, T2 optionsCache)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
            this.optionsCache = optionsCache;
        }
        public T0 curSolo
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 curInputNumber
        {
            get
            {
                return this.parentLock;
            }
        }
        public T2 curFeedSlot
        {
            get
            {
                return this.optionsCache;
            }
        }
        public override bool Equals(object value)
        {
            // The type pattern fails for null, for other classes and for ActionStack with other
            // type arguments, which all return false. Fields are compared in declaration order,
            // and the first mismatch ends the check.
            if (value is ActionStack<T0, T1, T2> stack)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, stack.activeSession))
                {
                    return false;
                }
                if (!EqualityComparer<T1>.Default.Equals(this.parentLock, stack.parentLock))
                {
                    return false;
                }
                return EqualityComparer<T2>.Default.Equals(this.optionsCache, stack.optionsCache);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Folds each field's hash in by multiply-then-add, covering the same fields as Equals
            // so that equal triples get equal codes. unchecked is needed because the constant seed
            // product overflows int. A null field adds 0.
            return ((((unchecked(1717973450 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock)) * -1521134295) + EqualityComparer<T2>.Default.GetHashCode(this.optionsCache);
        }
        public override string ToString()
        {
            // Doubled braces print as literal braces. A null field becomes a null argument, which
            // string.Format prints as empty, so ("x", null, 3) yields "{ curSolo = x,
            // curInputNumber = , curFeedSlot = 3 }".
            string str = "{{ curSolo = {0}, curInputNumber = {1}, curFeedSlot = {2} }}";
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
