/*
 * Lists nine levels with matching MenuItemHeader and Description text. The stored value is one
 * less than the level number, from Level1 at 0 to Level9 at 8, so mapping a value to its numbered
 * level means adding one.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompressorVca4KAmount
    {
        [MenuItemHeader("Level 1")]
        [Description("Level 1")]
        Level1,
        [MenuItemHeader("Level 2")]
        [Description("Level 2")]
        Level2,
        [MenuItemHeader("Level 3")]
        [Description("Level 3")]
        Level3,
        [MenuItemHeader("Level 4")]
        [Description("Level 4")]
        Level4,
        [MenuItemHeader("Level 5")]
        [Description("Level 5")]
        Level5,
        [MenuItemHeader("Level 6")]
        [Description("Level 6")]
        Level6,
        [MenuItemHeader("Level 7")]
        [Description("Level 7")]
        Level7,
        [MenuItemHeader("Level 8")]
        [Description("Level 8")]
        Level8,
        [MenuItemHeader("Level 9")]
        [Description("Level 9")]
        Level9
    }
}
