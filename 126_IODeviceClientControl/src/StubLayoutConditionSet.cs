/*
 * Immutable pair of generic values set by the constructor and read through two properties;
 * equality, hashing and text form each use both values via their default comparers.
 */
namespace IODevice.ClientControl
{
    internal sealed class StubLayoutConditionSet<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 wrapperLength;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 wrapperAvailable;

        [System.Diagnostics.DebuggerHidden]
        public StubLayoutConditionSet(T0 wrapperLength, T1 wrapperAvailable)
        {
            this.wrapperLength = wrapperLength;
            this.wrapperAvailable = wrapperAvailable;
        }

        public T0 classification => wrapperLength;

        public T1 handler => wrapperAvailable;


        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as-cast gives null for any other type, including pairs with other type
            // arguments, so those compare unequal.
            StubLayoutConditionSet<T0, T1> d = value as StubLayoutConditionSet<T0, T1>;
            return d != null && (System.Collections.Generic.EqualityComparer<T0>.Default.Equals(wrapperLength, d.wrapperLength) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperAvailable, d.wrapperAvailable));
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed times the multiplier, then adds each component's hash in
            // turn, so swapping the two values changes the result.
            return (unchecked(-1509531970 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(wrapperLength)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperAvailable);
        }

        /// <summary>
        /// Doubled braces print literally and a null component prints as empty, so (3, null) gives
        /// { classification = 3, handler = }.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => string.Format(null, "{{ classification = {0}, handler = {1} }}", new object[]
{
                wrapperLength?.ToString(),
                wrapperAvailable?.ToString()
});
    }
}
