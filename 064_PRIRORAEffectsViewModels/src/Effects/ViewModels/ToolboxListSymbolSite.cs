namespace Effects.ViewModels {
    /// <summary>
    /// Immutable pair whose equality and hash depend on both values, so instances can key
    /// dictionaries or group items; readonly fields keep the hash stable once the object is stored.
    /// </summary>
    internal sealed class ToolboxListSymbolSite<T0, T1> {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 activeSession;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 parentLock;

        /// <summary>Constructs a tuple directly from the given values.</summary>
        /// <param name="activeSession">The value of the first field of the new tuple.</param>
        /// <param name="parentLock">The value of the second field of the new tuple.</param>
        [System.Diagnostics.DebuggerHidden]
        public ToolboxListSymbolSite(T0 activeSession, T1 parentLock) {
            this.activeSession = activeSession;
            this.parentLock = parentLock;
        }

        /// <summary>Gets the value of the current tuple object's first field.</summary>
        /// <returns>The value of the current tuple object's first field.</returns>
        public T0 Display {
            get {
                return activeSession;
            }
        }
        /// <summary>Gets the value of the current tuple object's second field.</summary>
        /// <returns>The value of the current tuple object's second field.</returns>
        public T1 SlotVal {
            get {
                return parentLock;
            }
        }

        /// <summary>Returns a value that indicates whether the current <see cref="ToolboxListSymbolSite{T0, T1}" /> object is equal to a specified object.</summary>
        /// <param name="value">An object to compare with the current instance.</param>
        /// <returns>true if the current instance is equal to the specified object; otherwise, false.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            // An object of any other type, including a pair with different type arguments, gives
            // null here and so compares unequal.
            ToolboxListSymbolSite<T0, T1> ToolboxListSymbolSite = value as ToolboxListSymbolSite<T0, T1>;
            // Default comparers treat two null fields as equal and never call Equals on a null
            // field, so null values are allowed in either slot.
            return ToolboxListSymbolSite != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeSession, ToolboxListSymbolSite.activeSession) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(parentLock, ToolboxListSymbolSite.parentLock);
        }
        /// <summary>Calculates the hash code for the current <see cref="ToolboxListSymbolSite{T0, T1}" /> object.</summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            // The hash is built from a per-type seed multiplied by -1521134295, then each field's
            // hash is folded in with the same multiplier. Swapped values therefore usually hash
            // differently.
            return (unchecked(-926636921 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeSession)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(parentLock);
        }
        /// <summary>Returns a string that represents the value of this <see cref="ToolboxListSymbolSite{T0, T1}" /> instance.</summary>
        /// <returns>The string representation of this <see cref="ToolboxListSymbolSite{T0, T1}" /> object.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            // Doubled braces print literal braces, so the result has the form "{ Display = a,
            // SlotVal = b }".
            string format = "{{ Display = {0}, SlotVal = {1} }}";
            object[] args = new object[2];
            object[] objArray = args;
            int index = 0;
            T0 local = activeSession;
            // A null field becomes a null argument, which string.Format shows as empty text, so "{
            // Display = , SlotVal = x }" is produced rather than an exception.
            string str1 = local != null ? local.ToString() : null;
            objArray[index] = (object)str1;
            object[] objArray2 = args;
            int index2 = 1;
            T1 local2 = parentLock;
            string str2 = local2 != null ? local2.ToString() : null;
            objArray2[index2] = (object)str2;
            // A null provider makes string.Format use the current culture when formatting the
            // arguments.
            return string.Format((System.IFormatProvider)null, format, args);
        }
    }
}
