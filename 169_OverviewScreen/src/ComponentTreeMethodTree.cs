/*
 * Builds the assigner control groups and function groups for an overview screen of 41 numbered
 * banks. Each of the two overrides first handles the bank strips and then the global select
 * strips. The control passes name every bank's on-screen controls. The function passes add
 * functions slot by slot in the same order, so slot n of a function group lines up with control n
 * of the matching control group. Where a path type lacks a feature, the slot is padded with
 * NoFunctionId or LedOffId. That padding keeps every path function group at 21 entries, the same
 * as the 21 bank controls.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
    /// <summary>
    /// AssignerGroups builder for a Meter.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class ComponentTreeMethodTree : GroupBuilder
    {
        /// <summary>
        /// Number of overview banks; every bank loop runs from 1 to this value inclusive. Both the
        /// control passes and the function passes read it, so changing it resizes both sides
        /// together.
        /// </summary>
        private const int outputDisposed = 41;
        /// <summary>
        /// Third argument passed to GetControlGroupSpecifiers and GetFunctionGroupSpecifiers.
        /// Because the same constant is used in both, the control specifiers and function
        /// specifiers are requested with identical arguments.
        /// </summary>
        private const int captionList = 12;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ComponentTreeMethodTree()
        {
        }

        /// <summary>
        /// Performs the building of the control groups.
        /// </summary>
        protected override void BuildControlGroups()
        {

            // control groups for OverviewBankNN
            SelectOutline();

            // control groups for GlobalStrips and MixStrips
            UncheckActivity();
        }

        /// <summary>
        /// Performs the building of the function groups.
        /// </summary>
        protected override void BuildFunctionGroups()
        {

            // function groups for OverviewBankNN
            RebuildBuilder();

            // function groups for GlobalStrips and MixStrips
            RebuildPath();
        }



        /// <summary>
        /// Control groups for OverviewBankNN
        /// </summary>
        private void SelectOutline()
        {
            // One pass per bank, from 1 to 41.
            for (int idx = 1; idx <= outputDisposed; idx++)
            {
                // Padded to two digits, so idx 7 gives "OverviewBank07" and idx 41 gives
                // "OverviewBank41". RebuildBuilder and RebuildPath build the same prefix, and the
                // names must agree with those function groups.
                var SelectionPrefix = "OverviewBank" + idx.ToString("D2");

                // One control group is created per specifier returned for this bank, and its ID is
                // derived from the specifier plus the bank prefix.
                foreach (var controlGroupSpecifier in GetControlGroupSpecifiers((AssignerRegularity)1, 1, captionList))
                {
                    var controlGroup = new ControlGroup(controlGroupSpecifier.ToControlGroupId(SelectionPrefix), (AssignerControlLocation)1);

                    // These 21 controls are in slot order: dual LEDs, meter, two phantom, two
                    // phase, name, colour, fader, three dynamics meters, two inserts, solo, mute,
                    // bar visibility, bar select, meter expanded, DSP deallocated and recall
                    // protect. Reordering them breaks the match with the 21 function slots added
                    // per path in RebuildBuilder.
                    controlGroup.AddControl(SelectionPrefix + ".OverviewDualLeds");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewSignalMeter");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewPhantomLed");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewPhantomLedTB");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewPhaseLed");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewPhaseLedTB");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewChannelShortName");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewChannelColor");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewFader");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewCompressorMeter");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewGateMeter");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewGateMeterIn");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewInsert1");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewInsert2");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewSolo");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewMute");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewBarVisibility");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewBarSelect");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewMeterExpanded");
                    controlGroup.AddControl(SelectionPrefix + ".DSPDeallocated");
                    controlGroup.AddControl(SelectionPrefix + ".OverviewBarRecallProtect");
                }
            }

            // A single bay group holds the link-mode control followed by one group-name control
            // per bank, 42 entries in all. OverviewBayFunctions mirrors this order: PathLink.Mode
            // first, then 41 bank names.
            var bayGroup = new ControlGroup(new ControlGroupId("OverviewBay", 
                (AssignerRegularity)2, 2, 0), (AssignerControlLocation)1);
            bayGroup.AddControl("OverviewScreenControls.LinkMode");
            for (int idx = 1; idx <= outputDisposed; idx++)
            {
                bayGroup.AddControl("OverviewBank" + idx.ToString("D2") + ".OverviewGroupName");
            }

            // Uses the same regularity and numbers (3, 0, 1) as OverviewSurfaceFunctions, and
            // holds 41 controls against its 41 functions.
            var surfaceGroup = new ControlGroup(new ControlGroupId("OverviewSurface", (AssignerRegularity)3, 0, 1), (AssignerControlLocation)1);
            for (int idx = 1; idx <= outputDisposed; idx++)
            {
                surfaceGroup.AddControl("OverviewBank" + idx.ToString("D2") + ".AssignGuiBankToScreen");
            }
        }

        /// <summary>
        /// Control groups for GlobalStrips and MixStrips
        /// </summary>
        private void UncheckActivity()
        {
            // Global strip controls: one group per bank and specifier, each holding only the
            // select switch.
            for (int idx = 1; idx <= outputDisposed; idx++)
            {
                // The ".GlobalStripControls" suffix becomes part of both the group ID and the
                // control name. RebuildPath uses ".GlobalStripFunctions" with the same specifier
                // arguments for the matching function group.
                var SelectionPrefix = "OverviewBank" + idx.ToString("D2") + ".GlobalStripControls";
                foreach (var controlGroupSpecifier in GetControlGroupSpecifiers((AssignerRegularity)1, 1, captionList))
                {
                    // Built with the same location as the bank control groups in SelectOutline.
                    new ControlGroup(controlGroupSpecifier.ToControlGroupId(SelectionPrefix), (AssignerControlLocation)1)
                        .AddControl(SelectionPrefix + ".SelectSwitch");
                }
            }
        }

        /// <summary>
        /// Builds four kinds of function groups in order: a blank default group, one group per
        /// path-regularity specifier for the bank strips, the bay group and the surface group.
        /// </summary>
        private void RebuildBuilder()
        {
            // Default group 
            // e.g. whole surface, all meter strips with same regularity, group id and instance.
            var BlankOverviewFunctions = new FunctionGroup("BlankOverviewFunctions", (AssignerRegularity)5, 0, 0);


            // add blank functions //
            for (var i = 0; i < 16; i++)
            {
                // Sixteen empty slots, then six more entries below: 22 functions in the default
                // group in total.
                BlankOverviewFunctions.AddFunction(NoFunctionId);
            }

            // Screen controls
            BlankOverviewFunctions.AddFunction(LedOffId); // No Padding Name Ctrl

            // Button
            BlankOverviewFunctions.AddFunction(NoFunctionId); // Screen Force Button LED.

            // Link Mode button
            BlankOverviewFunctions.AddFunction(LedOffId); // Link Button Led

            // Navigation
            BlankOverviewFunctions.AddFunction(LedOffId); // Nav Up Led
            BlankOverviewFunctions.AddFunction(LedOffId); // Nav Down Led
            BlankOverviewFunctions.AddFunction(NoFunctionId); // SelectPath function



            // Path strips
            foreach (var functionGroupSpecifier in PathRegularityConfig.AllPathRegularities.SelectMany(pathRegularity => GetFunctionGroupSpecifiers(pathRegularity, null, null, 0, null)))
            {
                // regularity drives every feature check below. regularity and regular together
                // also build the per-path IDs for the solo-in-place switch.
                var regularity = functionGroupSpecifier.Regularity;
                var regular = functionGroupSpecifier.Regular;
                // One group per specifier, collected across every regularity in
                // PathRegularityConfig.AllPathRegularities. Each group receives exactly 21
                // functions: every if/else pair below adds the same count on both branches.
                var OverviewFunctions = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId("OverviewFunctions"));

                // add functions //
                // dual leds
                OverviewFunctions.AddFunction(PathRegularityConfig.HasDoubleInput(regularity) 
                                                  ? LedOnId : LedOffId); // double hpf led function //

                // signal meter
                if (PathRegularityConfig.HasMeter(regularity, true))
                {
                    // Only regularities for which HasMeter(regularity, true) holds get the live
                    // meter; the others get an empty slot so later slots stay aligned.
                    OverviewFunctions.AddFunction("Meter", null, null, null, (AssignerFunctionLocation)2); // GlobalSignalMeter Ctrl
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId); // empty meter
                }

                // phantom power
                if (PathRegularityConfig.HasStandardInput(regularity))
                {
                    // A standard single input fills the first phantom slot and pads the second. A
                    // double input instead fills both, using input index 1 and 2.
                    OverviewFunctions.AddFunction("PhantomPower", null, null, null, (AssignerFunctionLocation)2);
                    OverviewFunctions.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(regularity))
                {
                    // The fourth argument selects the input, so a double-input path maps to
                    // PhantomPower 1 for the first LED and PhantomPower 2 for the second.
                    OverviewFunctions.AddFunction("PhantomPower", null, null, 1, (AssignerFunctionLocation)2);
                    OverviewFunctions.AddFunction("PhantomPower", null, null, 2, (AssignerFunctionLocation)2);
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId);
                    OverviewFunctions.AddFunction(NoFunctionId);
                }

                // polarity invert
                if (PathRegularityConfig.HasPolarityInvert(regularity))
                {
                    // Polarity follows the same two-slot pattern as phantom power, but only when
                    // HasPolarityInvert is true. Otherwise both slots are empty even for double
                    // inputs.
                    if (PathRegularityConfig.HasDoubleInput(regularity))
                    {
                        OverviewFunctions.AddFunction("InputPolarity", null, null, 1, (AssignerFunctionLocation)2);
                        OverviewFunctions.AddFunction("InputPolarity", null, null, 2, (AssignerFunctionLocation)2);
                    }
                    else
                    {
                        // A single-input path uses polarity without an index in slot one and
                        // leaves slot two empty.
                        OverviewFunctions.AddFunction("InputPolarity", null, null, null, (AssignerFunctionLocation)2);
                        OverviewFunctions.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId);
                    OverviewFunctions.AddFunction(NoFunctionId);
                }

                // name
                OverviewFunctions.AddFunction("PathLabel",
                    null, null, null, (AssignerFunctionLocation)2);

                // colour led
                OverviewFunctions.AddFunction("PathColourLed",
                    null, null, null, (AssignerFunctionLocation)2);


                // fader
                OverviewFunctions.AddFunction("FaderGain",
                    null, null, null, (AssignerFunctionLocation)2);

                // dynamics meter
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    // Dynamics fill three slots, matching the compressor meter, gate meter and
                    // gate-in controls; paths without dynamics pad all three.
                    OverviewFunctions.AddFunction("CompMeter",
                    null, null, null, (AssignerFunctionLocation)2);
                    OverviewFunctions.AddFunction("GateStatusMeter",
                    null, null, null, (AssignerFunctionLocation)2);
                    OverviewFunctions.AddFunction("GateIn",
                    null, null, null, (AssignerFunctionLocation)2);
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId);
                    OverviewFunctions.AddFunction(NoFunctionId);
                    OverviewFunctions.AddFunction(NoFunctionId);
                }

                // insert A and B
                if (PathRegularityConfig.HasTwoInserts(regularity))
                {
                    // Both insert slots are filled only when HasTwoInserts holds; there is no
                    // one-insert case, so any other path pads both.
                    OverviewFunctions.AddFunction("InsertInA",
                        null, null, null, (AssignerFunctionLocation)2);
                    OverviewFunctions.AddFunction("InsertInB",
                        null, null, null, (AssignerFunctionLocation)2);
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId);
                    OverviewFunctions.AddFunction(NoFunctionId);
                }

                // solo
                if (PathRegularityConfig.HasSolo(regularity))
                {
                    // Solo takes one slot in every branch. It is the plain Solo function, a
                    // combined switch, or empty.
                    if (PathRegularityConfig.HasSoloInPlace(regularity))
                    {
                        // The combined switch is built from this path's Solo and PressHold.SIP
                        // functions, a new CombinedSoloSIP ID on the same regularity and regular,
                        // and the utility SoloInPlaceEnable function. Only its combined function's
                        // ID goes into the slot.
                        var combinedSoloSwitch = new TwoToOneSwitch(
                            new NetworkFunctionId("Solo", regularity, regular, 0, AssignerFunctionLocation.Server),
                            new NetworkFunctionId("PressHold.SIP", regularity, regular, 0, AssignerFunctionLocation.Server),
                            new FunctionId("CombinedSoloSIP", regularity, regular, 0),
                            new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.Utility, 0, 0, AssignerFunctionLocation.Server));
                        OverviewFunctions.AddFunction(combinedSoloSwitch.CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        OverviewFunctions.AddFunction("Solo", null, null, null, (AssignerFunctionLocation)2);
                    }
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId);
                }

                // mute
                OverviewFunctions.AddFunction("FaderMute", null, null, null, (AssignerFunctionLocation)2);


                // select button, led is the same as colour led
                OverviewFunctions.AddFunction(LedOnId);

                // master select
                OverviewFunctions.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Client);

                // meter expanded
                OverviewFunctions.AddFunction("OverviewMeterExpanded", AssignerRegularity.Utility, 0, 0, 
                    (AssignerFunctionLocation)7);

                // this meter has it's dsp deallocated due to max DSP use
                if (PathRegularityConfig.IsAudioPath(regularity))
                {
                    // Only audio paths get the DSPDeallocated function; any other regularity gets
                    // an empty slot.
                    OverviewFunctions.AddFunction("DSPDeallocated", null, null, null, (AssignerFunctionLocation)2);
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId);
                }

                // snapshot protect
                if (PathRegularityConfig.HasSnapshotProtect(regularity))
                {
                    // Fills the slot paired with the OverviewBarRecallProtect control; paths
                    // without snapshot protect get an empty slot.
                    OverviewFunctions.AddFunction("PathSnapshotProtect", null, null, null, (AssignerFunctionLocation)2);
                }
                else
                {
                    OverviewFunctions.AddFunction(NoFunctionId);
                }
            }

            // 42 entries: the link mode first, then one bank name per bank. This matches the order
            // of the OverviewBay control group.
            var OverviewBayFunctions = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", (AssignerRegularity)5, 0, 0));
            OverviewBayFunctions.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.Client);
            for (int idx = 1; idx <= outputDisposed; idx++)
            {
                // The bank index is passed as the fourth argument, so entry idx shows the name of
                // bank idx: bank 3 maps to BankName with index 3.
                OverviewBayFunctions.AddFunction("OverviewNoPadding.BankName",
                    AssignerRegularity.GlobalUi, 0, idx, (AssignerFunctionLocation)1); // display bank name
            }

            // Matches the OverviewSurface control group ID numbers (3, 0, 1) and adds 41 functions
            // for its 41 controls.
            var OverviewSurfaceFunctions = new FunctionGroup(new FunctionGroupId("OverviewSurfaceFunctions", (AssignerRegularity)3, 0, 1));
            for (int idx = 1; idx <= outputDisposed; idx++)
            {
                // Every entry is the same function with null arguments, one per bank.
                OverviewSurfaceFunctions.AddFunction("AssignGuiBankToScreen",
                        null, null, null, AssignerFunctionLocation.Client);
            }
        }


        /// <summary>
        /// Function groups for GlobalStrips and MixStrips
        /// </summary>
        private void RebuildPath()
        {
            // Host selected functions
            for (int i = 1; i <= outputDisposed; i++)
            {
                // Same two-digit bank prefix as UncheckActivity, so the function group names line
                // up with the GlobalStripControls groups.
                var SelectionPrefix = "OverviewBank" + i.ToString("D2");
                // Specifier arguments are identical to UncheckActivity, giving one function group
                // for each control group it created.
                foreach (var functionGroupSpecifier in GetFunctionGroupSpecifiers((AssignerRegularity)1, 1, captionList)) // global strip type
                {
                    var functionGroup = new FunctionGroup(functionGroupSpecifier.ToFunctionGroupId(
                                                              SelectionPrefix + ".GlobalStripFunctions"));

                    // A single HostGUI function per group, paired with that group's one
                    // SelectSwitch control.
                    functionGroup.AddFunction(SelectionPrefix + ".SelectSwitch",
                    null, null, null, 
                    AssignerFunctionLocation.HostGUI);
                }
            }
        }
    }
}
