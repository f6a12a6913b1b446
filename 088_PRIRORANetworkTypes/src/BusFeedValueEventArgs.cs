using System;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(BusEffectiveFeedValueEventArgs))]
    public class BusFeedValueEventArgs : EnumValueEventArgs<BusFeedPoint>
    {
        private static readonly BusFeedValueEventArgs[] s_cachedInstances;
        static BusFeedValueEventArgs()
        {
            // The enum values must run 0, 1, 2 and so on without gaps, because each value is used
            // directly as an array index.
            var values = Enum.GetValues(typeof (BusFeedPoint)).Cast<BusFeedPoint>().ToArray();
            var numValues = values.Length;
            for(var index = 0; index < numValues; ++index)
                PriroraAssert.Assert((int)values[index] == index, "BusFeedPoint entries are not contiguous");

            // Pre-allocate the cached EventArgs
            s_cachedInstances = new BusFeedValueEventArgs[numValues];
            // One read-only instance is built for each feed point, so shared lookups never
            // allocate.
            foreach (var busFeedPoint in values)
                s_cachedInstances[(int) busFeedPoint] = new BusFeedValueEventArgs(busFeedPoint);
        }


        public static BusFeedValueEventArgs GetSharedValueEventArgs(BusFeedPoint busFeedValue)
        {
            // A value outside the enum's range throws IndexOutOfRangeException.
            return s_cachedInstances[(int)busFeedValue];
        }

        internal override EnumValueEventArgs GetSharedValueEventArgs()
        {
            // Instances of exactly this class are read-only, so they can be shared.
            if (GetType() == typeof(BusFeedValueEventArgs))
                return BusFeedValueEventArgs.GetSharedValueEventArgs(BusFeedValue);

            // Derived classes may carry further state, so no shared instance is offered for them.
            return null;
        }

        public BusFeedPoint BusFeedValue { get { return EnumValue; } }

        public BusFeedValueEventArgs(BusFeedPoint busFeedValue)
            : base(busFeedValue)
        {
        }

        // Parameterless constructor for protobuf
        public BusFeedValueEventArgs()
        {
        }


        // Convert the supplied value to the "effective" value per the supplied context.
        public virtual BusFeedPoint GetEffectiveFeedPoint()
        {
            var result = BusFeedValue;
            // Without a destination context, UseDestDefault has nothing to resolve to, so it
            // becomes NoFeedPoint.
            if (result == BusFeedPoint.UseDestDefault)
                result = BusFeedPoint.NoFeedPoint;
            return result;
        }

        public override string ToDisplayString()
        {
            // The enum value has so convenient string identifier already, use that.
            return BusFeedValue.ToString();
        }


        public bool Equals(BusFeedValueEventArgs other)
        {
            if (other == null) return false;
            if (other.GetType() != GetType()) return false;

            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            // The reference check is done only in this overload. Equals(BusFeedValueEventArgs)
            // goes straight to the type and base comparison.
            if (ReferenceEquals(obj, this)) return true;
            return Equals(obj as BusFeedValueEventArgs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
