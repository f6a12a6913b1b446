/*
 * Builds the assigner functions for DAW query selection and for the master-tile fader helpers, as
 * part of the TilesGroups group builder. BuildDawQuerySelectionFunctions does nothing unless DAW
 * control is enabled. Otherwise it creates one DawQueryGroupSwapper and, for each DAW control MIDI
 * port slot, two switches: one moves the "DawQueryAction" value between Rec and Sel, and the other
 * between Auto and Sel. BuildMasterTileHelperFunctions creates focus and master fader path
 * functions on PerMatrix slot 0, then combines the focus call and lock-state functions through a
 * TwoToOneSwitch and adds a mapped LED switch for screen follow select mode. None of the
 * constructed objects is stored, so each one has its effect through its constructor alone.
 */
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class TilesGroups : GroupBuilder
    {
        #region Assigner Groups

        /// <summary>
        /// Kinds of panel control group: switches, encoder, fader and path label.
        /// </summary>
        private enum FunctionPanelControlGroupType
        {
            Switches,
            Encoder,
            Fader,
            PathLabel
        }

        private void BuildDawQuerySelectionFunctions()
        {
            // With DAW control disabled, neither the swapper nor any DAW query switches are
            // created.
            if (!Options.Options.HasDawControl)
            {
                return;
            }

            #region CombinedDawQueryActionA switch

            // The first argument matches the function name "DawQueryAction" that both switches
            // below use. The last three group names end in Sel, Rec and Auto, one for each action
            // value those switches set.
            var dawFaderMorph = new DawQueryGroupSwapper("DawQueryAction", "Chan/MasterTile.QueryFunctions.DAW", "DawQuerySwitch", "Chan/MasterTile.QueryFunctions.DAW.Sel", "Chan/MasterTile.QueryFunctions.DAW.Rec", "Chan/MasterTile.QueryFunctions.DAW.Auto");

            #endregion

            // AllRegulars yields every slot of the PerDawControlMidiPort regularity, so each DAW
            // MIDI port gets its own Rec and Auto switch pair.
            foreach (var slot in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerDawControlMidiPort))
            {
                // The switch moves between the two listed values, Rec and Sel. Its LED map has an
                // entry only for Rec, so the red LED is On in Rec, and Sel has no mapped LED
                // value.
                new EnumToSwitch<DawQueryGroupSwapper.DawQueryAction>("DawQueryAction",
                                    AssignerRegularity.PerDawControlMidiPort,
                                    slot,
                                    0,
                                    "DawQueryAction.Rec",
                                    s_dawRecFunctionLegends,
                                    new List<DawQueryGroupSwapper.DawQueryAction>()
                                    {
                                      DawQueryGroupSwapper.DawQueryAction.Rec,
                                      DawQueryGroupSwapper.DawQueryAction.Sel
                                    },
                                    new Dictionary<DawQueryGroupSwapper.DawQueryAction, LedValueEventArgs>()
                                    {
                                      { DawQueryGroupSwapper.DawQueryAction.Rec, LedValueEventArgs.On },
                                    },
                                    AssignerFunctionLocation.Here, LedColourType.Red,
                                    null,
                                    null,
                                    true);

                // This switch targets the same "DawQueryAction" name, slot and index as the Rec
                // switch. It differs only in its legend key, its value pair (Auto and Sel) and its
                // green LED, which lights for Auto.
                new EnumToSwitch<DawQueryGroupSwapper.DawQueryAction>("DawQueryAction",
                    AssignerRegularity.PerDawControlMidiPort,
                    slot,
                    0,
                    "DawQueryAction.Auto",
                    s_dawAutoFunctionLegends,
                    new List<DawQueryGroupSwapper.DawQueryAction>()
                    {
                      DawQueryGroupSwapper.DawQueryAction.Auto,
                      DawQueryGroupSwapper.DawQueryAction.Sel
                    },
                    new Dictionary<DawQueryGroupSwapper.DawQueryAction, LedValueEventArgs>()
                    {
                      { DawQueryGroupSwapper.DawQueryAction.Auto, LedValueEventArgs.On },
                    },
                    AssignerFunctionLocation.Here, LedColourType.Green,
                    null,
                    null,
                    true);
            }
        }

        private void BuildMasterTileHelperFunctions()
        {
            // These path label IDs point at the control surface. They are built first because the
            // functions below take them as arguments.
            var focusFaderPathLabel = new NetworkFunctionId("FocusFaderPath", AssignerRegularity.PerMatrix, 0, 0, AssignerFunctionLocation.ControlSurface);
            var masterPathLabel = new NetworkFunctionId("MasterFaderPath", AssignerRegularity.PerMatrix, 0, 0, AssignerFunctionLocation.ControlSurface);
            // The lock-state function reads the focus fader path label and is given the shared
            // QueryManager instance.
            new FocusFaderLockStateFunction("FocusFaderLockState", AssignerRegularity.PerMatrix, 0, 0, focusFaderPathLabel, Singleton<QueryManager>.Instance);
            new FaderPathCallAssignerFunction("FocusFaderCallPath", AssignerRegularity.PerMatrix, 0, 0, focusFaderPathLabel);
            // Same class as the focus call path, differing only in its name and in using the
            // master path label.
            new FaderPathCallAssignerFunction("MasterFaderCallPath", AssignerRegularity.PerMatrix, 0, 0, masterPathLabel);

            //////
            // Creation of the ScreenFollowSelect function.
            ////
            var currentScreenFollowSelectFunction = new NetworkFunctionId("FocusFaderCallPath",
                                            AssignerRegularity.PerMatrix,
                                            0,
                                            0,
                                            AssignerFunctionLocation.Here);

            // Together with the ID above, this refers to functions created earlier by name and
            // PerMatrix slot 0, but with the location Here instead of ControlSurface.
            var currentScreenFollowLockFunction = new NetworkFunctionId("FocusFaderLockState",
                                                                        AssignerRegularity.PerMatrix,
                                                                        0,
                                                                        0,
                                                                        AssignerFunctionLocation.Here);

            // A plain FunctionId with no location, naming the combined output of the switch below.
            var allScreenFollowSelectFunction = new FunctionId("CombinedFocusCallFunction", AssignerRegularity.PerMatrix, 0, 0);

            var silkFunction = new NetworkFunctionId("FocusFaderLockState", AssignerRegularity.PerMatrix, 0, 0, AssignerFunctionLocation.Here);

            // Takes the two focus inputs, the combined output ID and a fourth lock-state ID, with
            // the function type set to OffFunction. All other optional arguments are null.
            new TwoToOneSwitch(currentScreenFollowSelectFunction,
                currentScreenFollowLockFunction,
                allScreenFollowSelectFunction,
                silkFunction,
                null,
                null,
                null,
                TwoToOneSwitchBase.FunctionType.OffFunction,
                null)
            {
            };

            // Flash maps to a green flash with no second colour, and On maps to plain On. Statuses
            // other than these two have no entry.
            var screenFollowSelectMode = new Dictionary<LedStatus, LedValueEventArgs>()
            {
                { LedStatus.Flash, LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Green, LedColourType.NotSet) },
                { LedStatus.On,       LedValueEventArgs.On },
            };
            // Registered under "ScreenFollowSelectMode" on PerMatrix slot 0, with its legend key
            // "Mapped.ScreenFollowSelectMode".
            new MappedLedValueSwitch("ScreenFollowSelectMode", AssignerRegularity.PerMatrix, 0, 0, "Mapped.ScreenFollowSelectMode", screenFollowSelectMode);
        }
        #endregion
    }
}
