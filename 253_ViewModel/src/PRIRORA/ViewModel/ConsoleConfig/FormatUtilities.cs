using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The formats of the console configuration. Written from its callers
    /// (PathTypeDetailsViewModel, PathInstanceViewModel, ConsoleConfigurationViewModel).
    /// </summary>
    public static class FormatUtilities
    {
        /// <summary>
        /// How many format selectors a path shows at once: "FormatsPageSize" of the console
        /// configuration's settings file (ConsoleConfigurationUtils), which no other file gives.
        /// </summary>
        public static int PathFormatsPageSize
        {
            get { return int.Parse(ConsoleConfigurationUtils.SettingValues("FormatsPageSize").Single()); }
        }

        /// <summary>Every format name, in declaration order (the format pages' formats).</summary>
        public static IEnumerable<FormatName> FormatNamesList
        {
            get { return Enum.GetValues(typeof(FormatName)).Cast<FormatName>(); }
        }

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
