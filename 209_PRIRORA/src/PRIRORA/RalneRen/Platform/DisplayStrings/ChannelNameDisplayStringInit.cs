using System.Collections.Generic;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace PRIRORA.RalneRen.Platform.DisplayStrings
{
    /// <summary>
    /// Ties the channel name display strings to the channel name option settings: the options the
    /// settings switch on are the ones a channel name is picked from, and a change of any of them
    /// refreshes every channel name display.
    /// </summary>
    public static class ChannelNameDisplayStringInit
    {
        public static void Init()
        {
            Dictionary<ChannelNameOption, BoolSettingViewer> settings =
                Options.Options.HasChannelNameOptionSetting ? SystemSettingsViewer.TheSettingsViewer.CurrentChannelNameOptions : null;

            // Without the setting every option counts as switched on, as each setting starts.
            ChannelNameOptionPriorityStack.RegisterOptionsSwitchedOnDelegate(
                option => settings == null || !settings.TryGetValue(option, out BoolSettingViewer setting) || setting.GetBoolValue());

            if (settings != null)
            {
                foreach (BoolSettingViewer setting in settings.Values)
                {
                    setting.ValueChanged += (sender, e) => ValueDisplayStringGenerator.ChannelNameDisplayStringChanged();
                }
            }
        }
    }
}
