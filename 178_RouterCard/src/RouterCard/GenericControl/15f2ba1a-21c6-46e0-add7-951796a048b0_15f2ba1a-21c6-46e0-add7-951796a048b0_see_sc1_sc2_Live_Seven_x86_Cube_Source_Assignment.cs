/*
 * Two immutable generic pairs with value equality. Each stores two readonly values that are set
 * once by its constructor and exposed through read-only properties. Each renders itself as "{ name
 * = value, name = value }" and compares and hashes member by member with the default equality
 * comparers, so equal contents make equal keys in dictionaries or groupings. The debugger
 * attributes hide the backing fields and step over the generated members.
 */
#pragma warning disable 1591

namespace RouterCard.GenericControl {
    internal sealed class DeviceFunctionsPair<T0, T1> {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 deviceValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 functionsValue;
        [System.Diagnostics.DebuggerHidden]
        public DeviceFunctionsPair(T0 device, T1 functions) {
            this.deviceValue = device;
            this.functionsValue = functions;
        }
        public T0 device { get { return this.deviceValue; } }
        public T1 functions { get { return this.functionsValue; } }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // For a generic member this binds to StringBuilder.Append(object), which appends
            // nothing for null, so a pair of null and 5 prints "{ device = , functions = 5 }".
            sb.Append(value: @"{ device = "); sb.Append(value: this.deviceValue); sb.Append(value: @", functions = "); 
            sb.Append(value: this.functionsValue);
            sb.Append(value: @" }");
            return sb.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            // The "as" cast yields null for any other type, including a pair with different type
            // arguments, so such comparisons return false rather than throwing.
            DeviceFunctionsPair<T0, T1> that = value as DeviceFunctionsPair<T0, T1>;
            return that != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.deviceValue, that.deviceValue)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.functionsValue, that.functionsValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int hash = -439306274;
            // The running hash is multiplied before each member is added, so a member's position
            // affects the result, and overflow wraps silently in the default unchecked context; a
            // null member adds the comparer's hash for null, which is zero.
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.deviceValue);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.functionsValue);
            return hash;
        }
    }
    internal sealed class AdcSlotPair<T0, T1> {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 adcValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 slotValue;
        [System.Diagnostics.DebuggerHidden]
        public AdcSlotPair(T0 adc, T1 slot) {
            this.adcValue = adc;
            this.slotValue = slot;
        }
        public T0 adc { get { return this.adcValue; } }
        public T1 slot { get { return this.slotValue; } }
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(value: @"{ adc = "); sb.Append(value: this.adcValue); sb.Append(value: @", slot = "); 
            sb.Append(value: this.slotValue);
            sb.Append(value: @" }");
            return sb.ToString();
        }
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) {
            // Two pairs whose members are both null compare equal, because the default comparer
            // treats two nulls as equal.
            AdcSlotPair<T0, T1> that = value as AdcSlotPair<T0, T1>;
            return that != null
                && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.adcValue, that.adcValue)
                && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.slotValue, that.slotValue);
        }
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() {
            int hash = -1129128693;
            // The same multiply-then-add scheme as the other pair, with a different seed, so the
            // two pair types holding equal values will usually hash differently.
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.adcValue);
            hash = hash * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.slotValue);
            return hash;
        }
    }
}

#pragma warning restore 1591
