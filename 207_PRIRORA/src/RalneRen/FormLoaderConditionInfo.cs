/*
 * Holds three read-only values as an immutable triple, exposed as typeData, canMake and numBlocks.
 * Equality, hashing and text output all use the three fields in that order. Each field is compared
 * through its type's default equality comparer, so two triples with equal contents are
 * interchangeable as dictionary or hash set keys.
 */
namespace PRIRORA.RalneRen {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal sealed class FormLoaderConditionInfo<T0, T1, T2> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T2 third;

        [DebuggerHidden]
        public FormLoaderConditionInfo(T0 first, T1 second, T2 third) {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public T0 typeData => first;

        public T1 canMake => second;

        public T2 numBlocks => third;

        [DebuggerHidden]
        public override bool Equals(object value) {
            // The class is sealed, so only a triple with the same three type arguments can be
            // equal; null gives false.
            var other = value as FormLoaderConditionInfo<T0, T1, T2>;
            // Each comparison runs only if the previous one matched.
            return other != null &&
                   EqualityComparer<T0>.Default.Equals(first, other.first) &&
                   EqualityComparer<T1>.Default.Equals(second, other.second) &&
                   EqualityComparer<T2>.Default.Equals(third, other.third);
        }

        [DebuggerHidden]
        public override int GetHashCode() {
            // The seed product is folded with the first hash, then each later field's hash is
            // added after multiplying by the same constant. Because of this, field order affects
            // the result.
            return ((unchecked(1420519613 * -1521134295) +
                   EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 +
                   EqualityComparer<T1>.Default.GetHashCode(second)) * -1521134295 +
                   EqualityComparer<T2>.Default.GetHashCode(third);
        }

        [DebuggerHidden]
        public override string ToString() {
            // Doubled braces print literal braces, and a null field prints as empty text rather
            // than throwing.
            return String.Format("{{ typeData = {0}, canMake = {1}, numBlocks = {2} }}",
                    first == null ? "" : first.ToString(),
                    second == null ? "" : second.ToString(),
                    third == null ? "" : third.ToString());
        }
    }
}
