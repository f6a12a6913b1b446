/*
 * Processing locations with values 1 to 4 and display names; Invalid is value 0 and the default,
 * and it has no Description.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.Enums
{
    public enum PathProcessingLocation
    {
        Invalid            = 0x00,
        [Description("Path")]
        Path               = 0x01,
        [Description("Mix minus")]
        MixMinusSend       = 0x02,
        [Description("Track")]
        TrackBusSend       = 0x03,
        [Description("Channel Output")]
        Output             = 0x04
    }
}
