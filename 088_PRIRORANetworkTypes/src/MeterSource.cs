/*
 * Defines Input = 0 and Output = 1, each with a Description and a protobuf-net ProtoEnum name.
 */
using System.ComponentModel;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum MeterSource
    {
        [Description("Input")]
        [ProtoEnum(Name = "MeterSource_Input")]
        Input,

        [Description("Output")]
        [ProtoEnum(Name = "MeterSource_Output")]
        Output
    };
}
