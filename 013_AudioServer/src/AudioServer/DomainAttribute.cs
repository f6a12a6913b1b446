/*
 * Wraps two values of caller-chosen types into one immutable holder whose equality, hash code and
 * text form all come from those values. Both fields are set only by the constructor.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class DomainAttribute<T0, T1>
    {
        /// <summary>
        /// curMatrix returns this field and curSnapshot returns parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public DomainAttribute(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 curMatrix
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 curSnapshot
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // Fails fast for null or for mismatched types. The default comparer treats two nulls
            // as equal and uses the type's own equality otherwise.
            if (value is DomainAttribute<T0, T1> attribute)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, attribute.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, attribute.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // The running value starts from a product computed in unchecked because it overflows
            // int. Each field hash is then added, with a multiply in between, in field order.
            return ((unchecked(1808120591 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // A null field formats as empty text. For example, (2, null) prints "{ curMatrix = 2,
            // curSnapshot =  }".
            string str = "{{ curMatrix = {0}, curSnapshot = {1} }}";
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
