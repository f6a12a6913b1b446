/*
 * Holds an immutable pair of values, an output driver of type T0 and an io value of type T1, both
 * set once by the constructor and exposed through read-only properties. Two instances count as
 * equal when both parts match under the default equality comparers, and the hash code is built
 * from the same two parts, so the type works as a dictionary key or set element.
 */
namespace IpMidi {

    internal sealed class AssistantStreamDirectoryManager<T0, T1> {
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 outputDriver;
        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 ioValue;

        [System.Diagnostics.DebuggerHidden]
        public AssistantStreamDirectoryManager (T0 outputDriver, T1 ioValue) {
            this.outputDriver = outputDriver;
            this.ioValue = ioValue;
        }

        public T0 OutputDriver { get {return outputDriver;}}

        public T1 io { get {return ioValue;}}

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            // The as cast returns null for null, for any other type and for other type arguments,
            // so each of those compares unequal.
            AssistantStreamDirectoryManager<T0, T1> other = value as AssistantStreamDirectoryManager<T0, T1>;
            return other != null &&
                   System.Collections.Generic.EqualityComparer<T0>.Default.Equals(outputDriver, other.outputDriver) &&
                   System.Collections.Generic.EqualityComparer<T1>.Default.Equals(ioValue, other.ioValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            // Each part's hash is folded in by multiplying the running value by a fixed constant
            // and adding the part's hash, in the same order as Equals checks them. Unchecked lets
            // the arithmetic wrap instead of throwing on overflow.
            return                                           (unchecked(-177864083 * -1521134295 +
                                        System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode (outputDriver)) * -1521134295 +
                 System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode (ioValue))                  ;
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            // Doubled braces print as literal braces, so values 5 and 7 give "{ OutputDriver = 5,
            // io = 7 }"; a null part prints as an empty slot.
            return string.Format ((System.IFormatProvider) null, "{{ OutputDriver = {0}, io = {1} }}", outputDriver?.ToString (), ioValue?.ToString ());
        }
    }

}
