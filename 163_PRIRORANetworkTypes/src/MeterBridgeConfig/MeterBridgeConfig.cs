/*
 * BayConfig describes one bay: its slots, meter slots, screen number, id and focus meter settings,
 * and is marked for data contract, protobuf and XML serialization, while FxSlotConfig adds a rack
 * slot number to SlotConfig. XML stores the focus regularity enum as a string attribute through a
 * wrapper property. GetDefault builds an empty bay for a screen.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using ProtoBuf;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using Options;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig {
    [DataContract]
    [ProtoContract]
    [Serializable]
    public class BayConfig {
        private SlotConfig[] m_slots;
        public BayConfig() {
            this.Slots = Array.Empty<SlotConfig>();
            this.MeterSlots = Array.Empty<MeterSlotConfig>();
        }

        /// <summary>
        /// This constructor does not run the parameterless one, so MeterSlots stays null, and Id is
        /// set to the screen number.
        /// </summary>
        public BayConfig( SlotConfig[] slots, AssignerRegularity focusRegularity, int focusRegular, int screen ) {
            this.Slots                 = slots;
            this.FocusMeterRegularity  = focusRegularity;
            this.FocusMeterRegular     = focusRegular;
            this.Screen = screen;
            this.Id = screen;
        }

        [DataMember]
        [ProtoBuf.ProtoMember( 1 )]
        public MeterSlotConfig[] MeterSlots { get; set; }

        [XmlAttribute]
        [DataMember]
        [ProtoBuf.ProtoMember( 2 )]
        public int Screen { get; set; }

        [XmlIgnore]
        [DataMember]
        [ProtoBuf.ProtoMember( 3 )]
        public AssignerRegularity FocusMeterRegularity { get; set; }

        /// <summary>
        /// The enum property is ignored by XML, so XML reads and writes the focus regularity only
        /// through this string.
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember( 4 )]
        [XmlAttribute( "FocusMeterRegularity" )]
        public string FocusMeterRegularityString {
            get { return this.FocusMeterRegularity.ToString(); }
            // Enum.Parse is case-sensitive here and throws on null or on a name that is not an
            // AssignerRegularity member.
            set { this.FocusMeterRegularity = (AssignerRegularity)Enum.Parse( typeof( AssignerRegularity ), value ); }
        }

        [XmlAttribute]
        [DataMember]
        [ProtoBuf.ProtoMember( 5 )]
        public int FocusMeterRegular { get; set; }

        /// <summary>
        /// Because XML skips Id, a bay loaded from XML keeps the default Id of 0.
        /// </summary>
        [XmlIgnore]
        [DataMember]
        [ProtoBuf.ProtoMember( 6 )]
        public int Id { get; set; }

        [DataMember]
        [ProtoBuf.ProtoMember( 7 )]
        public SlotConfig[] Slots {
            get { return this.m_slots; }
            set {
                this.m_slots = value;
            }
        }

        public static BayConfig GetDefault( int screen ) {
            // MeterSlots is null here, unlike the empty array from the parameterless constructor,
            // and FocusMeterRegular takes the helper's minimum for NotSet.
            var blockConfig = new BayConfig() {
                MeterSlots = null,
                Screen = screen,
                Slots = Array.Empty<SlotConfig>(),
                FocusMeterRegularity = AssignerRegularity.NotSet,
                FocusMeterRegular = AssignerRegularityHelper.Min( AssignerRegularity.NotSet ),
                Id = screen
            };
            return blockConfig;
        }
    }

    [ProtoContract]
    [DataContract]
    public class FxSlotConfig : SlotConfig {
        public FxSlotConfig() {
        }

        [ProtoMember( 1 )]
        [DataMember]
        [XmlAttribute]
        public int RackSlot { get; set; }
    }


}
