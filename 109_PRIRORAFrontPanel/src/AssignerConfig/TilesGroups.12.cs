using System.Collections.Generic;
using PRIRORA.AssignerEnums;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.CommonNetLib.Adapters;
using PRIRORA.CommonNetLib.NetFunctions.Adapters;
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
        /// Categories of control on a function panel; no value of this enum is read in this file.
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
            // Without DAW control no record or automation switch is created, so channel strips get
            // none of these functions.
            if (!Options.Options.HasDawControl)
            {
                return;
            }

            #region CombinedDawQueryActionA switch

            // One swapper routes the shared DAW query switch to the Sel, Rec or Auto function
            // group named by these paths.
            var dawFaderMorph = new DawQueryGroupSwapper("DawQueryAction", "Chan/MasterTile.QueryFunctions.DAW", "DawQuerySwitch", "Chan/MasterTile.QueryFunctions.DAW.Sel", "Chan/MasterTile.QueryFunctions.DAW.Rec", "Chan/MasterTile.QueryFunctions.DAW.Auto");

            #endregion

            // Each audio-layer slot gets two switches that share the "DawQueryAction" id, so both
            // drive the same state.
            foreach (var slot in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Matrix_AudioLayer))
            {
                // Pressing this switch moves between Rec and NotActive; only Rec lights the LED.
                new EnumToSwitch<DawQueryGroupSwapper.DawQueryAction>("DawQueryAction",
                                    AssignerRegularity.Matrix_AudioLayer,
                                    slot,
                                    0,
                                    "DawQueryAction.Rec",
                                    s_dawRecFunctionLegends,
                                    new List<DawQueryGroupSwapper.DawQueryAction>()
                                    {
                                      DawQueryGroupSwapper.DawQueryAction.Rec,
                                      DawQueryGroupSwapper.DawQueryAction.NotActive
                                    },
                                    new Dictionary<DawQueryGroupSwapper.DawQueryAction, LedValueEventArgs>()
                                    {
                                      { DawQueryGroupSwapper.DawQueryAction.Rec, LedValueEventArgs.On },
                                    },
                                    LedColourType.Two,
                                    null,
                                    null,
                                    true,
                                    false);

                // Same pattern as the Rec switch, moving between Auto and NotActive, with colour
                // Three so the two are told apart.
                new EnumToSwitch<DawQueryGroupSwapper.DawQueryAction>("DawQueryAction",
                    AssignerRegularity.Matrix_AudioLayer,
                    slot,
                    0,
                    "DawQueryAction.Auto",
                    s_dawAutoFunctionLegends,
                    new List<DawQueryGroupSwapper.DawQueryAction>()
                    {
                      DawQueryGroupSwapper.DawQueryAction.Auto,
                      DawQueryGroupSwapper.DawQueryAction.NotActive
                    },
                    new Dictionary<DawQueryGroupSwapper.DawQueryAction, LedValueEventArgs>()
                    {
                      { DawQueryGroupSwapper.DawQueryAction.Auto, LedValueEventArgs.On },
                    },
                    LedColourType.Three,
                    null,
                    null,
                    true,
                    false);
            }
        }

        private void BuildMasterTileHelperFunctions()
        {
            // Both path labels use the FocusFaderPath location; they differ only by name, which
            // keeps focus and master call paths apart.
            var focusFaderPathLabel = new NetworkFunctionId("FocusFaderPath", AssignerRegularity.Matrix, 0, 0, AssignerFunctionLocation.FocusFaderPath);
            var masterPathLabel = new NetworkFunctionId("MasterFaderPath", AssignerRegularity.Matrix, 0, 0, AssignerFunctionLocation.FocusFaderPath);
            // The lock state reads the focus fader path label, so that label has to exist before
            // the lock is built.
            new FocusFaderLockStateFunction("FocusFaderLockState", AssignerRegularity.Matrix, 0, 0, focusFaderPathLabel, Singleton<QueryManager>.Instance);
            new FaderPathCallAssignerFunction("FocusFaderCallPath", AssignerRegularity.Matrix, 0, 0, focusFaderPathLabel);
            new FaderPathCallAssignerFunction("MasterFaderCallPath", AssignerRegularity.Matrix, 0, 0, masterPathLabel);

            //////
            // Creation of the ScreenFollowSelect function.
            ////
            var currentScreenFollowSelectFunction = new NetworkFunctionId("FocusFaderCallPath",
                                            AssignerRegularity.Matrix,
                                            0,
                                            0,
                                            AssignerFunctionLocation.Knob);

            // These ids point at the call-path and lock functions built above, at the Knob
            // location, so the rotary combines existing functions.
            var currentScreenFollowLockFunction = new NetworkFunctionId("FocusFaderLockState",
                                                                        AssignerRegularity.Matrix,
                                                                        0,
                                                                        0,
                                                                        AssignerFunctionLocation.Knob);

            var allScreenFollowSelectFunction = new FunctionId("CombinedFocusCallFunction", AssignerRegularity.Matrix, 0, 0);

            // The silk entry reuses the lock-state id, so the label follows the lock function.
            var silkFunction = new NetworkFunctionId("FocusFaderLockState", AssignerRegularity.Matrix, 0, 0, AssignerFunctionLocation.Knob);

            // Joins the select and lock functions into the combined focus call function, run as a
            // rotary control.
            new TwoToOneSwitch(currentScreenFollowSelectFunction,
                currentScreenFollowLockFunction,
                allScreenFollowSelectFunction,
                silkFunction,
                null,
                null,
                null,
                TwoToOneSwitchBase.FunctionType.Rotary,
                null)
            {
            };

            // Flashing shows colour Three alternating with NotActive; a status with no entry in
            // this map has no LED value set.
            var screenFollowSelectMode = new Dictionary<LedStatus, LedValueEventArgs>()
            {
                { LedStatus.Flashing, LedValueEventArgs.Create(LedStatus.Flashing, LedColourType.Three, LedColourType.NotActive) },
                { LedStatus.On,       LedValueEventArgs.On },
            };
            new MappedLedValueSwitch("ScreenFollowSelectMode", AssignerRegularity.Matrix, 0, 0, "Mapped.ScreenFollowSelectMode", screenFollowSelectMode);
        }
        #endregion
    }
}
