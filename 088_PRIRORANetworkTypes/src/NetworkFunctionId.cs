/*
 * Extends FunctionId with the location of the function. The inherited hash covers only the four
 * base parts, so equality, the hash code and interning all add the location on top. Equals needs
 * the same type, hash and location, and Intern keeps a separate dictionary per location. Both
 * CloneAndModify overloads build NetworkFunctionId copies that carry a location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public partial class NetworkFunctionId : FunctionId
    {
        /// <summary>
        /// Serialized as member 1 of this type's own protobuf contract, separate from FunctionId's
        /// members.
        /// </summary>
        [DataMember] [ProtoMember(1)] private readonly AssignerFunctionLocation m_location;

        public NetworkFunctionId(string name, AssignerRegularity regularity, int regular, int index,
                                   AssignerFunctionLocation location)
            :
            base(name, regularity, regular, index)
        {
            m_location = location;
        }

        /// <summary>
        /// A copy of functionId with each given part replaced; a null part keeps functionId's, and
        /// a null location keeps its location when it has one,
        /// else names the program's own (Here), as ConnectedAssigner takes a plain id.
        /// </summary>
        public NetworkFunctionId(FunctionId functionId, string name = null, AssignerRegularity? regularity = null,
                                 int? regular = null, int? index = null, AssignerFunctionLocation? location = null)
            :
            base(functionId, name, regularity, regular, index)
        {
            m_location = location ?? (functionId as NetworkFunctionId)?.Location ?? AssignerFunctionLocation.Here;
        }

        // Parameterless constructor for XmlSerializer
        public NetworkFunctionId()
        {
        }

        public override FunctionId CloneAndModify(
            string name = null,
            AssignerRegularity? regularity = null,
            int? regular = null,
            int? index = null)
        {
            // Keeps this id's location, so a clone made through a FunctionId reference stays at
            // the same location.
            return new NetworkFunctionId(this, name, regularity, regular, index, Location);
        }

        public virtual NetworkFunctionId CloneAndModify(
            string name = null,
            AssignerRegularity? regularity = null,
            int? regular = null,
            int? index = null,
            AssignerFunctionLocation? location = null)
        {
            // A null location here falls back to this id's own location through the constructor.
            return new NetworkFunctionId(this, name, regularity, regular, index, location);
        }

        public AssignerFunctionLocation Location => m_location;

        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            sb.Append(" ").Append(Location);
            return sb.ToString();
        }

        public bool DetailsAreEqual(NetworkFunctionId other)
        {
            // The base method compares name, regular, regularity and index; other must not be
            // null.
            if (!base.DetailsAreEqual(other)) return false;

            return m_location == other.m_location;
        }

        public bool Equals(NetworkFunctionId other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(other, this))
                return true;

            if (other.GetType() != GetType())
                return false;

            // The base check covers only the hash of the four parts, so location is compared
            // separately.
            if (!base.Equals(other))
                return false;

            return m_location.Equals(other.Location);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NetworkFunctionId);
        }

        public override int GetHashCode()
        {
            // The location's integer value is XORed into the folded base hash.
            return base.GetHashCode()
                   ^ Convert.ToInt32(m_location, CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// One dictionary per location, because ids that differ only in location share a HashU64.
        /// </summary>
        private static readonly Dictionary<AssignerFunctionLocation, Dictionary<ulong, NetworkFunctionId>>
            s_internStore;

        static NetworkFunctionId()
        {
            s_internStore = new Dictionary<AssignerFunctionLocation, Dictionary<ulong, NetworkFunctionId>>();
            // Every defined location gets its dictionary up front, so the lookup in Intern needs
            // no existence check; an undefined location value throws there.
            foreach (AssignerFunctionLocation location in Enum.GetValues(typeof(AssignerFunctionLocation)))
                s_internStore.Add(location, new Dictionary<ulong, NetworkFunctionId>());
        }

        /// <summary>
        /// Counted separately from FunctionId's hits.
        /// </summary>
        private static int s_cacheHits;

        public override FunctionId Intern()
        {
            // Only exact NetworkFunctionId instances are stored.
            if (GetType() != typeof(NetworkFunctionId))
                return this;

            var internDict = s_internStore[Location];

            NetworkFunctionId networkFunctionId;
            // A hit returns the first instance with this hash at this location.
            if (internDict.TryGetValue(HashU64, out networkFunctionId))
            {
                s_cacheHits++;
                return networkFunctionId;
            }

            internDict.Add(HashU64, this);
            return this;
        }

        /// <summary>
        /// Prints this type's hit count and the stored count for each location.
        /// </summary>
        public static void ShowCacheStats()
        {
            Console.WriteLine("Cache Hits: {0}", s_cacheHits);
            foreach (var kvp in s_internStore)
                Console.WriteLine("Dictionary {0}: count {1}", kvp.Key, kvp.Value.Count);
        }

    }
}
