/*
 * Plugin meter channel formats, serialized with protobuf-net. Values are implicit, from
 * Unformatted at 0 to Nuendo_7_1_4 at 26. Protobuf carries enums as numbers, so inserting or
 * reordering members changes how stored data decodes, and new formats belong at the end. ProtoEnum
 * names label members in schema form and do not have to match the member names.
 */
using ProtoBuf;
using System.Reflection;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.Enums
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public enum PluginMeterChannelFormat
    {
        [EnumMember]
        [ProtoEnum(Name = "PluginMeterChannelFormat_Unformatted")]
        Unformatted,

        [ProtoEnum(Name = "PluginMeterChannelFormat_Mono")]
        Mono,
        [ProtoEnum(Name = "PluginMeterChannelFormat_Stereo")]
        Stereo,
        /// <summary>
        /// Here the proto names reverse the member's word order: ITU_LRC is LRC_ITU and Film_LCR is
        /// LCR_Film.
        /// </summary>
        [ProtoEnum(Name = "PluginMeterChannelFormat_LRC_ITU")]
        ITU_LRC,
        [ProtoEnum(Name = "PluginMeterChannelFormat_LCR_Film")]
        Film_LCR,
        [ProtoEnum(Name = "PluginMeterChannelFormat_Quad")]
        Quad,

        /// <summary>
        /// The 5.0 formats are 6 to 8 and the 5.1 formats are 9 to 11; 5.1 means five full-range
        /// channels plus one LFE channel, six in all.
        /// </summary>
        [ProtoEnum(Name = "PluginMeterChannelFormat_5_0_DTS")]
        DTS_5_0,
        [ProtoEnum(Name = "PluginMeterChannelFormat_5_0_ITU")]
        ITU_5_0,
        [ProtoEnum(Name = "PluginMeterChannelFormat_5_0_Film")]
        Film_5_0,

        [ProtoEnum(Name = "PluginMeterChannelFormat_5_1_DTS")]
        DTS_5_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_5_1_ITU")]
        ITU_5_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_5_1_Film")]
        Film_5_1,

        /// <summary>
        /// The seven 7.1 variants take the values 12 to 18.
        /// </summary>
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_Std")]
        Standard_7_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_Alt")]
        Alternative_7_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_ProTls")]
        ProTools_7_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_LogicP")] 
        LogicPro_7_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_Nndo")]
        Nuendo_7_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_SDDS1")]
        SDDS1_7_1,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_SDDS2")]
        SDDS2_7_1,
        
        /// <summary>
        /// The 7.1.2 variants are 19 to 22 and the 7.1.4 variants are 23 to 26; 7.1.4 adds four
        /// height channels, twelve in all.
        /// </summary>
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_2_Std")]
        Standard_7_1_2,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_2_ProTls")]
        ProTools_7_1_2,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_2_LogicP")]
        LogicPro_7_1_2,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_2_Nndo")]
        Nuendo_7_1_2,

        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_4_Std")]
        Standard_7_1_4,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_4_ProTls")]
        ProTools_7_1_4,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_4_LogicP")]
        LogicPro_7_1_4,
        [ProtoEnum(Name = "PluginMeterChannelFormat_7_1_4_Nndo")]
        Nuendo_7_1_4
    }
}
