using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The formats of the console configuration. Written from its callers
    /// (PathTypeDetailsViewModel), issue 84.
    /// </summary>
    public static class FormatUtilities
    {
        /// <summary>
        /// The assigner's format of a format name: DisplayUtils' channel mode of the same name gives
        /// it (Mono "Mono" 1 ... FiveOne "5.1" 6); null for a name no channel mode has.
        /// </summary>
        public static FormatId GetFormatId(FormatName formatName)
        {
            ChannelModes channelMode;
            return Enum.TryParse(formatName.ToString(), out channelMode)
                ? ChannelModesUtilities.GetFormatId(channelMode)
                : null;
        }
    }
}
