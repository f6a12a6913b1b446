/*
 * Defines gain steps ZeroDb = 0, Plus10Db = 1 and Plus20Db = 2, each with matching Description and
 * MenuItemHeader text.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum MonitorInputGain
    {
        [Description("0 dB")]
        [MenuItemHeader("0 dB")]
        ZeroDb,
        [Description("+10 dB")]
        [MenuItemHeader("+10 dB")]
        Plus10Db,
        [Description("+20 dB")]
        [MenuItemHeader("+20 dB")]
        Plus20Db,
    }
}
