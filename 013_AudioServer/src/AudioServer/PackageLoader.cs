/*
 * Holds two caller-typed values in readonly fields and gives the holder value-based equality,
 * hashing and text output. No member changes the fields after construction.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class PackageLoader<T0, T1>
    {
        /// <summary>
        /// curSolo reads this field and curFeedSlot reads parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public PackageLoader(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 curSolo
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 curFeedSlot
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // The pattern rejects null and any type other than this exact closed generic,
            // returning false. Fields are compared first to first and second to second.
            if (value is PackageLoader<T0, T1> loader)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, loader.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, loader.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // The hash follows the same fields as Equals, folded in order. The unchecked constant
            // product wraps past int range instead of raising a compile error.
            return ((unchecked(-1097489223 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // Literal braces come from the doubled ones. With (1, 2) the result is "{ curSolo = 1,
            // curFeedSlot = 2 }", and a null field prints as nothing.
            string str = "{{ curSolo = {0}, curFeedSlot = {1} }}";
            object[] os = new object[2];
            object[] objArray2 = os;
            int index = 0;
            T0 activeSession = this.activeSession;
            objArray2[index] = (activeSession != null) ? activeSession.ToString() : null;
            object[] objArray3 = os;
            int num2 = 1;
            T1 parentLock = this.parentLock;
            objArray3[num2] = (parentLock != null) ? parentLock.ToString() : null;
            return string.Format(null, str, os);
        }
    }
}
