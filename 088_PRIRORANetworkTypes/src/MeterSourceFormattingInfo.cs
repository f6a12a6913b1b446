/*
 * Positions and labels one meter source with a component type, X, Y and Z coordinates and a label.
 * The values are exposed read-only and serialized under protobuf tags 1 to 5.
 */
namespace PRIRORA.NetworkTypes
{
    using System.Runtime.Serialization;
    using ProtoBuf;
    using PRIRORA.UtilsLib;

    [ProtoContract]
    [DataContract]
    public struct MeterSourceFormattingInfo
    {
        [DataMember]
        [ProtoMember(1)]
        private FormatComponentType m_componentType;

        [DataMember]
        [ProtoMember(2)]
        private double m_xPos;

        [DataMember]
        [ProtoMember(3)]
        private double m_yPos;

        [DataMember]
        [ProtoMember(4)]
        private double m_zPos;

        [DataMember]
        [ProtoMember(5)]
        private string m_label;

        public FormatComponentType ComponentType => m_componentType;
        public double XPos => m_xPos;
        public double YPos => m_yPos;
        public double ZPos => m_zPos;

        public string Label => m_label;

        public MeterSourceFormattingInfo(string label, FormatComponentType formatComponentType, double xPos = 0.0, double yPos = 0.0, double zPos = 0.0)
        {
            m_label = label;
            m_componentType = formatComponentType;
            m_xPos = xPos;
            m_yPos = yPos;
            m_zPos = zPos;

            // The assertions run after the fields are assigned: X must lie between -1 and 1, and Y
            // between 0 and 1, so (0.5, 1.2) trips the Y check. A default-constructed struct skips
            // these checks and has a null label.
            PriroraAssert.Assert(XPos >= -1.0);
            PriroraAssert.Assert(XPos <= 1.0);
            PriroraAssert.Assert(YPos >= 0.0);
            PriroraAssert.Assert(YPos <= 1.0);
            PriroraAssert.Assert(yPos >= 0.0);
            PriroraAssert.Assert(yPos <= 1.0);
        }

        /// <summary>
        /// Shared default with an empty label, the Xyz component type and all coordinates at zero,
        /// which passes the range checks.
        /// </summary>
        public static MeterSourceFormattingInfo FormatUnawareFormattingInfo { get; } = new MeterSourceFormattingInfo(string.Empty, FormatComponentType.Xyz, 0.0, 0.0, 0.0);
    }
}
