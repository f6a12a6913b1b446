/*
 * Value event args holding a list of MirrorRoutingInfo entries, each pairing a destination list
 * with a source list of the same length. Both classes compare by ordered sequence equality of
 * their lists and build an order-sensitive hash from the element hashes, so the same entries in
 * another order are not equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class MirrorRouteDestListValueEventArgs : ValueEventArgs, IEquatable<MirrorRouteDestListValueEventArgs>
    {
        [DataContract]
        [ProtoContract]
        public class MirrorRoutingInfo : IEquatable<MirrorRouteDestListValueEventArgs.MirrorRoutingInfo>
        {
            [DataMember] [ProtoMember(1)] private readonly List<RegularityRegularAndIndex> m_destinations;
            /// <summary>
            /// Kept the same length as m_destinations, which the constructor asserts.
            /// </summary>
            [DataMember] [ProtoMember(2)] private readonly List<RegularityRegularAndIndex> m_sources;
            public IReadOnlyList<RegularityRegularAndIndex> Destinations => m_destinations;
            public IReadOnlyList<RegularityRegularAndIndex> Sources => m_sources;

            /// <summary>
            /// Starts with two empty lists, which passes the equal-length check.
            /// </summary>
            public MirrorRoutingInfo()
                : this(new List<RegularityRegularAndIndex>(), new List<RegularityRegularAndIndex>())
            {
            }

            public MirrorRoutingInfo(List<RegularityRegularAndIndex> destinations,
                                          List<RegularityRegularAndIndex> sources)
            {
                PriroraAssert.Assert(destinations.Count == sources.Count);
                // The lists are stored by reference, not copied, so later changes made by the
                // caller show through Destinations and Sources.
                m_destinations = destinations;
                m_sources = sources;
            }

            public override string ToString()
            {
                return m_destinations.AsString(false, false, ", ", null, null)
                    + " (source: "
                    + m_sources.AsString(false, false, ", ", null, null)
                    + ")";
            }

            public bool Equals(MirrorRouteDestListValueEventArgs.MirrorRoutingInfo other)
            {
                if (other == null) return false;
                if (ReferenceEquals(other, this)) return true;
                if (other.GetType() != GetType()) return false;

                // Compares element by element, in order, using RegularityRegularAndIndex equality.
                return m_destinations.SequenceEqual(other.m_destinations)
                       && m_sources.SequenceEqual(other.m_sources);
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as MirrorRouteDestListValueEventArgs.MirrorRoutingInfo);
            }

            public override int GetHashCode()
            {
                var hash = 0;
                // Computes (hash * 17) ^ element hash. Elements hashing 1 then 2 give 1, then 17 ^
                // 2 = 19, while 2 then 1 give 2, then 34 ^ 1 = 35.
                foreach (var rra in m_destinations) hash = hash * 17 ^ rra.GetHashCode();
                foreach (var rra in m_sources) hash = hash * 17 ^ rra.GetHashCode();
                return hash;
            }
        }

        [DataMember] [ProtoMember(1)] private readonly List<MirrorRoutingInfo> m_mirrorRoutingList;

        public IReadOnlyList<MirrorRoutingInfo> MirrorRoutingList => m_mirrorRoutingList;

        public MirrorRouteDestListValueEventArgs()
            : this(new List<MirrorRoutingInfo>())
        {
        }

        /// <summary>
        /// A null list is rejected by assertion, and the list is kept by reference.
        /// </summary>
        public MirrorRouteDestListValueEventArgs(List<MirrorRoutingInfo> mirrorRoutingList)
        {
            PriroraAssert.Assert(mirrorRoutingList != null);
            m_mirrorRoutingList = mirrorRoutingList;
        }
        
        public override string ToString()
        {
            return base.ToString() + " " + m_mirrorRoutingList.AsString(true, false, " ", null, null);
        }

        public bool Equals(MirrorRouteDestListValueEventArgs other)
        {
            if (other == null) return false;
            if (ReferenceEquals(other, this)) return true;
            if (other.GetType() != GetType()) return false;

            // Compares the routing entries in order with MirrorRoutingInfo.Equals.
            return MirrorRoutingList.SequenceEqual(other.MirrorRoutingList);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MirrorRouteDestListValueEventArgs);
        }

        public override int GetHashCode()
        {
            var hash = 0;
            // Uses the same order-sensitive combination as MirrorRoutingInfo, over each entry's
            // hash.
            foreach (var mri in MirrorRoutingList) hash = hash * 17 ^ mri.GetHashCode();
            return hash;
        }
    }
}
