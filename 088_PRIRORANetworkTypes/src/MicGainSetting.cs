/*
 * Defines three mic gain choices: Thirty = 0, Forty = 1 and Fifty = 2.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using ProtoBuf;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public enum MicGainSetting
    {
        /// <summary>
        /// Each member carries EnumMember for data contract serialization, a dB Description label
        /// and a prefixed ProtoEnum name for protobuf-net.
        /// </summary>
        [EnumMember, Description("30dB"), ProtoEnum(Name = "MicGainSetting_Thirty")]
        Thirty,

        [EnumMember, Description("40dB"), ProtoEnum(Name = "MicGainSetting_Forty")]
        Forty,

        [EnumMember, Description("50dB"), ProtoEnum(Name = "MicGainSetting_Fifty")]
        Fifty
    }
}
