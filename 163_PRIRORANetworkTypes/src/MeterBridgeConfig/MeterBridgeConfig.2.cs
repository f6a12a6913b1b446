/*
 * Defines the meter layout contracts, each usable with both DataContractSerializer and
 * protobuf-net. A config holds bays, and each bay holds slots placed on a grid by row, column and
 * spans, plus one focus slot.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [DataContract]
    [ProtoContract]
    public class MeterConfig
    {
        /// <summary>
        /// The parameterless constructors start with empty arrays rather than null, so a
        /// default-built object can be iterated at once.
        /// </summary>
        public MeterConfig() { MeterConfigBays=new MeterConfigBay[0]; }
        public MeterConfig(MeterConfigBay[] bays)
        {
            MeterConfigBays = bays;
        }

        /// <summary>
        /// ProtoMember numbers are the wire field tags, so changing or reusing one breaks reading
        /// of data already serialized.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public MeterConfigBay[] MeterConfigBays { get; set; }
    }

    [DataContract]
    [ProtoContract]
    public class MeterConfigSlot
    {
        /// <summary>
        /// new MeterConfigSlot() binds to this overload, not the all-defaults one below, so RowSpan
        /// and ColumnSpan stay 0 here instead of 1.
        /// </summary>
        public MeterConfigSlot(){}
        /// <summary>
        /// The defaults describe a slot at row 0, column 0 that covers a single cell and has
        /// regularity NotSet.
        /// </summary>
        public MeterConfigSlot(AssignerRegularity regularity = AssignerRegularity.NotSet,
                               int regular = 0,
                               int row = 0,
                               int column = 0,
                               int rowSpan = 1,
                               int columnSpan=1)
        {    
            Regularity = regularity;
            Regular = regular;
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
        }
        
        [DataMember]
        [ProtoMember(1)]
        public AssignerRegularity Regularity { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public int Regular { get; set; } //regular
        [DataMember]
        [ProtoMember(3)]
        public int Row { get; set; } //row
        [DataMember]
        [ProtoMember(4)]
        public int Column { get; set; } //column
        [DataMember]
        [ProtoMember(5)]
        public int RowSpan { get; set; } //rowspan
        [DataMember]
        [ProtoMember(6)]
        public int ColumnSpan { get; set; } //columnspan
    }
    [DataContract]
    [ProtoContract]
    public class MeterConfigBay
    {
        public MeterConfigBay() { MeterConfigSlots = new MeterConfigSlot[0]; }
        /// <summary>
        /// Both arguments are stored as passed. Nothing checks that focusSlot is one of the slots,
        /// and a null array stays null.
        /// </summary>
        public MeterConfigBay(MeterConfigSlot[] slots, MeterConfigSlot focusSlot)
        {
            MeterConfigSlots = slots;
            FocusMeterConfigSlot = focusSlot;
        }

        [DataMember]
        [ProtoMember(1)]
        public MeterConfigSlot[] MeterConfigSlots { get; set; }
        /// <summary>
        /// This property stays null after the parameterless constructor.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public MeterConfigSlot FocusMeterConfigSlot { get; set; }
    }
}
