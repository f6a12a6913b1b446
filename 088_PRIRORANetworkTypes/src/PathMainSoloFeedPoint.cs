/*
 * Defines solo feed points numbered implicitly from NoFeed = 0 to Input = 5, each with a
 * Description label.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum PathMainSoloFeedPoint
    {
        [Description("None")]
        NoFeed,
        [Description("Pre Fader")]
        PreFader,
        [Description("Post All")]
        PostAll,
        /// <summary>
        /// PreToneTbInject is labelled "Pre Tone/TB" and UseBusDefault "Bus Default".
        /// </summary>
        [Description("Pre Tone/TB")]
        PreToneTbInject,
        [Description("Bus Default")]
        UseBusDefault,
        [Description("Input")]
        Input,
    };
}
