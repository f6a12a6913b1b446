/*
 * Builds the assigner control groups and function groups for a 41-bank overview screen, by
 * overriding the two build hooks of GroupBuilder. Control side: for each bank and each specifier
 * from the 1 to 12 RootControl range, it makes a group of 21 named bank controls and a separate
 * group holding that strip's select switch. It also makes one bay group and one surface group that
 * each list a control from every bank. Function side: it makes one function group per path
 * specifier over all path regularities, with 21 entries that pad features a path lacks with
 * NoFunctionId or LedOffId so the count stays fixed. It adds a blank 21-entry group, bay and
 * surface function groups whose entry counts match their control groups, and per-bank strip select
 * functions.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.UIConfig;
using static PRIRORA.UIConfig.PathRegularityConfig;

namespace OverviewScreen
{
    class ProcessAttributeDatabaseEditor : GroupBuilder
    {
        /// <summary>
        /// Number of overview banks; every per-bank loop runs 1 to BankCount inclusive, and the D2
        /// format turns 1 into "OverviewBank01" and 41 into "OverviewBank41".
        /// </summary>
        private const int BankCount = 41;

        /// <summary>
        /// Upper end of the specifier range passed with start 1 in the three per-bank specifier
        /// loops, so each bank is asked for RootControl specifiers 1 to 12.
        /// </summary>
        private const int SpecifierRangeEnd = 12;

        public ProcessAttributeDatabaseEditor()
        { }

        /// <summary>
        /// Control groups are built bank groups first, then strip groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildBankControlGroups();
            BuildStripControlGroups();
        }

        /// <summary>
        /// Function groups follow the same bank-then-strip order as the control groups.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildBankFunctionGroups();
            BuildStripFunctionGroups();
        }

        /// <summary>
        /// Creates the per-bank display groups, then one bay group and one surface group that each
        /// collect a single control from all 41 banks.
        /// </summary>
        private void BuildBankControlGroups()
        {
            for (int bank = 1; bank <= BankCount; bank++)
            {
                string bankName = $"OverviewBank{bank:D2}";

                AssignerRegularity regularity = AssignerRegularity.RootControl;
                int? rangeStart = 1;
                int? rangeEnd = SpecifierRangeEnd;
                int offset = 0;
                int? limit = null;

                // The specifier yields both the group id suffix and, through ToControlGroupId,
                // ties the group to this bank's name.
                foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(regularity, rangeStart, rangeEnd, offset, limit))
                {
                    var group = new ControlGroup(specifier.ToControlGroupId(bankName), AssignerControlLocation.SecondaryControl);

                    // Exactly 21 controls are added here, matching the 21 entries each path
                    // function group and the blank function group receive. Reordering or adding a
                    // control without the same change on the function side breaks that count.
                    group.AddControl($"{bankName}.OverviewDualLeds");
                    group.AddControl($"{bankName}.OverviewSignalMeter");
                    group.AddControl($"{bankName}.OverviewPhantomLed");
                    group.AddControl($"{bankName}.OverviewPhantomLedTB");
                    group.AddControl($"{bankName}.OverviewPhaseLed");
                    group.AddControl($"{bankName}.OverviewPhaseLedTB");
                    group.AddControl($"{bankName}.OverviewChannelShortName");
                    group.AddControl($"{bankName}.OverviewChannelColor");
                    group.AddControl($"{bankName}.OverviewFader");
                    group.AddControl($"{bankName}.OverviewCompressorMeter");
                    group.AddControl($"{bankName}.OverviewGateMeter");
                    group.AddControl($"{bankName}.OverviewGateMeterIn");
                    group.AddControl($"{bankName}.OverviewInsert1");
                    group.AddControl($"{bankName}.OverviewInsert2");
                    group.AddControl($"{bankName}.OverviewSolo");
                    group.AddControl($"{bankName}.OverviewMute");
                    group.AddControl($"{bankName}.OverviewBarVisibility");
                    group.AddControl($"{bankName}.OverviewBarSelect");
                    group.AddControl($"{bankName}.OverviewMeterExpanded");
                    group.AddControl($"{bankName}.DSPDeallocated");
                    group.AddControl($"{bankName}.OverviewBarRecallProtect");
                }
            }

            // The bay group holds the link mode control followed by one group-name control per
            // bank, 42 controls in all. OverviewBayFunctions holds PathLink.Mode followed by 41
            // bank names, also 42.
            var bayGroup = new ControlGroup(new ControlGroupId("OverviewBay", AssignerRegularity.ScreenRegularity, 2, 0), AssignerControlLocation.SecondaryControl);
            bayGroup.AddControl("OverviewScreenControls.LinkMode");

            for (int bank = 1; bank <= BankCount; bank++)
            {
                bayGroup.AddControl($"OverviewBank{bank:D2}.OverviewGroupName");
            }

            // The surface group gets one AssignGuiBankToScreen control per bank, 41 in all.
            // OverviewSurfaceFunctions adds the same function 41 times to match.
            var surfaceGroup = new ControlGroup(new ControlGroupId("OverviewSurface", AssignerRegularity.AppRegularity, 0, 1), AssignerControlLocation.SecondaryControl);

            for (int bank = 1; bank <= BankCount; bank++)
            {
                surfaceGroup.AddControl($"OverviewBank{bank:D2}.AssignGuiBankToScreen");
            }
        }

        /// <summary>
        /// Gives each bank's strip controls a separate one-control group per specifier, holding
        /// only its select switch, using the same 1 to 12 RootControl range as the bank groups.
        /// </summary>
        private void BuildStripControlGroups()
        {
            for (int bank = 1; bank <= BankCount; bank++)
            {
                string stripName = $"OverviewBank{bank:D2}.GlobalStripControls";

                AssignerRegularity regularity = AssignerRegularity.RootControl;
                int? rangeStart = 1;
                int? rangeEnd = SpecifierRangeEnd;
                int offset = 0;
                int? limit = null;

                foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(regularity, rangeStart, rangeEnd, offset, limit))
                {
                    var group = new ControlGroup(specifier.ToControlGroupId(stripName), AssignerControlLocation.SecondaryControl);
                    group.AddControl($"{stripName}.SelectSwitch");
                }
            }
        }

        /// <summary>
        /// Builds the blank group, one function group per path specifier, and the bay and surface
        /// function groups. Each path group adds its entries in a fixed order of 21 slots, with
        /// optional features replaced by NoFunctionId or LedOffId.
        /// </summary>
        private void BuildBankFunctionGroups()
        {
            // Blank group of 21 entries: 16 NoFunctionId, then LedOffId, NoFunctionId, LedOffId,
            // LedOffId, NoFunctionId for slots 17 to 21.
            var blankGroup = new FunctionGroup("BlankOverviewFunctions", AssignerRegularity.LinkRegularity, 0, 0);

            for (int i = 0; i < 16; i++)
            {
                blankGroup.AddFunction(NoFunctionId);
            }

            blankGroup.AddFunction(LedOffId);
            blankGroup.AddFunction(NoFunctionId);
            blankGroup.AddFunction(LedOffId);
            blankGroup.AddFunction(LedOffId);
            blankGroup.AddFunction(NoFunctionId);

            // Flattens the function group specifiers of every path regularity into one sequence,
            // so each path gets its own group named from "OverviewFunctions".
            foreach (var pathSpecifier in PathRegularityConfig.AllPathRegularities.SelectMany(GetPathFunctionGroupSpecifiers))
            {
                var specification = new FunctionGroup(pathSpecifier.ToFunctionGroupId("OverviewFunctions"));

                var regularity = pathSpecifier.Regularity;
                var regular = pathSpecifier.Regular;

                // Slot 1: the dual LED is lit only for double-input paths.
                specification.AddFunction(HasDoubleInput(regularity) ? LedOnId : LedOffId);

                if (IsAudioPath(regularity))
                {
                    specification.AddFunction("Meter", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                }

                // Slots 3 and 4: standard input uses one PhantomPower and pads the second slot.
                // Double input uses PhantomPower with indexes 1 and 2. Otherwise both slots are
                // padded.
                if (HasStandardInput(regularity))
                {
                    specification.AddFunction("PhantomPower", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                    specification.AddFunction(NoFunctionId);
                }

                else if (HasDoubleInput(regularity))
                {
                    specification.AddFunction("PhantomPower", null, null, 1, AssignerFunctionLocation.SecondaryFunction);
                    specification.AddFunction("PhantomPower", null, null, 2, AssignerFunctionLocation.SecondaryFunction);
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                    specification.AddFunction(NoFunctionId);
                }

                // Slots 5 and 6 follow the same single-or-double pattern for InputPolarity, but
                // only when the path supports polarity invert.
                if (HasPolarityInvert(regularity))
                {
                    if (HasDoubleInput(regularity))
                    {
                        specification.AddFunction("InputPolarity", null, null, 1, AssignerFunctionLocation.SecondaryFunction);
                        specification.AddFunction("InputPolarity", null, null, 2, AssignerFunctionLocation.SecondaryFunction);
                    }

                    else
                    {
                        specification.AddFunction("InputPolarity", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                        specification.AddFunction(NoFunctionId);
                    }
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                    specification.AddFunction(NoFunctionId);
                }

                // Slots 7 to 9 are present on every path: label, colour LED and fader gain.
                specification.AddFunction("PathLabel", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                specification.AddFunction("PathColourLed", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                specification.AddFunction("FaderGain", null, null, null, AssignerFunctionLocation.SecondaryFunction);

                // Slots 10 to 12 hold the dynamics meters, all three present or all three padded.
                if (HasDynamics(regularity))
                {
                    specification.AddFunction("CompMeter", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                    specification.AddFunction("GateStatusMeter", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                    specification.AddFunction("GateIn", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                    specification.AddFunction(NoFunctionId);
                    specification.AddFunction(NoFunctionId);
                }

                // Slots 13 and 14 hold inserts A and B, present only for paths with two inserts.
                if (HasTwoInserts(regularity))
                {
                    specification.AddFunction("InsertInA", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                    specification.AddFunction("InsertInB", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                    specification.AddFunction(NoFunctionId);
                }

                // Slot 15 always takes exactly one entry: the combined solo and solo-in-place
                // switch, plain Solo, or padding.
                if (HasSolo(regularity))
                {
                    // Only the Id of the switch's CombinedSwitchFunction is added, named
                    // "CombinedSoloSIP" at this path's regularity and regular. The enable function
                    // is given at link regularity 0, 0 for every path.
                    if (HasSoloInPlace(regularity))
                    {
                        // Solo and press-and-hold solo-in-place combined into one switch
                        specification.AddFunction(
                            new TwoToOneSwitch(
                                new NetworkFunctionId(
                                    "Solo", regularity, regular, 0, AssignerFunctionLocation.SecondaryFunction),
                                new NetworkFunctionId(
                                    "PressHold.SIP", regularity, regular, 0, AssignerFunctionLocation.SecondaryFunction),
                                new FunctionId(
                                    "CombinedSoloSIP", regularity, regular, 0),
                                new NetworkFunctionId(
                                    "SoloInPlaceEnable", AssignerRegularity.LinkRegularity, 0, 0,
                                    AssignerFunctionLocation.SecondaryFunction))
                            .CombinedSwitchFunction.Id);
                    }

                    else
                    {
                        specification.AddFunction("Solo", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                    }
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                }

                // Slots 16 to 19 are present on every path. Slot 17 is a fixed lit LED, where the
                // blank group has LedOffId.
                specification.AddFunction("FaderMute", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                specification.AddFunction(LedOnId);
                // Only this entry in the path groups uses the PrimaryFunction location.
                specification.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.PrimaryFunction);
                // Unlike its neighbours, this entry names an explicit link regularity with indexes
                // 0, 0 instead of nulls, and uses NoLayoutFunction.
                specification.AddFunction("OverviewMeterExpanded", AssignerRegularity.LinkRegularity, 0, 0, AssignerFunctionLocation.NoLayoutFunction);
                
                // Slot 20 is DSPDeallocated for audio paths, matching the bank control of the same
                // name.
                if (IsAudioPath(regularity))
                {
                    specification.AddFunction("DSPDeallocated", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                }

                // Slot 21, the last, is the snapshot protect function when the path supports it.
                if (HasSnapshotProtect(regularity))
                {
                    specification.AddFunction("PathSnapshotProtect", null, null, null, AssignerFunctionLocation.SecondaryFunction);
                }

                else
                {
                    specification.AddFunction(NoFunctionId);
                }
            }

            var bayGroup = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.LinkRegularity, 0, 0));
            bayGroup.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.PrimaryFunction);
            for (int bank = 1; bank <= BankCount; bank++)
            {
                // Each bank name is addressed by OverviewBankRegularity with the bank number 1 to
                // 41 as its index, so entry order follows the bay group's group-name controls.
                bayGroup.AddFunction("OverviewNoPadding.BankName", AssignerRegularity.OverviewBankRegularity, 0, bank, AssignerFunctionLocation.DefaultFunction);
            }

            var surfaceGroup = new FunctionGroup(new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.AppRegularity, 0, 1));
            for (int bank = 1; bank <= BankCount; bank++)
            {
                // The same function is added once per bank, giving 41 identical entries to pair
                // with the 41 surface controls.
                surfaceGroup.AddFunction("AssignGuiBankToScreen", null, null, null, AssignerFunctionLocation.PrimaryFunction);
            }
        }

        /// <summary>
        /// Passes no range start, end or limit and offset 0, unlike the per-bank loops, which pass
        /// 1 to SpecifierRangeEnd.
        /// </summary>
        private static IEnumerable<FunctionGroupSpecifier> GetPathFunctionGroupSpecifiers(AssignerRegularity regularity)
        {
            return GetFunctionGroupSpecifiers(regularity, null, null, 0, null);
        }

        /// <summary>
        /// Mirrors BuildStripControlGroups: each bank and specifier from 1 to 12 gets a
        /// one-function group holding that bank's SelectSwitch.
        /// </summary>
        private void BuildStripFunctionGroups()
        {
            for (int bank = 1; bank <= BankCount; bank++)
            {
                string bankName = $"OverviewBank{bank:D2}";

                var regularity = AssignerRegularity.RootControl;
                int? rangeStart = 1;
                int? rangeEnd = SpecifierRangeEnd;
                int offset = 0;
                int? limit = null;

                foreach (var specifier in GetFunctionGroupSpecifiers(regularity, rangeStart, rangeEnd, offset, limit))
                {
                    var group = new FunctionGroup(specifier.ToFunctionGroupId($"{bankName}.GlobalStripFunctions"));
                    group.AddFunction($"{bankName}.SelectSwitch", null, null, null, AssignerFunctionLocation.DefaultFunction);
                }
            }
        }
    }
}
