using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Mode of operation of the channel encoder
    /// </summary>
    public enum ChannelEncoderMode
    {
        [Description("FADER SELECT")]
        FaderSelect,
        [Description("CHANNEL")]
        Channel,
        [Description("FOCUS")]
        Focus,
        [Description("NUDGE")]
        Nudge,
        /// <summary>
        /// SystemVolume is shown as "VOLUME", not by its member name.
        /// </summary>
        [Description("VOLUME")] 
        SystemVolume
    }
}
