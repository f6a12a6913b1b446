/*
 * Keeps two values of caller-chosen types together and compares, hashes and formats the holder by
 * those values. The fields are readonly and set only in the constructor.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class SelectionTree<T0, T1>
    {
        /// <summary>
        /// curPreviousOutputs returns this field and matrixNum returns parentLock.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        public SelectionTree(T0 activeSession, T1 parentLock)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }
        public T0 curPreviousOutputs
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 matrixNum
        {
            get
            {
                return this.parentLock;
            }
        }
        public override bool Equals(object value)
        {
            // Returns false for null or for anything that is not this exact SelectionTree type.
            // Otherwise it requires both field pairs to be equal under the default comparers.
            if (value is SelectionTree<T0, T1> tree)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, tree.activeSession))
                {
                    return false;
                }
                return EqualityComparer<T1>.Default.Equals(this.parentLock, tree.parentLock);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Covers the same two fields as Equals, so equal trees hash alike. The seed
            // multiplication sits in unchecked because the constant result overflows int.
            return ((unchecked(814135468 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock);
        }
        public override string ToString()
        {
            // Each field's ToString result fills a slot, and null leaves the slot empty, so (list,
            // 5) prints "{ curPreviousOutputs = list, matrixNum = 5 }".
            string str = "{{ curPreviousOutputs = {0}, matrixNum = {1} }}";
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
