/*
 * Stores two values of caller-chosen types, set once in the constructor, and defines equality,
 * hashing and text output field by field. Instances can therefore act as composite keys in
 * hash-based collections.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class DialogAttribute<T0, T1>
    {
        /// <summary>
        /// slave exposes this field and index exposes parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public DialogAttribute(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 slave
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 index
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // The pattern match rejects null and other types, returning false. The second field is
            // checked only when the first fields are equal.
            if (value is DialogAttribute<T0, T1> attribute)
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
            // Combines the two field hashes in the same order that Equals compares them. The
            // unchecked wrapper lets the constant seed product wrap around instead of failing to
            // compile.
            return ((unchecked(-718961387 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // Each non-null field is turned into text with its own ToString; a null field leaves
            // the slot empty, so (a, null) shows "{ slave = a, index =  }".
            string str = "{{ slave = {0}, index = {1} }}";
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
