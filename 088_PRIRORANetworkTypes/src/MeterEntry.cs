/*
 * Identifies one meter by domain, meter type, meter number and leg. It is a value that cannot be
 * changed after construction, and its private fields are serialized directly under protobuf tags 1
 * to 4. Equality compares all four fields through the == operator, which both Equals overloads
 * use, and GetHashCode mixes the same four fields.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public struct MeterEntry : IEquatable<MeterEntry>
    {
        /// <summary>
        /// This field is never assigned, so it holds MeterDomain's default value. The
        /// three-argument constructor uses it, and BlankMeterEntry, being all-default, carries the
        /// same domain.
        /// </summary>
        public static readonly MeterDomain DefaultOriginId;
        public static MeterEntry BlankMeterEntry { get; } = new MeterEntry();

        [ProtoMember(1)]
        [DataMember]
        private MeterDomain m_domainId;

        [ProtoMember(2)]
        [DataMember]
        private short m_meterType;

        [ProtoMember(3)]
        [DataMember]
        private int m_meterNum;

        [ProtoMember(4)]
        [DataMember]
        private int m_meterLeg;

        public MeterDomain DomainId => m_domainId;

        public short MeterType => m_meterType;

        public int MeterNum => m_meterNum;

        public int MeterLeg => m_meterLeg;

        public MeterEntry(short meterType, int meterNum, int meterLeg = 0)
        {
            m_domainId = DefaultOriginId;
            m_meterType = meterType;
            m_meterNum = meterNum;
            m_meterLeg = meterLeg;
        }

        public MeterEntry(MeterDomain domainId, short meterType, int meterNum, int meterLeg = 0)
        {
            m_domainId = domainId;
            m_meterType = meterType;
            m_meterNum = meterNum;
            m_meterLeg = meterLeg;
        }

        public bool Equals(MeterEntry other)
        {
            return this == other;
        }
        public override bool Equals(object obj)
        {
            // A non-MeterEntry argument never compares equal.
            return obj is MeterEntry && this.Equals((MeterEntry)obj);
        }

        public override int GetHashCode()
        {
            // Example with a domain whose numeric value is 1, type 2, number 3 and leg 4: 1 * 23 =
            // 23, 23 ^ 2 = 21, 21 * 23 = 483, 483 ^ 3 = 480, 480 * 23 = 11040, 11040 ^ 4 = 11044.
            var hashcode = (short)(m_domainId) * 23;
            unchecked
            {
                hashcode = ((hashcode ^ m_meterType) * 23 ^ m_meterNum) * 23 ^ m_meterLeg;
            }
            return hashcode;
        }

        public static bool operator == (MeterEntry structA, MeterEntry structB)
        {
            return structA.m_domainId == structB.m_domainId
                && structA.m_meterType == structB.m_meterType
                && structA.m_meterNum == structB.m_meterNum
                && structA.m_meterLeg == structB.m_meterLeg;
        }

        public static bool operator != (MeterEntry structA, MeterEntry structB)
        {
            return !(structA == structB);
        }

        public override string ToString()
        {
            // Joins the four fields with dots in declaration order, so the entry traced in
            // GetHashCode prints its domain followed by .2.3.4.
            return $"{m_domainId}.{m_meterType}.{m_meterNum}.{m_meterLeg}";
        }
    }
}
