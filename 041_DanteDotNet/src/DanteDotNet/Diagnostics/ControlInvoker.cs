/*
 * Immutable pair of a device value and a configs value with value-based equality, hashing and a
 * readable ToString, so two instances holding equal values act as the same key.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ControlInvoker<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 deviceValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 configsValue;
        [System.Diagnostics.DebuggerHidden]
        public ControlInvoker(T0 device, T1 configs)
        {
            this.deviceValue = device;
            this.configsValue = configs;
        }
        public T0 device => deviceValue;
        public T1 configs => configsValue;
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is ControlInvoker<T0, T1> other && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(deviceValue, other.deviceValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(configsValue, other.configsValue);
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked((-2132329431 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(deviceValue))) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(configsValue);
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => $"{{ {"device"} = {deviceValue}, {"configs"} = {configsValue} }}";
    }
}
