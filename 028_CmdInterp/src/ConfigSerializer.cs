/*
 * Pairs two values fixed at construction and exposes them read-only as header and valueStrings.
 * Equality and hashing combine both fields in order, so equal pairs behave as the same key in
 * hashed collections.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace PRIRORA.CmdInterp
{
    sealed class ConfigSerializer<T0, T1> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T0 categoryHeader;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly T1 containerInstance;

        [DebuggerHidden]
        public ConfigSerializer(T0 categoryHeader, T1 containerInstance) {
            this.categoryHeader = categoryHeader;
            this.containerInstance = containerInstance;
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

        [DebuggerHidden]
        public override bool Equals(object value) {
            // Only another instance of exactly this closed generic type can match; null or a
            // foreign object fails the cast and gives false.
            var converter = value as ConfigSerializer<T0, T1>;
            return converter != null
                && EqualityComparer<T0>.Default.Equals(categoryHeader, converter.categoryHeader)
                && EqualityComparer<T1>.Default.Equals(containerInstance, converter.containerInstance);
        }

        [DebuggerHidden]
        public override int GetHashCode() {
            // Same multiply-and-add scheme as the three-field holder, with a different seed; null
            // fields contribute zero.
            return ((unchecked(1713651506 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(categoryHeader)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(containerInstance));
        }

        [DebuggerHidden]
        public override string ToString() {
            // A null field shows as empty text between the braces.
            return string.Format(null, "{{ header = {0}, valueStrings = {1} }}", new object[] { categoryHeader?.ToString(), containerInstance?.ToString() });
        }
    }
}
