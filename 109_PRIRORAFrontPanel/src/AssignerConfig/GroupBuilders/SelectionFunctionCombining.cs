using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Creates control groups and function groups combining select buttons with other actions.
    /// </summary>
    class SelectionFunctionCombining : GroupBuilder
    {
        /// <summary>
        /// Creates control groups and function groups combining select buttons with other actions.
        /// </summary>
        public SelectionFunctionCombining()
        {
        }

        /// <summary>
        /// Builds control groups combing select buttons with other actions.
        /// </summary>
        protected override void BuildControlGroups()
        {
            // None needed
        }

        /// <summary>
        /// Builds function groups combing select buttons with other actions.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            // None needed
        }

        /// <summary>
        /// Builds select functions combining select buttons with other actions.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            // The loop runs the mute group and VCA wiring twice, once with the "Bay." prefix and
            // once with none, so each select function gets a bay and a non-bay AND switch; adding
            // a prefix here adds a full copy of every switch below.
            foreach (string prefix in new string[] { "Bay.", "" })
            {
                // This page button id carries no prefix, so both passes of the loop combine with
                // the same panel page function.
                NetworkFunctionId selectFunction = new NetworkFunctionId( // Mute group select button
                    "SelectFunctionPanelMuteGroupMuteGroupPage",
                    AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.FrontPanel);
                NetworkFunctionId selectMute = new NetworkFunctionId( // Mute group select
                    prefix + "SelectMG",
                    AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.FrontPanel);

                // Each mute group switch needs the "MG" state; the array is built once per pass
                // and shared by every switch in the loop.
                string[] requiredState = new string[] { "MG" };
                foreach (int muteGroup in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMuteGroup))
                {
                    // One switch per mute group index; the name is the same for every index, so
                    // the regularity and index are what tell the switches apart.
                    new AndSwitchFunction("MuteGroupSelect+" + prefix + "SelectMuteGroup",
                        AssignerRegularity.PerMuteGroup, muteGroup, 0, requiredState, //Select
                        new NetworkFunctionId[]
                        {
                            new NetworkFunctionId( // Mute group with given index
                                "MuteGroupSelect",
                                AssignerRegularity.PerMuteGroup, muteGroup, 0,
                                AssignerFunctionLocation.FrontPanel),
                                selectFunction, // Mute group select function
                                selectMute, // Mute group select
                        },
                        false, false, LedColourType.NotSet);
                }

                // Special case for safe
                new AndSwitchFunction("MuteGroupSafeSelect+" + prefix + "SelectMuteGroup",
                    AssignerRegularity.PerConsole, 0, 0, // Mute group 0 using Safe state
                    new string[] { "Safe" }, //Select
                    new NetworkFunctionId[]
                    {
                        new NetworkFunctionId( // Mute group select button
                            "SelectFunctionPanelMuteGroupSafePage",
                            AssignerRegularity.PerConsole, 0, 0,
                            AssignerFunctionLocation.FrontPanel),
                            selectMute, // Mute group select
                    },
                    false, false, LedColourType.NotSet);


                // Unlike the mute group case, VCA switches combine only the indexed VCA select and
                // this button, with no page button.
                NetworkFunctionId selectVca = new NetworkFunctionId( // VCA Select button
                    prefix + "SelectVCA",
                    AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.FrontPanel);

                string[] vcaRequiredState = new string[] { "VCA" };
                foreach (int vca in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerVca))
                {
                    new AndSwitchFunction("VCASelect+" + prefix + "SelectVCA",
                        AssignerRegularity.PerVca, vca, 0, vcaRequiredState, //Select
                        new NetworkFunctionId[]
                        {
                            new NetworkFunctionId( // VCA Select with given index
                                "VCASelect",
                                AssignerRegularity.PerVca, vca, 0,
                                AssignerFunctionLocation.FrontPanel),
                                selectVca, // VCA select button
                        },
                        false, false, LedColourType.NotSet);
                }
            }

            // Bus switches are built once, outside the prefix loop, so there is no "Bay." variant
            // of them.
            foreach (AssignerRegularity busRegularity in PathRegularityConfig.AllBusRoutingDestRegularities)
            {
                // The select function id depends only on the bus regularity, so it is fetched once
                // and shared by every index of that bus type.
                NetworkFunctionId selectSelBusFuncInf = GroupSharedFunctions.GetSelectBusFunctionId(busRegularity, false);
                string[] reqState = new string[] { "Sel" };
                foreach (int busSelIndex in AssignerRegularityHelper.AllRegulars(busRegularity))
                {
                    // Requires the "Sel" state; as with mute groups, one switch per bus index
                    // under the same name.
                    new AndSwitchFunction("BusSelectAndSelectBus", busRegularity, busSelIndex, 0, reqState, //Select
                        new NetworkFunctionId[]
                        {
                            new NetworkFunctionId( // Bus Select with given index
                                "BusSelect",
                                busRegularity, busSelIndex, 0,
                                AssignerFunctionLocation.FrontPanel),
                            selectSelBusFuncInf
                        },
                        false, false, LedColourType.NotSet);
                }
            }

            // Special function on rake to use select mute group function to choose the page
            new BusSelectAndSwitchPresser("SelectedMuteGroupAndSelectFPMuteGroupPage",
                AssignerRegularity.PerMatrixChan, 0, 0,
                new NetworkFunctionId(
                    "SelectedMuteGroup",
                    AssignerRegularity.PerMatrixChan, 0, 0,
                    AssignerFunctionLocation.FrontPanel),
                new NetworkFunctionId(
                    "SelectFunctionPanelMuteGroupMuteGroupPage",
                    AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.FrontPanel));

            // Either "Mic" or "Mic Gain" is given as the required state, pairing input select with
            // the mic gain page switch.
            new AndSwitchFunction("SelectInputAndMicGain",
                   AssignerRegularity.PerConsole, 0, 0, new string[] { "Mic", "Mic Gain" },
                   new NetworkFunctionId[]
                   {
                       new NetworkFunctionId( // Select on channel having input page
                           "SelectInput",
                           AssignerRegularity.PerConsole, 0, 0,
                           AssignerFunctionLocation.FrontPanel),
                       new NetworkFunctionId( // mic gain page switch
                           "SelectStripInputAGain",
                           AssignerRegularity.PerConsole, 0, 0,
                           AssignerFunctionLocation.FrontPanel),
                   }, false, false, LedColourType.NotSet);

            // Takes "TB" or "Talkback" as the required state, pairing fader select with the fader
            // dim page.
            new AndSwitchFunction("SelectFaderAndTalkback",
                   AssignerRegularity.PerConsole, 0, 0, new string[] { "TB" , "Talkback" },
                   new NetworkFunctionId[]
                   {
                       new NetworkFunctionId( // Select on fader which mature talkback
                           "SelectFader",
                           AssignerRegularity.PerConsole, 0, 0,
                           AssignerFunctionLocation.FrontPanel),
                       new NetworkFunctionId( // talkback leve dim page
                           "SelectFunctionPanelFaderDimPage",
                           AssignerRegularity.PerConsole, 0, 0,
                           AssignerFunctionLocation.FrontPanel),
                   }, false, false, LedColourType.NotSet);
        }
    }
}
