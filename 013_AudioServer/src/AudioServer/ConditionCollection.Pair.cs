/*
 * Pairs two values of caller-chosen types in one object whose equality, hash code and text form
 * all depend only on those two values. Both fields are fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class ConditionCollection<T0, T1>
    {
        /// <summary>
        /// ObjectToWrite reads this field and GainChangeFactor reads parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public ConditionCollection(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 ObjectToWrite
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 GainChangeFactor
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // A null argument, or one that is not ConditionCollection with the same two type
            // arguments, fails the pattern and gives false. Two null fields in the same slot count
            // as equal.
            if (value is ConditionCollection<T0, T1> collection)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, collection.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, collection.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal pairs hash alike. The seed is
            // multiplied inside unchecked because that constant product overflows int.
            return ((unchecked(-120826823 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // A null field prints as nothing, so (null, 2) gives "{ ObjectToWrite = ,
            // GainChangeFactor = 2 }".
            string str = "{{ ObjectToWrite = {0}, GainChangeFactor = {1} }}";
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
