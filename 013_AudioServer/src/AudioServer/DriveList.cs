/*
 * Ties two values of caller-chosen types into a readonly pair compared, hashed and printed by
 * value. Equal pairs produce equal hash codes because both methods read the same fields.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class DriveList<T0, T1>
    {
        /// <summary>
        /// formatComponent exposes this field and legNum exposes parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public DriveList(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 formatComponent
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 legNum
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // Gives false for null, other classes and DriveList with other type arguments. The
            // second field is compared only after the first matches.
            if (value is DriveList<T0, T1> list)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, list.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, list.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Mixes the two field hashes in fixed order, so swapping the values generally changes
            // the result. A null field adds 0.
            return ((unchecked(150754680 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // Both fields are stringified first; (x, 7) prints "{ formatComponent = x, legNum = 7
            // }", and a null field leaves its slot blank.
            string str = "{{ formatComponent = {0}, legNum = {1} }}";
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
