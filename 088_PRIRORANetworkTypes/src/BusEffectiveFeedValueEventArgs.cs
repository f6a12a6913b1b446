/*
 * Event args carrying a bus feed point together with the destination's default feed point and a
 * fader-relative setting, serializable through both DataContract and protobuf. The static
 * constructor checks that both enums run contiguously from zero, because their integer values
 * index a flat cache of shared instances. That cache has one slot per combination and is filled
 * lazily by GetSharedValueEventArgs. GetEffectiveFeedPoint resolves UseDestDefault to the carried
 * default instead of to the base class's NoFeedPoint.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class BusEffectiveFeedValueEventArgs : BusFeedValueEventArgs
    {
        /// <summary>
        /// Number of BusFeedPoint members, which is the size of both inner cache dimensions.
        /// </summary>
        private static readonly int s_numBusFeedPointEntries;
        /// <summary>
        /// One slot per (fader setting, default feed point, feed value) triple; a slot stays null
        /// until its triple is first requested.
        /// </summary>
        private static readonly BusEffectiveFeedValueEventArgs[] s_cachedInstances;

        [DataMember] [ProtoMember(1)] private readonly BusFeedPoint m_destDefaultFeedPoint;
        [DataMember] [ProtoMember(2)] private readonly BusFeedRelativeToFader m_feedRelativeToFader;

        static BusEffectiveFeedValueEventArgs()
        {
            var busFeedPointValues = Enum.GetValues(typeof(BusFeedPoint)).Cast<BusFeedPoint>().ToArray();
            s_numBusFeedPointEntries = busFeedPointValues.Length;
            // Enum values serve as array indices below, so each member must equal its position
            // 0..n-1; a gap would push an index past the end of the cache.
            for(var busFeedPoint = 0; busFeedPoint < s_numBusFeedPointEntries; ++busFeedPoint)
                PriroraAssert.Assert((int)busFeedPointValues[busFeedPoint] == busFeedPoint, "BusFeedPoint entries are not contiguous");

            var busFeedRelativeToFaderValues = Enum.GetValues(typeof(BusFeedRelativeToFader)).Cast<BusFeedRelativeToFader>().ToArray();
            var numBusFeedRelativeToFaderEntries = busFeedRelativeToFaderValues.Length;
            for(var index = 0; index < numBusFeedRelativeToFaderEntries; ++index)
                PriroraAssert.Assert((int)busFeedRelativeToFaderValues[index] == index, "BusFeedRelativeToFader entries are not contiguous");

            // Allocate the cache; the EventArgs themselves are created on demand.
            // The busFeedValue and destDefaultFeedPoint can theoretically be the same object (e.g. no feed point),
            // so allocate the full capacity for each anyway.
            s_cachedInstances = new BusEffectiveFeedValueEventArgs[s_numBusFeedPointEntries * s_numBusFeedPointEntries * numBusFeedRelativeToFaderEntries];
        }

        // This convenience method simply returns a linear index that results from an ND array of [#BusFeedRelativeToFader][#BusFeedPoint][#BusFeedPoint]
        // which is the same as a linear index that results from [#BusFeedRelativeToFader]x[#BusFeedPoint]x[#BusFeedPoint]
        private static int GetArrayIndexFromFeedPointsAndFeedRelativeToFader(
            BusFeedPoint busFeedValue, 
            BusFeedPoint destDefaultFeedPoint,
            BusFeedRelativeToFader feedRelativeToFader)
        {
            // With 4 feed points, fader setting 1, default 2 and value 3 give 1·16 + 2·4 + 3 = 27.
            return 
                ((int)feedRelativeToFader) * s_numBusFeedPointEntries * s_numBusFeedPointEntries
                + ((int)destDefaultFeedPoint) * s_numBusFeedPointEntries
                + ((int)busFeedValue);
        }

        public static BusEffectiveFeedValueEventArgs GetSharedValueEventArgs(BusFeedPoint busFeedValue, BusFeedPoint destDefaultFeedPoint, BusFeedRelativeToFader feedRelativeToFader)
        {
            var arrayIndex = GetArrayIndexFromFeedPointsAndFeedRelativeToFader(busFeedValue, destDefaultFeedPoint, feedRelativeToFader);
            // An undefined enum value can land outside the array, which throws
            // IndexOutOfRangeException, or it can land on another triple's slot.
            var cachedInstance = s_cachedInstances[arrayIndex];
            if (cachedInstance == null)
            {
                // The first request for a triple builds the instance; later requests return that
                // same object.
                cachedInstance = new BusEffectiveFeedValueEventArgs(busFeedValue, destDefaultFeedPoint, feedRelativeToFader);
                s_cachedInstances[arrayIndex] = cachedInstance;
            }

            return cachedInstance;
        }

        internal override EnumValueEventArgs GetSharedValueEventArgs()
        {
            // Instances of exactly this class are read-only, so they can be shared.
            if (GetType() == typeof(BusEffectiveFeedValueEventArgs))
                return BusEffectiveFeedValueEventArgs.GetSharedValueEventArgs(BusFeedValue, DestDefaultFeedPoint, FeedRelativeToFader);

            // Derived classes may carry further state, so no shared instance is offered for them.
            return null;
        }

        public BusFeedPoint DestDefaultFeedPoint { get { return m_destDefaultFeedPoint; } }
        public BusFeedRelativeToFader FeedRelativeToFader { get { return m_feedRelativeToFader; } }

        /// <summary>
        /// The feed value goes to the base class, which exposes it as BusFeedValue; the other two
        /// values are kept here.
        /// </summary>
        public BusEffectiveFeedValueEventArgs(BusFeedPoint busFeedValue, BusFeedPoint destDefaultFeedPoint, BusFeedRelativeToFader feedRelativeToFader)
            : base(busFeedValue)
        {
            m_destDefaultFeedPoint = destDefaultFeedPoint;
            m_feedRelativeToFader = feedRelativeToFader;
        }

        // Parameterless constructor for protobuf
        public BusEffectiveFeedValueEventArgs()
        {
        }

        public override string ToString()
        {
            return base.ToString() + $" (default: {DestDefaultFeedPoint}) {FeedRelativeToFader}";
        }

        public override BusFeedPoint GetEffectiveFeedPoint()
        {
            BusFeedPoint effectiveFeedPoint;
            // Only UseDestDefault is replaced; if the carried default is itself UseDestDefault,
            // that value comes back unchanged.
            if (BusFeedValue == BusFeedPoint.UseDestDefault)
                effectiveFeedPoint = DestDefaultFeedPoint;
            else
                effectiveFeedPoint = BusFeedValue;
            return effectiveFeedPoint;
        }
    }
}
