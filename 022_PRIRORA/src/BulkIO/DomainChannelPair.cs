/*
 * Immutable generic pair of a host domain and a device channel with value equality and text form;
 * BulkIODeviceDriver.BuildRedirections zips host domains with device components into these pairs
 * and then keys a dictionary from them.
 */
namespace BulkIO
{
    internal sealed class DomainChannelPair<TDomain, TComponent>
    {
        public TDomain hostDomain
        {
            get
            {
                return this.domainValue;
            }
        }

        public TComponent deviceChannel
        {
            get
            {
                return this.componentValue;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TDomain domainValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly TComponent componentValue;

        [System.Diagnostics.DebuggerHidden]
        public DomainChannelPair(TDomain hostDomain, TComponent deviceChannel)
        {
            this.domainValue = hostDomain;
            this.componentValue = deviceChannel;
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object value)
        {
            DomainChannelPair<TDomain, TComponent> other = value as DomainChannelPair<TDomain, TComponent>;
            // Matches only another instance of the same closed generic type, comparing domain
            // first and then channel with the default comparers; null or a foreign type yields
            // false.
            return other != null && System.Collections.Generic.EqualityComparer<TDomain>.Default.Equals(this.domainValue, other.domainValue) && System.Collections.Generic.EqualityComparer<TComponent>.Default.Equals(this.componentValue, other.componentValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Fixed seed combined by multiply-and-add with the domain hash and then the channel
            // hash; null members hash as 0, so two pairs of nulls hash and compare equal.
            return (unchecked(1564244967 * -1521134295) + System.Collections.Generic.EqualityComparer<TDomain>.Default.GetHashCode(this.domainValue)) * -1521134295 + System.Collections.Generic.EqualityComparer<TComponent>.Default.GetHashCode(this.componentValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Null members print as empty text, for example "{ hostDomain = , deviceChannel = X
            // }".
            string domainText = this.domainValue != null ? this.domainValue.ToString() : null;
            string componentText = this.componentValue != null ? this.componentValue.ToString() : null;
            return string.Format((System.IFormatProvider)null, "{{ hostDomain = {0}, deviceChannel = {1} }}", new object[] { domainText, componentText });
        }
    }
}
