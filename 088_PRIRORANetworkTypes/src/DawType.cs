/*
 * Lists the DAW types, each with a display Description and a protobuf name set by ProtoEnum. Three
 * members also carry a ShortDescription with shorter text.
 */
namespace PRIRORA.NetworkTypes {
    using System.Reflection;
    using ProtoBuf;
    using System.ComponentModel;
    using PRIRORA.UtilsLib;

    [Obfuscation(Exclude = true)]
    public enum DawType
    {
        /// <summary>
        /// The DawType_ prefix keeps each name unique in a .proto schema, where enum value names
        /// share the enclosing scope; a bare None would clash with other enums' None values.
        /// </summary>
        [Description("None")]
        [ProtoEnum(Name = "DawType_None")]
        None = 0,
        /// <summary>
        /// Member name, protobuf name and display text can differ: Hui is shown as "Pro Tools".
        /// </summary>
        [Description("Pro Tools")]
        [ProtoEnum(Name = "DawType_Hui")]
        Hui = 1,
        [Description("Logic Pro")]
        [ProtoEnum(Name = "DawType_McuLogicPro")]
        McuLogicPro = 2,
        [Description("Cubase/Nuendo")]
        [ShortDescription("Cbs/Nnd")]
        [ProtoEnum(Name = "DawType_McuCubase")]
        McuCubase = 3,
        [Description("Ableton Live")]
        [ProtoEnum(Name = "DawType_McuAbletonLive")]
        McuAbletonLive = 4,
        [Description("Studio Pro/One")]
        [ShortDescription("Studio Pro")]
        [ProtoEnum(Name = "DawType_McuStudioOne")]
        McuStudioOne = 5,
        [Description("LUNA")]
        [ProtoEnum(Name = "DawType_McuLuna")]
        McuLuna = 6,
        [Description("Pyramix")]
        [ProtoEnum(Name = "DawType_McuPyramix")]
        McuPyramix = 7,
        [Description("Mixbus")]
        [ProtoEnum(Name = "DawType_McuMixbus")]
        McuMixbus = 8,
        [Description("REAPER")]
        [ProtoEnum(Name = "DawType_McuReaper")]
        McuReaper = 9,
        /// <summary>
        /// MidiCc is the only member besides None and Hui without the Mcu prefix.
        /// </summary>
        [Description("MIDI CC")]
        [ProtoEnum(Name = "DawType_MidiCc")]
        MidiCc = 10,
        /// <summary>
        /// Its protobuf name, DawType_DigitalPerformer, omits the Mcu of the member name.
        /// </summary>
        [Description("Digital Performer")]
        [ShortDescription("Digital P")]
        [ProtoEnum(Name = "DawType_DigitalPerformer")]
        McuDigitalPerformer = 11,
        [Description("Bitwig")]
        [ProtoEnum(Name = "DawType_McuBitwig")]
        McuBitwig = 12,
        [Description("Samplitude")]
        [ProtoEnum(Name = "DawType_McuSamplitude")]
        McuSamplitude = 13,
        [Description("FL Studio")]
        [ProtoEnum(Name = "DawType_McuFLStudio")]
        McuFLStudio = 14,
    }
}
