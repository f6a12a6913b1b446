/*
 * Stores four values of caller-chosen types and treats instances with pairwise-equal values as the
 * same object for equality, hashing and display. The constructor writes the fields once, and
 * Equals, GetHashCode and ToString each visit them first to fourth, so a change to the field set
 * must touch all three to keep equal instances hashing alike.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class ViewHelper<T0, T1, T2, T3>
    {
        /// <summary>
        /// Name reads this field, Legends reads parentLock, Section1 reads optionsCache and
        /// Section2 reads managerCollection.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        private readonly T2 optionsCache;
        private readonly T3 managerCollection;
        public ViewHelper(T0 activeSession, T1 parentLock, T2 optionsCache, T3 managerCollection)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
            this.optionsCache = optionsCache;
            this.managerCollection = managerCollection;
        }
        public T0 Name
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 Legends
        {
            get
            {
                return this.parentLock;
            }
        }
        public T2 Section1
        {
            get
            {
                return this.optionsCache;
            }
        }
        public T3 Section2
        {
            get
            {
                return this.managerCollection;
            }
        }
        public override bool Equals(object value)
        {
            // The pattern yields false for null, unrelated types and ViewHelper with other type
            // arguments. Fields are then compared pairwise with default comparers, so two nulls in
            // one slot match, and the first difference returns false.
            if (value is ViewHelper<T0, T1, T2, T3> helper)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, helper.activeSession))
                {
                    return false;
                }
                if (!EqualityComparer<T1>.Default.Equals(this.parentLock, helper.parentLock))
                {
                    return false;
                }
                if (!EqualityComparer<T2>.Default.Equals(this.optionsCache, helper.optionsCache))
                {
                    return false;
                }
                return EqualityComparer<T3>.Default.Equals(this.managerCollection, helper.managerCollection);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // The seed product is wrapped inside unchecked because it overflows int. Each field's
            // hash is then added in turn, with a multiply by -1521134295 before each one, so the
            // slot order affects the result. A null field contributes 0.
            return (((((unchecked(-481326444 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock)) * -1521134295) + EqualityComparer<T2>.Default.GetHashCode(this.optionsCache)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.managerCollection);
        }
        public override string ToString()
        {
            // Doubled braces print as literal braces, and null fields print as empty, so ("main",
            // null, 1, 2) becomes "{ Name = main, Legends = , Section1 = 1, Section2 = 2 }".
            string str = "{{ Name = {0}, Legends = {1}, Section1 = {2}, Section2 = {3} }}";
            object[] os = new object[4];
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
            object[] objArray5 = os;
            int num4 = 3;
            T3 managerCollection = this.managerCollection;
            objArray5[num4] = (managerCollection != null) ? managerCollection.ToString() : null;
            return string.Format(null, str, os);
        }
    }
}
