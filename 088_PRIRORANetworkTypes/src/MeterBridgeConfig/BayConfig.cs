/*
 * Describes one bay of the meter bridge: its slot layout, the screen it sits on, an Id, and the
 * focus meter's regularity and regular number. XmlSerializer, DataContract and protobuf-net all
 * read and write it. Slots is the layout; MeterSlots holds MeterSlotConfig entries that
 * MeterBridgeConfiguration.UpdateForCurrentVersion turns into Slots before setting MeterSlots to
 * null.
 */
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [Serializable]
    [Obfuscation(Exclude = true, Feature = "renaming")]
    [DataContract]
    [ProtoContract]
    public class BayConfig
    {
        [DataMember]
        [ProtoMember(1)]
        public MeterSlotConfig[] MeterSlots { get; set; }
        
        [XmlAttribute]
        [DataMember]
        [ProtoMember(2)]
        public Int32 Screen { get; set; }

        [XmlIgnore]
        [DataMember]
        [ProtoMember(3)]
        public AssignerRegularity FocusMeterRegularity { get; set; }

        /// <summary>
        /// XML carries the enum only through this string, under the attribute name
        /// FocusMeterRegularity, because the enum property itself is XmlIgnore. The setter uses
        /// Enum.Parse, so an unknown name or null throws.
        /// </summary>
        [XmlAttribute("FocusMeterRegularity")]
        [DataMember]
        [ProtoMember(4)]
        public String FocusMeterRegularityString
        {
            get => FocusMeterRegularity.ToString();
            set => FocusMeterRegularity = (AssignerRegularity)Enum.Parse(typeof(AssignerRegularity), value);
        }

        [XmlAttribute]
        [DataMember]
        [ProtoMember(5)]
        public Int32 FocusMeterRegular { get; set; }

        /// <summary>
        /// Id is not written to XML, so after XML loading it keeps the constructor's value: zero
        /// from the parameterless constructor. TryGetRemappedBay later overwrites it with the
        /// 1-based screen id.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [ProtoMember(6)]
        public Int32 Id { get; set; }

        public BayConfig()
        {
            Slots = Array.Empty<SlotConfig>();
            MeterSlots = Array.Empty<MeterSlotConfig>();
        }

        private SlotConfig[] m_slots;

        [DataMember]
        [ProtoMember(7)]
        public SlotConfig[] Slots
        {
            get => m_slots;
            set => m_slots = value;
        }

        public BayConfig(SlotConfig[] slots, AssignerRegularity focusRegularity, Int32 focusRegular, Int32 screen)
        {
            Slots = slots;
            FocusMeterRegularity = focusRegularity;
            FocusMeterRegular = focusRegular;
            Screen = screen;
            Id = screen;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this sets MeterSlots to null rather than empty, so
        /// UpdateForCurrentVersion leaves this bay's Slots alone; Id follows the screen number.
        /// </summary>
        public static BayConfig GetDefault(Int32 screen)
        {
            return new BayConfig
            {
                MeterSlots = null,
                Screen = screen,
                Slots = Array.Empty<SlotConfig>(),
                FocusMeterRegularity = AssignerRegularity.NotSet,
                FocusMeterRegular = AssignerRegularityHelper.Min(AssignerRegularity.NotSet),
                Id = screen
            };
        }
    }
}
