/*
 * Holds two values of caller-chosen types and compares, hashes and prints by those values rather
 * than by object identity. Because the fields are readonly, an instance's hash stays fixed unless
 * a referenced field object itself changes.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class ContextEditor<T0, T1>
    {
        /// <summary>
        /// parameterControllers returns this field and index returns parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public ContextEditor(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 parameterControllers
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
            // Fails for null or for any object that is not ContextEditor with identical type
            // arguments. Otherwise the first fields are compared before the second, each with its
            // type's default comparer.
            if (value is ContextEditor<T0, T1> editor)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, editor.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, editor.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Hashes the first field, multiplies the running value, then adds the second field's
            // hash. With both fields null, only the wrapped seed products remain.
            return ((unchecked(-96785590 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // The braces are doubled so that they print literally. For example, ("gain", 4)
            // formats as "{ parameterControllers = gain, index = 4 }".
            string str = "{{ parameterControllers = {0}, index = {1} }}";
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
