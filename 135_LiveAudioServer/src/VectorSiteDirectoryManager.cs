/*
 * Holds two read-only values that are set once in the constructor. Instances are compared, hashed
 * and printed by those two values, so they can serve as keys in a dictionary or set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LiveAudioServer
{
    internal sealed class VectorSiteDirectoryManager<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 domainValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 numberValue;

        [DebuggerHidden]
        public VectorSiteDirectoryManager(T0 domain, T1 number)
        {
            this.domainValue = domain;
            this.numberValue = number;
        }

        public T0 domain
        {
            get { return domainValue; }
        }

        public T1 number
        {
            get { return numberValue; }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for null or any other type. Because the class is sealed,
            // only this exact closed generic type can compare equal.
            VectorSiteDirectoryManager<T0, T1> o = value as VectorSiteDirectoryManager<T0, T1>;
            return o != null && EqualityComparer<T0>.Default.Equals(domainValue, o.domainValue) && EqualityComparer<T1>.Default.Equals(numberValue, o.numberValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Multiplies and adds each field's default-comparer hash in unchecked arithmetic, so
            // overflow wraps instead of throwing. Values that compare equal therefore get equal
            // hashes.
            return unchecked((1567473047 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(domainValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(numberValue));
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Doubled braces print literal braces; for example, domain "a" with number 3 gives {
            // domain = a, number = 3 }.
            return $"{{ domain = {domainValue}, number = {numberValue} }}";
        }
    }
}
