/*
 * An immutable pair whose equality compares both components with their default equality comparers.
 * The hash combines both component hashes in order, and ToString renders the pair in
 * anonymous-type style.
 */
using System.Collections.Generic;
using System.Diagnostics;
namespace SystemStartSequencer
{
    internal sealed class Vector<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public Vector(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public T0 xElement
        {
            get
            {
                return this.first;
            }
        }

        public T1 attribute
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast yields null for other types, including pairs with different type
            // arguments, so those compare unequal.
            Vector<T0, T1> vec = value as Vector<T0, T1>;
            return vec != null &&
                    EqualityComparer<T0>.Default.Equals(this.first, vec.first) &&
                    EqualityComparer<T1>.Default.Equals(this.second, vec.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed is multiplied and the first hash added, then the result is multiplied again
            // and the second hash added, so swapping the components usually changes the hash.
            return (unchecked(976970602 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // The doubled braces print literal braces, e.g. { xElement = 1, attribute = a }, and a
            // null component shows as empty text.
            return string.Format(null, "{{ xElement = {0}, attribute = {1} }}", new object[]
            {
                        (this.first != null) ? this.first.ToString() : null,
                        (this.second != null) ? this.second.ToString() : null
            });
        }
    }
}
