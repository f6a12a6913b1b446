using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Which preset data a preset command saves or loads: its data type, for a path preset the path
    /// section and the path (regularity and regular), for an effects preset the rack type and the
    /// racks and rack slots, and whether a loaded preset is transformed to the path it lands on.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class PresetCommandArg
    {
        [DataMember]
        [ProtoMember(1)]
        public PresetDataType DataType { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public PresetUISection PathSectionType { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public AssignerRegularity PresetRegularity { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public int PresetRegular { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public EffectsRackType FxRackEffectType { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public List<int> FxRackSlotRegulars { get; set; }

        [DataMember]
        [ProtoMember(7)]
        public List<int> FxRackRegulars { get; set; }

        [DataMember]
        [ProtoMember(8)]
        public bool TransformPreset { get; set; }

        public void Show(string preamble)
        {
            Console.WriteLine("{0}Data Type: {1}", preamble, DataType);
            Console.WriteLine("{0}Path Section: {1}", preamble, PathSectionType);
            Console.WriteLine("{0}Regularity: {1} Regular: {2}", preamble, PresetRegularity, PresetRegular);
            Console.WriteLine("{0}Fx Rack Type: {1}", preamble, FxRackEffectType);
            Console.WriteLine("{0}Fx Rack Slots: {1}", preamble, FxRackSlotRegulars == null ? "" : string.Join(",", FxRackSlotRegulars));
            Console.WriteLine("{0}Fx Racks: {1}", preamble, FxRackRegulars == null ? "" : string.Join(",", FxRackRegulars));
            Console.WriteLine("{0}Transform Preset: {1}", preamble, TransformPreset);
        }
    }
}
