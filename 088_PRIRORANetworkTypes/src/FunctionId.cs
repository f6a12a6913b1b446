/*
 * Identifies a function by name, regularity, regular number and index, keeping a 64-bit hash of
 * those parts as its identity for Equals and GetHashCode. Copies can change selected parts through
 * the nullable-argument constructor or CloneAndModify, and both recompute the hash. Intern
 * collapses instances of exactly FunctionId that share a hash onto the first one seen, using a
 * static dictionary, and counts the hits. NetworkFunctionId overrides both CloneAndModify and
 * Intern.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using ProtoBuf;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Hashing;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(NetworkFunctionId))]
    [KnownType(typeof(NetworkFunctionId))]
    public partial class FunctionId
    {
        [DataMember] [ProtoMember(1)] private readonly string m_name;
        [DataMember] [ProtoMember(2)] private readonly AssignerRegularity m_regularity;
        [DataMember] [ProtoMember(3)] private readonly int m_regular;
        [DataMember] [ProtoMember(4)] private readonly int m_index;
        [DataMember] [ProtoMember(5)] private readonly ulong m_hashU64;

        /// <summary>
        /// Number of Intern calls that returned an earlier instance; ShowCacheStats reports it.
        /// </summary>
        private static int s_cacheHits;

        public FunctionId(string name, AssignerRegularity regularity, int regular, int index)
        {
            m_name = String.Intern(name);
            m_regular = regular;
            m_regularity = regularity;
            m_index = index;
            // The hash is computed from the constructor arguments, so any id with the same four
            // parts gets the same value.
            m_hashU64 = GetHashCodeU64(name, regularity, regular, index);
        }

        /// <summary>
        /// An id of index 0, of regular 0 unless one is given: the short form its callers use.
        /// </summary>
        public FunctionId(string name, AssignerRegularity regularity, int regular = 0)
            : this(name, regularity, regular, 0)
        {
        }

        /// <summary>
        /// A copy of functionId with each given part replaced; a null part keeps functionId's.
        /// </summary>
        public FunctionId(FunctionId functionId, string name, AssignerRegularity? regularity = null, int? regular = null, int? index = null)
            : this(name ?? functionId.m_name, regularity ?? functionId.m_regularity, regular ?? functionId.m_regular, index ?? functionId.m_index)
        {
        }

        /// <summary>
        /// Copies the stored hash instead of recomputing it.
        /// </summary>
        public FunctionId(FunctionId functionId)
        {
            m_name = functionId.m_name;
            m_regular = functionId.m_regular;
            m_regularity = functionId.m_regularity;
            m_index = functionId.m_index;
            m_hashU64 = functionId.m_hashU64;
        }

        /// <summary>
        /// For example, CloneAndModify(index: 2) keeps name, regularity and regular and yields
        /// index 2 with a freshly computed hash; NetworkFunctionId overrides this to keep its
        /// location.
        /// </summary>
        public virtual FunctionId CloneAndModify(
            string name = null,
            AssignerRegularity? regularity = null,
            int? regular = null,
            int? index = null)
        {
            return new FunctionId(this, name, regularity, regular, index);
        }

        // Parameterless constructor for protobuf
        public FunctionId()
        {
        }

        public string Name => m_name;
        public int Regular => m_regular;
        public AssignerRegularity Regularity => m_regularity;
        public int Index => m_index;
        public ulong HashU64 => m_hashU64;

        public override string ToString()
        {
            var sb = new StringBuilder("\"", 128);
            sb.Append(Name).Append("\" ").Append(Regularity).Append(" ").Append(Regular).Append(" ").Append(Index);
            return sb.ToString();
        }

        /// <summary>
        /// The parts are joined with no separator: name, regular, the regularity enum's ToString,
        /// then index.
        /// </summary>
        public string SignatureString()
        {
            var sb = new StringBuilder(Name, 64);
            sb.Append(Regular).Append(Regularity).Append(Index);
            return sb.ToString();
        }

        public static ulong GetHashCodeU64(string name, AssignerRegularity regularity, int regular, int index)
        {
            return JenkinsHash64.Calculate(name, AssignerRegularityHelper.HashName(regularity), regular, index);
        }

        public bool DetailsAreEqual(FunctionId other)
        {
            return m_name.Equals(other.m_name, StringComparison.Ordinal)
                   && m_regular == other.m_regular
                   && m_regularity == other.m_regularity
                   && m_index == other.m_index;
        }

        /// <summary>
        /// The same comparison as above, without needing a second id instance.
        /// </summary>
        public bool DetailsAreEqual(string name, AssignerRegularity regularity, int regular, int index)
        {
            return m_name.Equals(name, StringComparison.Ordinal)
                   && m_regular == regular
                   && m_regularity == regularity
                   && m_index == index;
        }


        public bool Equals(FunctionId other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.GetType() != GetType()) return false;

            // Same type and same 64-bit hash decide equality; unlike DetailsAreEqual, the fields
            // themselves are not compared.
            return m_hashU64 == other.m_hashU64;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FunctionId);
        }

        public override int GetHashCode()
        {
            // Folds the hash to 32 bits as (hash >> 32) ^ hash, then truncates, so
            // 0x00000001_00000002 gives 3.
            return (int)(m_hashU64 >> 32 ^ m_hashU64);
        }

        /// <summary>
        /// Maps each hash to the first FunctionId interned with it, shared by every caller in the
        /// process.
        /// </summary>
        private static readonly Dictionary<ulong, FunctionId> s_internStore = new Dictionary<ulong, FunctionId>();
        public virtual FunctionId Intern()
        {
            // Only instances of exactly this type are stored, so derived instances come back
            // unchanged unless they override Intern.
            if (GetType() != typeof(FunctionId))
                return this;

            FunctionId functionId;
            // On a hit the earlier instance is returned and this one is not stored.
            if (s_internStore.TryGetValue(HashU64, out functionId))
            {
                s_cacheHits++;
                return functionId;
            }

            // The first instance with a given hash becomes the one that later calls return.
            s_internStore.Add(HashU64, this);
            return this;
        }

        public static void ShowCacheStats()
        {
            Console.WriteLine("Cache Hits: {0}", s_cacheHits);
            Console.WriteLine("Dictionary count {0}", s_internStore.Count);
        }
    }
}
