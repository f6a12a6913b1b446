/*
 * Immutable pair of an RX channel value and a subscription value with value-based equality,
 * hashing and a readable ToString, so two instances holding equal values act as the same key.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class PathInvoker<T0, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 rxChannelValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 subscriptionValue;
        [System.Diagnostics.DebuggerHidden]
        public PathInvoker(T0 rxChannel, T1 subscription)
        {
            this.rxChannelValue = rxChannel;
            this.subscriptionValue = subscription;
        }
        public T0 rxChannel => rxChannelValue;
        public T1 subscription => subscriptionValue;
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value) => value is PathInvoker<T0, T1> other && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(rxChannelValue, other.rxChannelValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(subscriptionValue, other.subscriptionValue);
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => (unchecked((-1538211788 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(rxChannelValue))) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(subscriptionValue);
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => $"{{ {"rxChannel"} = {rxChannelValue}, {"subscription"} = {subscriptionValue} }}";
    }
}
