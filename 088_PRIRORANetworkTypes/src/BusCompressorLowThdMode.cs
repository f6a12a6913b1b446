/*
 * Four levels with matching MenuItemHeader and Description text; Level N is stored as N minus 1,
 * so Level4 is 3.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompressorLowThdMode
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
        Level4
    }
}
