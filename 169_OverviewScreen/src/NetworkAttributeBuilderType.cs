/*
 * Declares every control group and function group that the overview screen's banks of strips use,
 * as overrides of a group builder base class. The control side builds, for each of 41 banks and
 * each strip specifier, a group of 21 strip controls and a group with one select switch, plus one
 * bay group with the link mode and every bank's group name. The function side builds a blank
 * group, one group per path specifier across all path regularities, a bay group, and one
 * select-switch group per bank strip. The order of functions in each group mirrors the order of
 * controls in the matching control group, and the slot counts line up: 21 per strip, 42 for the
 * bay and 1 per select switch.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
    /// <summary>
    ///   Creates the default function group database for the overview screen for
    ///   the M168. Called by an instance of <see cref="NetworkInfoBuilder"/>.
    /// </summary>
    internal class NetworkAttributeBuilderType : GroupBuilder
    {
        //---------------------------------------------------------------------------
        // Public methods
        //---------------------------------------------------------------------------
        #region Public Methods

        /// <summary>Build the control groups.</summary>
        protected override void BuildControlGroups()
        {
            //
            // Allocate vector OverviewBank01 controls
            //
            BuildOverviewBankControlGroups();

            //
            // Allocate Blank Overview controls
            //

            BuildGlobalStripControlGroups();
        }

        /// <summary>Build the function groups.</summary>
        protected override void BuildFunctionGroups()
        {
            //
            // Allocate Blank Overview functions
            //
 
            BuildOverviewFunctionGroups();
            //
            //
            // Function Group : OverviewBank01
            //
            BuildGlobalStripFunctionGroups();
        }
        #endregion

        //---------------------------------------------------------------------------
        // Private methods
        //---------------------------------------------------------------------------
        #region Private Methods

        private void BuildOverviewBankControlGroups()
        {
            // The overview is sized as 41 banks of 12 strips; these constants are repeated in
            // every builder method that declares them, so changing the bank or strip count means
            // changing each copy.
            const int BankCount = 41;
            const byte StripsPerBank = 12;
            for (int layer = 1; layer <= BankCount; layer++)
            {
                // "D2" pads the layer to two digits, so layer 1 gives "OverviewBank01" and layer
                // 41 gives "OverviewBank41".
                string prefix = "OverviewBank" + layer.ToString("D2");
                // Each specifier returned for the OverviewBank regularity from 1 to StripsPerBank
                // becomes one control group, so one bank yields one group per strip.
                foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.OverviewBank, 1, StripsPerBank))
                {
                    // The group id combines the strip specifier with the bank prefix, so each bank
                    // and strip pair gets its own id, while the control names below carry only the
                    // bank prefix.
                    ControlGroup controlGroup = new ControlGroup(specifier.ToControlGroupId(prefix));
                    // These 21 controls are added in a fixed order that the path function groups
                    // mirror slot for slot (DualLeds with the fader LED, SignalMeter with Meter,
                    // and on to RecallProtect with PathSnapshotProtect); adding or reordering a
                    // control needs the same change in BuildOverviewFunctionGroups, including the
                    // 21-slot blank group.
                    controlGroup.AddControl(prefix + ".OverviewDualLeds");
                    controlGroup.AddControl(prefix + ".OverviewSignalMeter");
                    controlGroup.AddControl(prefix + ".OverviewPhantomLed");
                    controlGroup.AddControl(prefix + ".OverviewPhantomLedTB");
                    controlGroup.AddControl(prefix + ".OverviewPhaseLed");
                    controlGroup.AddControl(prefix + ".OverviewPhaseLedTB");
                    controlGroup.AddControl(prefix + ".OverviewChannelShortName");
                    controlGroup.AddControl(prefix + ".OverviewChannelColor");
                    controlGroup.AddControl(prefix + ".OverviewFader");
                    controlGroup.AddControl(prefix + ".OverviewCompressorMeter");
                    controlGroup.AddControl(prefix + ".OverviewGateMeter");
                    controlGroup.AddControl(prefix + ".OverviewGateMeterIn");
                    controlGroup.AddControl(prefix + ".OverviewInsert1");
                    controlGroup.AddControl(prefix + ".OverviewInsert2");
                    controlGroup.AddControl(prefix + ".OverviewSolo");
                    controlGroup.AddControl(prefix + ".OverviewMute");
                    controlGroup.AddControl(prefix + ".OverviewBarVisibility");
                    controlGroup.AddControl(prefix + ".OverviewBarSelect");
                    controlGroup.AddControl(prefix + ".OverviewMeterExpanded");
                    controlGroup.AddControl(prefix + ".DSPDeallocated");
                    controlGroup.AddControl(prefix + ".OverviewBarRecallProtect");
                }
            }
            {
                // One group with Layer regularity and values 2 and 0 holds the link mode followed
                // by the 41 bank group-name controls, 42 in all, matching the 42 entries of
                // OverviewBayFunctions.
                ControlGroup controlGroup = new ControlGroup(
                    new ControlGroupId("OverviewBay", AssignerRegularity.Layer, 2, 0));
                controlGroup.AddControl("OverviewScreenControls.LinkMode");
                {
                    for (int layer = 1; layer <= BankCount; layer++)
                    {
                        // For example, layer 7 adds "OverviewBank07.OverviewGroupName"; banks are
                        // appended in ascending order, as the bay functions are.
                        controlGroup.AddControl("OverviewBank" + layer.ToString("D2") + ".OverviewGroupName");
                    }
                }
            }
        }


        /// <summary>
        /// Builds one single-control group per bank strip, using the same 41 by 12 layout, for the
        /// strip select switch, e.g. "OverviewBank03.GlobalStripControls.SelectSwitch".
        /// </summary>
        private void BuildGlobalStripControlGroups()
        {
            const int BankCount = 41;
            const byte StripsPerBank = 12;
            for (int layer = 1; layer <= BankCount; layer++)
            {
                string prefix = "OverviewBank" + layer.ToString("D2") + ".GlobalStripControls";
                foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.OverviewBank, 1, StripsPerBank))
                {
                    ControlGroup controlGroup = new ControlGroup(specifier.ToControlGroupId(prefix));
                    controlGroup.AddControl(prefix + ".SelectSwitch");
                }
            }
        }


        /// <summary>
        /// Builds three kinds of function group in turn: the blank overview group, one group per
        /// path specifier, and the bay group.
        /// </summary>
        private void BuildOverviewFunctionGroups()
        {
            // The blank group has 21 slots: 16 empty entries, then LedOff, empty, LedOff, LedOff,
            // empty. Given the control order, this turns off bar visibility (slot 16), meter
            // expanded (18) and DSP deallocated (19), and leaves the rest unassigned.
            FunctionGroup editFunctionGroup = (new FunctionGroup("BlankOverviewFunctions", AssignerRegularity.Global, 0, 0));
            int i;
            for (i = 0; i < 16; i++)
            {
                editFunctionGroup.AddFunction(NoFunctionId);
            }
            editFunctionGroup.AddFunction(LedOffId);
            editFunctionGroup.AddFunction(NoFunctionId);
            editFunctionGroup.AddFunction(LedOffId);
            editFunctionGroup.AddFunction(LedOffId);
            editFunctionGroup.AddFunction(NoFunctionId);

            IEnumerable<AssignerRegularity> allPathRegularities = PathRegularityConfig.AllPathRegularities;
            // The query delegate is created on the first call and kept in the static field, so
            // later builds by any instance reuse it.
            if (pathSpecifierQuery == null)
            {
                pathSpecifierQuery = GetPathFunctionGroupSpecifiers;
            }

            // SelectMany flattens the specifiers of every path regularity into one sequence, so
            // the loop below builds a group for each path of each regularity.
            IEnumerable<FunctionGroupSpecifier> functionGroupSpecifiers =
                allPathRegularities.SelectMany(pathSpecifierQuery);

            foreach (FunctionGroupSpecifier specifier in functionGroupSpecifiers)
            {
                FunctionGroup functionGroup =
                    new FunctionGroup(specifier.ToFunctionGroupId("OverviewFunctions"));

                // The regularity drives every capability test below; the regular number is used
                // only to build the solo switch ids.
                AssignerRegularity regularity = specifier.Regularity;
                int regular = specifier.Regular;
                //
                // Fader LED
                //
                functionGroup.AddFunction(
                    PathRegularityConfig.HasDoubleInput(regularity)
                    ? LedOnId : LedOffId);
                //
                // IO Overview items
                //
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    // In each if/else of this loop, both arms add the same number of entries (one,
                    // two or three), so every path group ends with exactly 21 slots whatever its
                    // regularity supports.
                    functionGroup.AddFunction("Meter");
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

                // Standard input is tested before double input, so a regularity reporting both
                // gets the single phantom entry plus an empty slot.
                if (PathRegularityConfig.HasStandardInput(regularity))
                {
                    functionGroup.AddFunction("PhantomPower");
                    functionGroup.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    // The trailing 1 and 2 give the two inputs of a double-input path their own
                    // entries, filling the PhantomLed and PhantomLedTB slots.
                    functionGroup.AddFunction("PhantomPower", null, null, 1);
                    functionGroup.AddFunction("PhantomPower", null, null, 2);
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }

                // Polarity needs HasPolarityInvert first; only then does double input decide
                // between two numbered entries and one entry plus an empty slot.
                if (PathRegularityConfig.HasPolarityInvert(regularity))
                {
                    if (PathRegularityConfig.HasDoubleInput(regularity))
                    {
                        functionGroup.AddFunction("InputPolarity", null, null, 1);
                        functionGroup.AddFunction("InputPolarity", null, null, 2);
                    }
                    else
                    {
                        functionGroup.AddFunction("InputPolarity");
                        functionGroup.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }

                // Label, colour and fader gain are added for every path without any capability
                // test, as is FaderMute further down.
                functionGroup.AddFunction("PathLabel");
                functionGroup.AddFunction("PathColourLed");
                functionGroup.AddFunction("FaderGain");
                //
                // Processing overview
                //
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    functionGroup.AddFunction("CompMeter");
                    functionGroup.AddFunction("GateStatusMeter");
                    functionGroup.AddFunction("GateIn");
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }

                // Only paths with two inserts get insert functions; a path failing this test gets
                // two empty slots, even if it has one insert.
                if (PathRegularityConfig.HasTwoInserts(regularity))
                {
                    functionGroup.AddFunction("InsertInA");
                    functionGroup.AddFunction("InsertInB");
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                    functionGroup.AddFunction(NoFunctionId);
                }
                //
                // Solo/Mute
                //
                if (PathRegularityConfig.HasSolo(regularity))
                {
                    if (PathRegularityConfig.HasSoloInPlace(regularity))
                    {

                        // For solo-in-place paths the solo slot is filled by a TwoToOneSwitch
                        // built from this path's Solo and PressHold.SIP functions and the global
                        // SoloInPlaceEnable; only the id of its combined function, CombinedSoloSIP
                        // for the same regularity and regular, goes into the group.
                        functionGroup.AddFunction(
                            new TwoToOneSwitch(
                                new NetworkFunctionId(
                                    "Solo", regularity, regular),
                                new NetworkFunctionId(
                                    "PressHold.SIP", regularity, regular),
                                new FunctionId(
                                    "CombinedSoloSIP", regularity, regular),
                                new NetworkFunctionId(
                                    "SoloInPlaceEnable",
                                    AssignerRegularity.Global, 0,
                                    0)).CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        // Paths with solo but no solo-in-place get the plain Solo function in the
                        // same slot.
                        functionGroup.AddFunction("Solo");
                    }
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

                functionGroup.AddFunction("FaderMute");
                //
                // Selection
                //
                functionGroup.AddFunction(LedOnId);
                // The bar-select slot reads IsMasterSelectedPath from the Info location, while the
                // bar-visibility slot just before it is always LedOn.
                functionGroup.AddFunction(
                    "IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Info);
                // This entry names one Global function (regularity Global, 0, 0) at the
                // OtherClient location, so every path group shares the same meter-expanded
                // function.
                functionGroup.AddFunction("OverviewMeterExpanded", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.OtherClient);

                // Unplugged
                //
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    // Uses the same audio-path test as the meter slot, so non-audio paths leave
                    // both slots empty.
                    functionGroup.AddFunction("DSPDeallocated");
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }

                //
                // Snapshot recall protect
                //
                if (PathRegularityConfig.HasSnapshotProtect(regularity))
                {
                    // Paths without snapshot protection leave the last of the 21 slots empty.
                    functionGroup.AddFunction("PathSnapshotProtect");
                }
                else
                {
                    functionGroup.AddFunction(NoFunctionId);
                }
            }

            {
                // The bay group mirrors the OverviewBay control group: the link mode from the Info
                // location first, then one bank name per bank.
                FunctionGroup overviewBayFunctionGroup =
                    new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Global, 0, 0));

                overviewBayFunctionGroup.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.Info);

                {
                    const int BankCount = 41;
                    for (int layer = 1; layer <= BankCount; layer++)
                    {
                       // Each bank adds OverviewNoPadding.BankName with Bank regularity, 0, and
                       // the layer as its last number, at the Local location, giving 41 entries
                       // after the link mode in the order of the bank group-name controls.
                       overviewBayFunctionGroup.AddFunction("OverviewNoPadding.BankName", AssignerRegularity.Bank, 0 , layer, AssignerFunctionLocation.Local);
                    }
                }
            }
        }


        /// <summary>
        /// Builds one group per bank strip, named like "OverviewBank05.GlobalStripFunctions",
        /// holding a single Local function such as "OverviewBank05.SelectSwitch"; that name has no
        /// ".GlobalStripControls" segment, unlike the matching control.
        /// </summary>
        private void BuildGlobalStripFunctionGroups()
        {
            const int BankCount = 41;
            const byte StripsPerBank = 12;
            for (int layer = 1; layer <= BankCount; layer++)
            {
                string prefix = "OverviewBank" + layer.ToString("D2");
                foreach (FunctionGroupSpecifier specifier in GetFunctionGroupSpecifiers(AssignerRegularity.OverviewBank, 1, StripsPerBank))
                {
                    FunctionGroup functionGroup = new FunctionGroup(specifier.ToFunctionGroupId(prefix + ".GlobalStripFunctions"));
                    functionGroup.AddFunction(prefix + ".SelectSwitch", null, null, null, AssignerFunctionLocation.Local);
                }
            }
        }
        #endregion

        //---------------------------------------------------------------------------
        // Private methods
        //---------------------------------------------------------------------------
        #region Private Methods

        /// <summary>
        /// Query for each regularity a group of specifiers, one for each path.
        /// </summary>
        private static IEnumerable<FunctionGroupSpecifier> GetPathFunctionGroupSpecifiers(AssignerRegularity regularity)
        {
            // Forwards to the base overload that takes only a regularity, which is the shape
            // SelectMany needs for its selector.
            return GetFunctionGroupSpecifiers(regularity);
        }

        /// <summary>
        /// Static, so it is shared by all instances; it stays null until the first call of
        /// BuildOverviewFunctionGroups assigns it.
        /// </summary>
        private static System.Func<AssignerRegularity, IEnumerable<FunctionGroupSpecifier>> pathSpecifierQuery;
        #endregion
    }
}
