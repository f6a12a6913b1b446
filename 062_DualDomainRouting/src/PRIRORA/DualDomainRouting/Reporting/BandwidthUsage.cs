/*
 * Holds an immutable pair of channels in use and a maximum, compared and hashed by both fields so
 * that unchanged usage can be detected and skipped.
 */
using System;

namespace PRIRORA.DualDomainRouting.Reporting
{
    public struct BandwidthUsage : IEquatable<BandwidthUsage>
    {
        private readonly uint _channelsInUse;
        private readonly uint _maximumBandwidth;

        public BandwidthUsage(uint channelsInUse, uint maximumBandwidth) : this()
        {
            _channelsInUse = channelsInUse;
            _maximumBandwidth = maximumBandwidth;
        }

        public uint ChannelsInUse
        {
            get { return _channelsInUse; }
        }

        public uint MaximumBandwidth
        {
            get { return _maximumBandwidth; }
        }

        public uint Headroom
        {
            // This is an unsigned subtraction that expects ChannelsInUse not to exceed
            // MaximumBandwidth; for example, 3 of 8 gives 5.
            get { return _maximumBandwidth - _channelsInUse; }
        }
        public bool Equals(BandwidthUsage other)
        {
            return _channelsInUse == other._channelsInUse && _maximumBandwidth == other._maximumBandwidth;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR keeps swapped pairs apart: 2/5 hashes to 799
                // and 5/2 to 1987. The unchecked block lets the product wrap.
                return ((int) _channelsInUse*397) ^ ((int) _maximumBandwidth);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // The exact type check rejects a boxed value of any other type before the unboxing
            // cast.
            return obj.GetType() == GetType() && Equals((BandwidthUsage) obj);
        }

        public override string ToString()
        {
            return String.Format("BandwidthUsage {0}/{1}", ChannelsInUse, MaximumBandwidth);
        }
    }
}
