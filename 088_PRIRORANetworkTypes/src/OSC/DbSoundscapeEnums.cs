/*
 * Enums for the soundscape axis, delay and mapping area. Each declares its zero member explicitly,
 * and the later members follow it in order.
 */
using ProtoBuf;
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.OSC
{
    /// <summary>
    /// Coordinate axis within DB Soundscape area.
    /// </summary>
    public enum DbSoundscapeAxis
    {
        X = 0,
        Y,
    }

    public enum DbSoundscapeDelay
    {
        [Description("Off")]
        Off = 0,

        [Description("Tight")]
        Tight,

        [Description("Full")]
        Full,
    }

    /// <summary>
    /// Available mapping areas.
    /// </summary>
    public enum DbSoundscapeMappingArea
    {
        /// <summary>
        /// ProtoEnum from protobuf-net gives this zero member the name Invalid_NotSet in protobuf
        /// schema output, and Area1 to Area4 take values 1 to 4.
        /// </summary>
        [ProtoEnum(Name = "Invalid_NotSet")]
        Invalid = 0,

        [Description("Area 1")]
        Area1,

        [Description("Area 2")]
        Area2,

        [Description("Area 3")]
        Area3,

        [Description("Area 4")]
        Area4,
    }
}
