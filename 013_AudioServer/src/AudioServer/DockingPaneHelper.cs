/*
 * Keeps a pair of caller-typed values and treats two instances as the same when both values match
 * under their types' default comparers. Hash code and text form follow the same two values.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class DockingPaneHelper<T0, T1>
    {
        /// <summary>
        /// MatrixChan reads this field and DesiredDisplayNum reads parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public DockingPaneHelper(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 MatrixChan
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 DesiredDisplayNum
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // Returns false for null and for other types, including DockingPaneHelper with
            // different type arguments. Otherwise it compares the fields pairwise and stops at the
            // first difference.
            if (value is DockingPaneHelper<T0, T1> helper)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, helper.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, helper.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Every field Equals uses is folded in here, which keeps equal objects on equal hash
            // codes. A null field contributes 0.
            return ((unchecked(1582038501 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // Converts both fields before formatting, so (3, 1) yields "{ MatrixChan = 3,
            // DesiredDisplayNum = 1 }". A null field leaves its slot empty.
            string str = "{{ MatrixChan = {0}, DesiredDisplayNum = {1} }}";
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
