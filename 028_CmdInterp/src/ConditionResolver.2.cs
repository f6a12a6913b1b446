/*
 * Holds three values fixed at construction and exposes them read-only through the header,
 * valueStrings and width properties. Equality, hashing and text form all take every field into
 * account, so two instances with equal parts compare equal and hash alike, which makes the type
 * usable as a dictionary key or in LINQ grouping.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    sealed class ConditionResolver<T0, T1, T2> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 categoryHeader;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 containerInstance;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T2 logCount;

        [DebuggerHidden]
        public ConditionResolver(T0 categoryHeader, T1 containerInstance, T2 logCount) {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
            this.logCount = logCount;
        }

        public T0 header {
            get {
                return categoryHeader;
            }
        }

        public T1 valueStrings {
            get {
                return containerInstance;
            }
        }

        public T2 width {
            get {
                return logCount;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object value) {
            // The as-cast yields null for null or any other type, including a different generic
            // instantiation, so those cases return false; each field is then compared with its
            // type's default comparer, stopping at the first mismatch.
            var converter = value as ConditionResolver<T0, T1, T2>;
            return converter != null
                && EqualityComparer<T0>.Default.Equals(categoryHeader, converter.categoryHeader)
                && EqualityComparer<T1>.Default.Equals(containerInstance, converter.containerInstance)
                && EqualityComparer<T2>.Default.Equals(logCount, converter.logCount);
        }

        [DebuggerHidden]
        public override int GetHashCode() {
            // The seed is multiplied by the constant, then each field's hash is added and the
            // total multiplied again, so field order affects the result; a null field hashes to
            // zero through the default comparer.
            return (((unchecked(1762513860 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(containerInstance)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(logCount));
        }

        [DebuggerHidden]
        public override string ToString() {
            // Doubled braces print literal braces, and a null field passes null to string.Format,
            // which prints an empty string in its place.
            return string.Format(null, "{{ header = {0}, valueStrings = {1}, width = {2} }}", new object[] { categoryHeader?.ToString(), containerInstance?.ToString(), logCount?.ToString() });
        }
    }
}
