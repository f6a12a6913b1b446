/*
 * Pairs two values of caller-chosen types in an immutable holder whose equality, hash code and
 * text form depend only on those values. Such instances can serve as composite dictionary keys.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class StoreQueue<T0, T1>
    {
        /// <summary>
        /// curFormatter exposes this field and curFormatData exposes parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public StoreQueue(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 curFormatter
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 curFormatData
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // Fails on null and on any other type, returning false. The second field is compared
            // only after the first fields match.
            if (value is StoreQueue<T0, T1> queue)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, queue.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, queue.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Folds both field hashes in the order Equals uses. A null field contributes 0, and
            // the constant seed product wraps under unchecked.
            return ((unchecked(1241717157 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // With ("hex", null) the result is "{ curFormatter = hex, curFormatData =  }", because
            // a null argument formats as empty and doubled braces print as single ones.
            string str = "{{ curFormatter = {0}, curFormatData = {1} }}";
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
