/*
 * Holds two read-only values as an immutable pair, exposed as DisplayNum and Regular, with
 * value-based equality. Equals and GetHashCode both compare the fields through the default
 * equality comparers, so a pair can be used as a dictionary or hash set key.
 */
namespace PRIRORA.RalneRen {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal sealed class AssemblyStreamConditionInfo<T0, T1> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public AssemblyStreamConditionInfo(T0 first, T1 second) {
            this.first = first;
            this.second = second;
        }

        public T0 DisplayNum => first;

        public T1 Regular => second;

        [DebuggerHidden]
        public override bool Equals(object value) {
            // The class is sealed, so the cast matches only this exact generic pair type; null or
            // any other object gives false.
            var other = value as AssemblyStreamConditionInfo<T0, T1>;
            return other != null &&
                   EqualityComparer<T0>.Default.Equals(first, other.first) &&
                   EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [DebuggerHidden]
        public override int GetHashCode() {
            // Folds the seed into each field's hash in turn, so swapping the two values normally
            // gives a different hash.
            return (unchecked(-305380676 * -1521134295) +
                    EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 +
                    EqualityComparer<T1>.Default.GetHashCode(second);
        }

        [DebuggerHidden]
        public override string ToString() {
            // Doubled braces print literal braces, and a null field prints as empty text.
            return String.Format("{{ DisplayNum = {0}, Regular = {1} }}",
                    first == null ? "" : first.ToString(),
                    second == null ? "" : second.ToString());
        }
    }
}
