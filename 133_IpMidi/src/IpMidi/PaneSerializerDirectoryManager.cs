/*
 * Holds an immutable pair of values, an input driver of type T0 and an io value of type T1, both
 * set once by the constructor and exposed through read-only properties. Equality and hashing both
 * depend on the two parts through the default comparers, so equal pairs always produce equal hash
 * codes and the pair can serve as a dictionary key.
 */
namespace IpMidi {

    internal sealed class PaneSerializerDirectoryManager<T0, T1> {
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 inputDriver;
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 ioValue;

        [System.Diagnostics.DebuggerHidden]
        public PaneSerializerDirectoryManager (T0 inputDriver, T1 ioValue) {
            this.inputDriver = inputDriver;
            this.ioValue = ioValue;
        }

        public T0 InputDriver { get {return inputDriver;}}

        public T1 io { get {return ioValue;}}

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            // Null, another type, or other type arguments all make the cast yield null, so Equals
            // returns false.
            PaneSerializerDirectoryManager<T0, T1> other = value as PaneSerializerDirectoryManager<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(inputDriver, other.inputDriver) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(ioValue, other.ioValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            // The seed is multiplied by a constant, the input driver's hash is added, and the
            // result is multiplied again before the io hash is added. Unchecked makes overflow
            // wrap.
            return                                           (unchecked(170354296 * -1521134295 +
                                        System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode (inputDriver)) * -1521134295 +
                 System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode (ioValue))                  ;
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            // A null provider formats with the current culture, and a null part appears as an
            // empty slot between its label and the comma or closing brace.
            return string.Format ((System.IFormatProvider) null, "{{ InputDriver = {0}, io = {1} }}", inputDriver?.ToString (), ioValue?.ToString ());
        }
    }

}
