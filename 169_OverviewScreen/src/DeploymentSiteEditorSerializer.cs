/*
 * Declares the overview screen's assigner groups for 41 banks of 12 strips: control groups name
 * the screen's per-bank controls, and function groups list the functions, LED states or empty
 * placeholders set against them. For each bank, the strip control groups hold 21 controls in a
 * fixed order. The per-path function groups hold 21 entries in that same order, and a blank group
 * holds 21 placeholder entries. Bay-level and surface-level groups carry one entry per bank, the
 * bay groups with a link-mode entry first. A global-strip select switch is described once per
 * strip specifier on both the control side and the function side.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
    /// <summary>
    /// The two overrides each call a pair of helpers written as mirrors of each other, so changing
    /// the count or order of entries on one side without the other breaks their match.
    /// </summary>
    internal class DeploymentSiteEditorSerializer : GroupBuilder
    {
        /// <summary>
        /// Banks are numbered 1 to 41 inclusive in every loop below and formatted with two digits,
        /// so bank 7 becomes OverviewBank07 and bank 41 becomes OverviewBank41; a count above 99
        /// would give three-digit names.
        /// </summary>
        private const int NumBanks = 41;
        /// <summary>
        /// Passed as the upper argument, with 1 as the lower, to both GetControlGroupSpecifiers and
        /// GetFunctionGroupSpecifiers, which keeps strip control groups and strip function groups
        /// on the same range.
        /// </summary>
        private const int NumStripsPerBank = 12;

        protected override void BuildControlGroups()
        {
            BuildStripControlGroups();
            BuildGlobalStripControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildOverviewFunctionGroups();
            BuildGlobalStripFunctionGroups();
        }

        /// <summary>
        /// Builds the per-strip control groups for every bank, then one bay group and one surface
        /// group that each hold one control per bank.
        /// </summary>
        private void BuildStripControlGroups()
        {
            for (int bayNum = 1; bayNum <= NumBanks; ++bayNum)
            {
                string prefix = $"OverviewBank{bayNum:D2}";
                // One control group is made per specifier returned. Every group in a bank receives
                // the same bank-prefixed control names and differs only in the group id the
                // specifier derives from the prefix.
                foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.Endangered, 1, NumStripsPerBank))
                {
                    ControlGroup controlGroup = new ControlGroup(
                        specifier.ToControlGroupId(prefix)
                        , AssignerControlLocation.Internal
                    );

                    // These 21 controls run in the same order as the 21 entries of each path
                    // function group (commented 0 to 18, plus two trailing entries) and as the 21
                    // entries of BlankOverviewFunctions. Inserting a control here means inserting
                    // a matching entry at the same position in both.
                    controlGroup.AddControl($"{prefix}.OverviewDualLeds");
                    controlGroup.AddControl($"{prefix}.OverviewSignalMeter");
                    controlGroup.AddControl($"{prefix}.OverviewPhantomLed");
                    controlGroup.AddControl($"{prefix}.OverviewPhantomLedTB");
                    controlGroup.AddControl($"{prefix}.OverviewPhaseLed");
                    controlGroup.AddControl($"{prefix}.OverviewPhaseLedTB");
                    controlGroup.AddControl($"{prefix}.OverviewChannelShortName");
                    controlGroup.AddControl($"{prefix}.OverviewChannelColor");
                    controlGroup.AddControl($"{prefix}.OverviewFader");
                    controlGroup.AddControl($"{prefix}.OverviewCompressorMeter");
                    controlGroup.AddControl($"{prefix}.OverviewGateMeter");
                    controlGroup.AddControl($"{prefix}.OverviewGateMeterIn");
                    controlGroup.AddControl($"{prefix}.OverviewInsert1");
                    controlGroup.AddControl($"{prefix}.OverviewInsert2");
                    controlGroup.AddControl($"{prefix}.OverviewSolo");
                    controlGroup.AddControl($"{prefix}.OverviewMute");
                    controlGroup.AddControl($"{prefix}.OverviewBarVisibility");
                    controlGroup.AddControl($"{prefix}.OverviewBarSelect");
                    controlGroup.AddControl($"{prefix}.OverviewMeterExpanded");
                    controlGroup.AddControl($"{prefix}.DSPDeallocated");
                    controlGroup.AddControl($"{prefix}.OverviewBarRecallProtect");
                }
            }

            // Holds 42 controls: LinkMode first, then the group name of banks 1 to 41. This
            // matches the PathLink.Mode entry and the 41 BankName entries in OverviewBayFunctions.
            ControlGroup offeringLevelControlGroup = new ControlGroup(
                new ControlGroupId("OverviewBay", AssignerRegularity.Schoolable, 2, 0)
                , AssignerControlLocation.Internal
            );
            offeringLevelControlGroup.AddControl("OverviewScreenControls.LinkMode");

            for (int bayNum = 1; bayNum <= NumBanks; ++bayNum)
            {
                offeringLevelControlGroup.AddControl($"OverviewBank{bayNum:D2}.OverviewGroupName");
            }

            // Holds 41 controls, one AssignGuiBankToScreen per bank. It matches the 41 entries in
            // OverviewSurfaceFunctions, which uses the same Break regularity and the same 0, 1
            // arguments.
            ControlGroup renamerControlGroup = new ControlGroup(
                new ControlGroupId("OverviewSurface", AssignerRegularity.Break, 0, 1)
                , AssignerControlLocation.Internal
            );
            for (int bayNum = 1; bayNum <= NumBanks; ++bayNum)
            {
                renamerControlGroup.AddControl($"OverviewBank{bayNum:D2}.AssignGuiBankToScreen");
            }
        }

        /// <summary>
        /// Adds one control group per strip specifier under a GlobalStripControls prefix, each
        /// holding only that bank's SelectSwitch. The matching function groups come from
        /// BuildGlobalStripFunctionGroups.
        /// </summary>
        private void BuildGlobalStripControlGroups()
        {
            for (int bayNum = 1; bayNum <= NumBanks; ++bayNum)
            {
                string prefix = $"OverviewBank{bayNum:D2}.GlobalStripControls";
                foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.Endangered, 1, NumStripsPerBank))
                {
                    ControlGroup controlGroup = new ControlGroup(
                        specifier.ToControlGroupId(prefix)
                        , AssignerControlLocation.Internal
                    );
                    controlGroup.AddControl($"{prefix}.SelectSwitch");
                }
            }
        }

        /// <summary>
        /// Builds a fixed blank group, then one function group per path specifier across all path
        /// regularities, then the bay and surface function groups.
        /// </summary>
        private void BuildOverviewFunctionGroups()
        {
            FunctionGroup overviewFunctions = new FunctionGroup(
                "BlankOverviewFunctions"
                , AssignerRegularity.ServiceUnit
                , 0
                , 0
            );
            // Positions 0 to 15 are all empty. The next five calls fill positions 16 to 20:
            // LED-off at 16, 18 and 19, and empty at 17 and 20. This gives the blank group the
            // same 21-entry length as each path group.
            for (int i = 0; i < 16; ++i)
            {
                overviewFunctions.AddFunction(NoFunctionId);
            }
            overviewFunctions.AddFunction(LedOffId);
            overviewFunctions.AddFunction(NoFunctionId);
            overviewFunctions.AddFunction(LedOffId);
            overviewFunctions.AddFunction(LedOffId);
            overviewFunctions.AddFunction(NoFunctionId);

            // Flattens the function-group specifiers of every path regularity into one sequence,
            // so one OverviewFunctions group is built for each specifier of each regularity.
            foreach (FunctionGroupSpecifier groupSpec in PathRegularityConfig.AllPathRegularities.SelectMany(pathReg => GetFunctionGroupSpecifiers(pathReg)))
            {
                FunctionGroup overviewPathFunctions = new FunctionGroup(groupSpec.ToFunctionGroupId("OverviewFunctions"));
                AssignerRegularity overviewPathReg = groupSpec.Regularity;
                // Used only by the solo-in-place switch ids below, which need the regularity and
                // regular number given explicitly; the other entries pass null for those
                // arguments.
                int reg = groupSpec.Regular;

                // 0
                overviewPathFunctions.AddFunction(PathRegularityConfig.HasDoubleInput(overviewPathReg) ? LedOnId : LedOffId);

                // 1
                if (PathRegularityConfig.HasMeter(overviewPathReg, true))
                    overviewPathFunctions.AddFunction("Meter", null, null,
                        null, AssignerFunctionLocation.Local);
                else
                    overviewPathFunctions.AddFunction(NoFunctionId);

                // 2, 3
                if (PathRegularityConfig.HasStandardInput(overviewPathReg))
                {
                    // Standard input is tested before double input. A regularity that reports both
                    // therefore gets one unindexed PhantomPower and an empty position 3, not the
                    // indexed pair.
                    overviewPathFunctions.AddFunction("PhantomPower", null, null,
                        null, AssignerFunctionLocation.Local);
                    overviewPathFunctions.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(overviewPathReg))
                {
                    // Indices 1 and 2 address the two inputs, filling positions 2 and 3 to match
                    // the PhantomLed and PhantomLedTB controls.
                    overviewPathFunctions.AddFunction("PhantomPower", null, null,
                        1, AssignerFunctionLocation.Local);
                    overviewPathFunctions.AddFunction("PhantomPower", null, null,
                        2, AssignerFunctionLocation.Local);
                }
                else
                {
                    overviewPathFunctions.AddFunction(NoFunctionId);
                    overviewPathFunctions.AddFunction(NoFunctionId);
                }

                // 4, 5
                if (PathRegularityConfig.HasPolarityInvert(overviewPathReg))
                    if (PathRegularityConfig.HasDoubleInput(overviewPathReg))
                    {
                        // The outer polarity if has no braces. The first else binds to this inner
                        // HasDoubleInput test and the second else to HasPolarityInvert, so a path
                        // without polarity invert gets two empty entries. Adding braces must keep
                        // that pairing.
                        overviewPathFunctions.AddFunction("InputPolarity", null, null,
                            1, AssignerFunctionLocation.Local);
                        overviewPathFunctions.AddFunction("InputPolarity", null, null,
                            2, AssignerFunctionLocation.Local);
                    }
                    else
                    {
                        // A single-input path fills position 4 only, leaving position 5 empty.
                        overviewPathFunctions.AddFunction("InputPolarity", null, null,
                            null, AssignerFunctionLocation.Local);
                        overviewPathFunctions.AddFunction(NoFunctionId);
                    }
                else
                {
                    overviewPathFunctions.AddFunction(NoFunctionId);
                    overviewPathFunctions.AddFunction(NoFunctionId);
                }

                // 6
                overviewPathFunctions.AddFunction("PathLabel", null, null,
                    null, AssignerFunctionLocation.Local);

                // 7
                overviewPathFunctions.AddFunction("PathColourLed", null, null,
                    null, AssignerFunctionLocation.Local);

                // 8
                overviewPathFunctions.AddFunction("FaderGain", null, null,
                    null, AssignerFunctionLocation.Local);

                // 9, 10, 11
                if (PathRegularityConfig.HasDynamics(overviewPathReg))
                {
                    // Positions 9 to 11 are either all present or all empty, depending only on the
                    // HasDynamics test.
                    overviewPathFunctions.AddFunction("CompMeter", null, null,
                        null, AssignerFunctionLocation.Local);
                    overviewPathFunctions.AddFunction("GateStatusMeter", null, null,
                        null, AssignerFunctionLocation.Local);
                    overviewPathFunctions.AddFunction("GateIn", null, null,
                        null, AssignerFunctionLocation.Local);
                }
                else
                {
                    overviewPathFunctions.AddFunction(NoFunctionId);
                    overviewPathFunctions.AddFunction(NoFunctionId);
                    overviewPathFunctions.AddFunction(NoFunctionId);
                }

                // 12, 13
                if (PathRegularityConfig.HasTwoInserts(overviewPathReg))
                {
                    // Both insert positions depend only on HasTwoInserts, so whenever it is false,
                    // positions 12 and 13 are both empty.
                    overviewPathFunctions.AddFunction("InsertInA", null, null,
                        null, AssignerFunctionLocation.Local);
                    overviewPathFunctions.AddFunction("InsertInB", null, null,
                        null, AssignerFunctionLocation.Local);
                }
                else
                {
                    overviewPathFunctions.AddFunction(NoFunctionId);
                    overviewPathFunctions.AddFunction(NoFunctionId);
                }

                // 14
                if (!PathRegularityConfig.HasSolo(overviewPathReg))
                {
                    // HasSolo is checked first, so a path without solo gets an empty position 14
                    // even where HasSoloInPlace would report true.
                    overviewPathFunctions.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasSoloInPlace(overviewPathReg))
                {
                    // Builds a TwoToOneSwitch from four ids: the path's Solo and PressHold.SIP
                    // ids, a CombinedSoloSIP id at the same regularity and regular number, and a
                    // ServiceUnit-level SoloInPlaceEnable id. Only the switch's combined function
                    // id goes into the group.
                    TwoToOneSwitch soloSwitch = new TwoToOneSwitch(
                        new NetworkFunctionId(
                            "Solo"
                            , overviewPathReg
                            , reg
                            , 0
                            , AssignerFunctionLocation.Local
                        )
                        , new NetworkFunctionId(
                            "PressHold.SIP"
                            , overviewPathReg
                            , reg
                            , 0
                            , AssignerFunctionLocation.Local
                        )
                        , new FunctionId("CombinedSoloSIP", overviewPathReg, reg, 0)
                        , new NetworkFunctionId(
                            "SoloInPlaceEnable"
                            , AssignerRegularity.ServiceUnit
                            , 0
                            , 0
                            , AssignerFunctionLocation.Local
                        )
                    );
                    overviewPathFunctions.AddFunction(soloSwitch.CombinedSwitchFunction.Id);
                }
                else
                {
                    overviewPathFunctions.AddFunction("Solo", null, null,
                        null, AssignerFunctionLocation.Local);
                }

                // 15
                overviewPathFunctions.AddFunction("FaderMute", null, null,
                    null, AssignerFunctionLocation.Local);
                
                // 16
                overviewPathFunctions.AddFunction(LedOnId);

                // 17
                overviewPathFunctions.AddFunction("IsMasterSelectedPath", null, null,
                    null, AssignerFunctionLocation.Attached);

                // 18
                overviewPathFunctions.AddFunction("OverviewMeterExpanded", AssignerRegularity.ServiceUnit, 0, 0, AssignerFunctionLocation.RemoteFader);


                // Positions 19 and 20 have no index comment. They match DSPDeallocated and
                // OverviewBarRecallProtect, the last two controls in each strip control group.
                if (PathRegularityConfig.IsAudioPath(overviewPathReg))
                    overviewPathFunctions.AddFunction("DSPDeallocated", null, null,
                        null, AssignerFunctionLocation.Local);
                else
                    overviewPathFunctions.AddFunction(NoFunctionId);

                if (PathRegularityConfig.HasSnapshotProtect(overviewPathReg))
                    overviewPathFunctions.AddFunction("PathSnapshotProtect", null, null, null, AssignerFunctionLocation.Local);
                else
                    overviewPathFunctions.AddFunction(NoFunctionId);
            }

            // These bay functions use ServiceUnit regularity with 0, 0, while the matching
            // OverviewBay control group uses Schoolable with 2, 0. PathLink.Mode comes first so
            // that it lines up with LinkMode, followed by one BankName per bank.
            FunctionGroup overviewBayFunctions = new FunctionGroup(new FunctionGroupId(
                "OverviewBayFunctions"
                , AssignerRegularity.ServiceUnit
                , 0
                , 0
            ));
            overviewBayFunctions.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.Attached);
            for (int i = 1; i <= NumBanks; ++i)
            {
                // Each BankName entry carries the bank number as its last numeric argument under
                // SlicingTool regularity. For example, bank 5 is addressed as SlicingTool 0, 5
                // with Internal location.
                overviewBayFunctions.AddFunction("OverviewNoPadding.BankName", AssignerRegularity.SlicingTool, 0, i, AssignerFunctionLocation.Internal);
            }

            FunctionGroup overviewLevelFunctions = new FunctionGroup(new FunctionGroupId(
                "OverviewSurfaceFunctions"
                , AssignerRegularity.Break
                , 0
                , 1
            ));
            for (int i = 1; i <= NumBanks; ++i)
            {
                // All 41 entries are identical, with null regularity arguments and Attached
                // location. Their count matches the 41 AssignGuiBankToScreen controls.
                overviewLevelFunctions.AddFunction("AssignGuiBankToScreen", null, null, null, AssignerFunctionLocation.Attached);
            }
        }

        /// <summary>
        /// Mirrors BuildGlobalStripControlGroups with the same bank loop and strip specifier range,
        /// building one function group per specifier that holds a single SelectSwitch function.
        /// </summary>
        private void BuildGlobalStripFunctionGroups()
        {
            for (int bayNum = 1; bayNum <= NumBanks; ++bayNum)
            {
                string prefix = $"OverviewBank{bayNum:D2}";
                foreach (FunctionGroupSpecifier specifier in GetFunctionGroupSpecifiers(AssignerRegularity.Endangered, 1, NumStripsPerBank))
                {
                    FunctionGroup controlGroup = new FunctionGroup(
                        specifier.ToFunctionGroupId($"{prefix}.GlobalStripFunctions")
                    );
                    controlGroup.AddFunction($"{prefix}.SelectSwitch", null, null, null, AssignerFunctionLocation.Internal);
                }
            }
        }
    }
}
