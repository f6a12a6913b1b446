/*
 * Defines two operating levels: PlusNine = 0 and PlusTwentyFour = 1.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using PRIRORA.UtilsLib;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum OperatingLevel
    {
        /// <summary>
        /// Each member pairs an EnumMember marker, a dBu Description, a prefixed ProtoEnum name and
        /// a ShortDescription without units.
        /// </summary>
        [EnumMember, Description("+9dBu"), ProtoEnum(Name = "OperatingLevel_PlusNine"), ShortDescription("+9")]
        PlusNine,

        [EnumMember, Description("+24dBu"), ProtoEnum(Name = "OperatingLevel_PlusTwentyFour"), ShortDescription("+24")]
        PlusTwentyFour
    }
}
