namespace Effects.ViewModels {
    /// <summary>
    /// Same pattern as the other pair type, but it uses its own hash seed and the property names vm
    /// and i. Equality is by both values, and the readonly fields keep a stored hash valid.
    /// </summary>
    internal sealed class ActivatorResolverSymbolSite<T0, T1> {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 activeSession;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 parentLock;

        /// <summary>Constructs a tuple directly from the given values.</summary>
        /// <param name="activeSession">The value of the first field of the new tuple.</param>
        /// <param name="parentLock">The value of the second field of the new tuple.</param>
        [System.Diagnostics.DebuggerHidden]
        public ActivatorResolverSymbolSite(T0 activeSession, T1 parentLock) {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }

        /// <summary>Gets the value of the current tuple object's first field.</summary>
        /// <returns>The value of the current tuple object's first field.</returns>
        public T0 vm {
            get {
                return activeSession;
            }
        }
        /// <summary>Gets the value of the current tuple object's second field.</summary>
        /// <returns>The value of the current tuple object's second field.</returns>
        public T1 i {
            get {
                return parentLock;
            }
        }

        /// <summary>Returns a value that indicates whether the current <see cref="ActivatorResolverSymbolSite{T0, T1}" /> object is equal to a specified object.</summary>
        /// <param name="value">An object to compare with the current instance.</param>
        /// <returns>true if the current instance is equal to the specified object; otherwise, false.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            // A different type, a different type-argument pair or null fails this cast, so Equals
            // returns false.
            ActivatorResolverSymbolSite<T0, T1> ActivatorResolverSymbolSite = value as ActivatorResolverSymbolSite<T0, T1>;
            // Fields are compared with their types' default comparers, with the first field
            // checked first. Nulls in matching slots count as equal.
            return ActivatorResolverSymbolSite != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeSession, ActivatorResolverSymbolSite.activeSession) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(parentLock, ActivatorResolverSymbolSite.parentLock);
        }
        /// <summary>Calculates the hash code for the current <see cref="ActivatorResolverSymbolSite{T0, T1}" /> object.</summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            // The seed differs from the other pair type's, but that only changes hash values:
            // objects of the two types never compare equal anyway because of the cast in Equals.
            return (unchecked(1634315158 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(parentLock);
        }
        /// <summary>Returns a string that represents the value of this <see cref="ActivatorResolverSymbolSite{T0, T1}" /> instance.</summary>
        /// <returns>The string representation of this <see cref="ActivatorResolverSymbolSite{T0, T1}" /> object.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            // The output has the form "{ vm = a, i = b }", with the literal braces escaped by
            // doubling.
            string format = "{{ vm = {0}, i = {1} }}";
            object[] args = new object[2];
            object[] objArray = args;
            int index = 0;
            T0 local = activeSession;
            // A null value is passed as a null argument and prints as empty, so ToString never
            // throws on a null field.
            string str1 = local != null ? local.ToString() : null;
            objArray[index] = (object)str1;
            object[] objArray2 = args;
            int index2 = 1;
            T1 local2 = parentLock;
            string str2 = local2 != null ? local2.ToString() : null;
            objArray2[index2] = (object)str2;
            return string.Format((System.IFormatProvider)null, format, args);
        }
    }
}
