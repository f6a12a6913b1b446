/*
 * Groups four values of caller-chosen types into one object with value semantics. Equals,
 * GetHashCode and ToString each walk the four fields in the same order: first, second, third,
 * fourth. The constructor is the only writer, so an instance's identity for equality and hashing
 * is fixed once built, unless one of the referenced objects changes internally. Keep all three
 * methods in step if a field is added.
 */
using System;
using System.Collections.Generic;

namespace AudioServer
{
    internal sealed class ReferenceScope<T0, T1, T2, T3>
    {
        /// <summary>
        /// The property names do not follow the field names: ForwardingFunctionName reads
        /// activeSession, ForwardingFunctionRegular reads parentLock, ForwardingFunctionRegularity
        /// reads optionsCache and ForwardedFunctionIDs reads managerCollection.
        /// </summary>
        private readonly T0 activeSession;
        private readonly T1 parentLock;
        private readonly T2 optionsCache;
        private readonly T3 managerCollection;
        public ReferenceScope(T0 activeSession, T1 parentLock, T2 optionsCache, T3 managerCollection)
        {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
            this.optionsCache = optionsCache;
            this.managerCollection = managerCollection;
        }
        public T0 ForwardingFunctionName
        {
            get
            {
                return this.activeSession;
            }
        }
        public T1 ForwardingFunctionRegular
        {
            get
            {
                return this.parentLock;
            }
        }
        public T2 ForwardingFunctionRegularity
        {
            get
            {
                return this.optionsCache;
            }
        }
        public T3 ForwardedFunctionIDs
        {
            get
            {
                return this.managerCollection;
            }
        }
        public override bool Equals(object value)
        {
            // The type pattern returns false for null, unrelated objects and ReferenceScope with
            // different type arguments. Each field is then checked with its type's default
            // comparer, and the first inequality returns false without checking the rest.
            if (value is ReferenceScope<T0, T1, T2, T3> scope)
            {
                if (!EqualityComparer<T0>.Default.Equals(this.activeSession, scope.activeSession))
                {
                    return false;
                }
                if (!EqualityComparer<T1>.Default.Equals(this.parentLock, scope.parentLock))
                {
                    return false;
                }
                if (!EqualityComparer<T2>.Default.Equals(this.optionsCache, scope.optionsCache))
                {
                    return false;
                }
                return EqualityComparer<T3>.Default.Equals(this.managerCollection, scope.managerCollection);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Starts from the wrapped seed product, then repeats the step of multiplying by
            // -1521134295 and adding the next field's hash across all four fields. Because the
            // order is fixed, two scopes holding the same values in different slots usually hash
            // differently. A null field adds 0.
            return (((((unchecked(-2044755080 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.activeSession)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(this.parentLock)) * -1521134295) + EqualityComparer<T2>.Default.GetHashCode(this.optionsCache)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.managerCollection);
        }
        public override string ToString()
        {
            // A null field becomes an empty slot, so ("f", null, 0, null) gives "{
            // ForwardingFunctionName = f, ForwardingFunctionRegular = ,
            // ForwardingFunctionRegularity = 0, ForwardedFunctionIDs =  }".
            string str = "{{ ForwardingFunctionName = {0}, ForwardingFunctionRegular = {1}, ForwardingFunctionRegularity = {2}, ForwardedFunctionIDs = {3} }}";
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
