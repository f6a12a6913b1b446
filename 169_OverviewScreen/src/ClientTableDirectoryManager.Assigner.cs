/*
 * Builds the assigner groups for a 41-bank overview screen of 12 strips each, so that the GUI
 * controls and the functions that drive them are declared side by side. The two overrides run the
 * builders in pairs: FindMenu and RegisterAspect hold the strip display, bay and screen-set
 * groups, and FormatPane and SortClient hold the per-strip select switches. Each strip control
 * group lists 21 controls. Each function list in RegisterAspect also keeps 21 entries in the same
 * order, padding missing features with NoFunctionId or LED constants so every slot stays at a
 * fixed position.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
namespace OverviewScreen
{
    internal class ClientTableDirectoryManager : GroupBuilder
    {
        /// <summary>
        /// Banks are numbered 1 to 41 and named with two-digit padding, so bank 7 becomes
        /// "OverviewBank07" in every builder below.
        /// </summary>
        private const int BankCount = 41;
        /// <summary>
        /// Passed as the count after a start index of 1, so each bank asks for assignable audio
        /// path specifiers 1 through 12.
        /// </summary>
        private const int PathsPerBank = 12;

        /// <summary>
        /// Build the control groups of the overview banks.
        /// </summary>
        protected override void BuildControlGroups()
        {
            // FindMenu builds the display, bay and screen-set control groups, and FormatPane adds
            // the separate select-switch groups.
            FindMenu();
            FormatPane();
        }

        /// <summary>
        /// Build the function groups of the overview banks.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            // RegisterAspect and SortClient build the functions for the same groups that
            // BuildControlGroups declares.
            RegisterAspect();
            SortClient();
        }

        /// <summary>
        /// Control groups for every path of every bank, the bay and the screen set.
        /// </summary>
        private void FindMenu()
        {
            // The outer loop covers all 41 banks, giving 41 × 12 = 492 strip control groups in
            // total.
            for (var i = 1; i <= BankCount; ++i)
            {
                var guiName = "OverviewBank" + i.ToString("D2");
                // The specifiers are requested again for every bank with the same arguments.
                // FormatPane requests them once and reuses them.
                foreach (var pathSpecifier in GetControlGroupSpecifiers(AssignerRegularity.AssignableAudioPath, 1, PathsPerBank))
                {
                    // The group id joins the path specifier with the bank's GUI name, so the same
                    // path number appears once per bank.
                    var menuGroup = new ControlGroup(pathSpecifier.ToControlGroupId(guiName), AssignerControlLocation.Network);

                    // The order of these 21 controls matches the function order in RegisterAspect,
                    // for example DualLeds with the double-input LED, Phantom LEDs with the two
                    // phantom slots, and Fader with FaderGain.
                    menuGroup.AddControl(guiName + ".OverviewDualLeds");
                    menuGroup.AddControl(guiName + ".OverviewSignalMeter");
                    menuGroup.AddControl(guiName + ".OverviewPhantomLed");
                    menuGroup.AddControl(guiName + ".OverviewPhantomLedTB");
                    menuGroup.AddControl(guiName + ".OverviewPhaseLed");
                    menuGroup.AddControl(guiName + ".OverviewPhaseLedTB");
                    menuGroup.AddControl(guiName + ".OverviewChannelShortName");
                    menuGroup.AddControl(guiName + ".OverviewChannelColor");
                    menuGroup.AddControl(guiName + ".OverviewFader");
                    menuGroup.AddControl(guiName + ".OverviewCompressorMeter");
                    menuGroup.AddControl(guiName + ".OverviewGateMeter");
                    menuGroup.AddControl(guiName + ".OverviewGateMeterIn");
                    menuGroup.AddControl(guiName + ".OverviewInsert1");
                    menuGroup.AddControl(guiName + ".OverviewInsert2");
                    menuGroup.AddControl(guiName + ".OverviewSolo");
                    menuGroup.AddControl(guiName + ".OverviewMute");
                    menuGroup.AddControl(guiName + ".OverviewBarVisibility");
                    menuGroup.AddControl(guiName + ".OverviewBarSelect");
                    menuGroup.AddControl(guiName + ".OverviewMeterExpanded");

                    // These two controls pair with the last two conditional entries in the
                    // function list, DSPDeallocated and PathSnapshotProtect.
                    menuGroup.AddControl(guiName + ".DSPDeallocated");
                    menuGroup.AddControl(guiName + ".OverviewBarRecallProtect");
                }
            }

            // There is one bay group with 42 controls: the link mode control first, then a
            // group-name control per bank. That matches PathLink.Mode followed by 41 BankName
            // functions in RegisterAspect.
            var bayGroup = new ControlGroup(new ControlGroupId("OverviewBay", AssignerRegularity.Bay, 2), AssignerControlLocation.Network);
            bayGroup.AddControl("OverviewScreenControls.LinkMode");
            for (var i = 1; i <= BankCount; ++i)
                bayGroup.AddControl("OverviewBank" + i.ToString("D2") + ".OverviewGroupName");

            // This screen-set group holds one assign-to-screen control per bank, 41 in all,
            // matching the 41 AssignGuiBankToScreen functions.
            var guisGroup = new ControlGroup(new ControlGroupId("OverviewSurface", AssignerRegularity.ScreenSet, 0, 1), AssignerControlLocation.Network);
            for (var i = 1; i <= BankCount; ++i)
                guisGroup.AddControl("OverviewBank" + i.ToString("D2") + ".AssignGuiBankToScreen");
        }

        /// <summary>
        /// Select switch control groups of the strips in every bank.
        /// </summary>
        private void FormatPane()
        {
            // The specifiers are fetched once and enumerated again for each of the 41 banks.
            var pathSpecifiers = GetControlGroupSpecifiers(AssignerRegularity.AssignableAudioPath, 1, PathsPerBank);
            for (var i = 1; i <= BankCount; ++i)
            {
                // Here the bank name carries the ".GlobalStripControls" suffix, so a control name
                // reads, for example, "OverviewBank03.GlobalStripControls.SelectSwitch".
                var guiName = "OverviewBank" + i.ToString("D2") + ".GlobalStripControls";
                foreach (var pathSpecifier in pathSpecifiers)
                {
                    var pathGroup = new ControlGroup(pathSpecifier.ToControlGroupId(guiName), AssignerControlLocation.Network);
                    pathGroup.AddControl(guiName + ".SelectSwitch");
                }
            }
        }

        #region assigner

        /// <summary>
        /// Function groups for the blank bank, every path, the bay and the screen set.
        /// </summary>
        private void RegisterAspect()
        {
            // The blank group is used at Screen regularity and keeps all 21 slots. Entries 1 to 16
            // are empty, and 17 to 21 give LED off for bar visibility, nothing for bar select, LED
            // off for meter expanded and DSP deallocated, and nothing for recall protect.
            var padsGroup = new FunctionGroup("BlankOverviewFunctions", AssignerRegularity.Screen);
            {
                for (var i = 0; i < 16; ++i)
                    padsGroup.AddFunction(NoFunctionId);

                padsGroup.AddFunction(LedOffId);
                padsGroup.AddFunction(NoFunctionId);
                padsGroup.AddFunction(LedOffId);
                padsGroup.AddFunction(LedOffId);
                padsGroup.AddFunction(NoFunctionId);
            }
            // Function groups are made for every path regularity, flattened with SelectMany. The
            // control side covers only assignable audio paths 1 to 12.
            var pathSpecifiers = PathRegularityConfig.AllPathRegularities.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity));
            foreach (var pathSpecifier in pathSpecifiers)
            {
                var pathGroup = new FunctionGroup(pathSpecifier.ToFunctionGroupId("OverviewFunctions"));
                var pathRegularity = pathSpecifier.Regularity;
                var regular = pathSpecifier.Regular;
                // This first slot feeds the dual LEDs: lit when the path has a double input, unlit
                // otherwise.
                pathGroup.AddFunction(PathRegularityConfig.HasDoubleInput(pathRegularity) ? LedOnId : LedOffId);
                // When there is no meter, a filler still goes in so the later slots do not shift.
                if (PathRegularityConfig.HasMeter(pathRegularity, true))
                    pathGroup.AddFunction("Meter", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                else
                    pathGroup.AddFunction(NoFunctionId);
                // Phantom power always takes two slots. A standard input gets one function and a
                // filler, and a double input gets regular 1 and regular 2. Standard input is
                // tested first, so it wins if both are reported.
                if (PathRegularityConfig.HasStandardInput(pathRegularity))
                {
                    pathGroup.AddFunction("PhantomPower", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                    pathGroup.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(pathRegularity))
                {
                    pathGroup.AddFunction("PhantomPower", functionLocation: AssignerFunctionLocation.ControlSurfaces, regular: 1);
                    pathGroup.AddFunction("PhantomPower", functionLocation: AssignerFunctionLocation.ControlSurfaces, regular: 2);
                }
                else
                {
                    pathGroup.AddFunction(NoFunctionId);
                    pathGroup.AddFunction(NoFunctionId);
                }
                // Polarity follows the same two-slot pattern as phantom power, split by double
                // input.
                if (PathRegularityConfig.HasPolarityInvert(pathRegularity))
                {
                    if (PathRegularityConfig.HasDoubleInput(pathRegularity))
                    {
                        pathGroup.AddFunction("InputPolarity", functionLocation: AssignerFunctionLocation.ControlSurfaces, regular: 1);
                        pathGroup.AddFunction("InputPolarity", functionLocation: AssignerFunctionLocation.ControlSurfaces, regular: 2);
                    }
                    else
                    {
                        pathGroup.AddFunction("InputPolarity", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                        pathGroup.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    pathGroup.AddFunction(NoFunctionId);
                    pathGroup.AddFunction(NoFunctionId);
                }
                pathGroup.AddFunction("PathLabel", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                pathGroup.AddFunction("PathColourLed", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                pathGroup.AddFunction("FaderGain", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                // Dynamics fill three slots, matching the compressor meter, gate meter and gate-in
                // controls; without dynamics all three are fillers.
                if (PathRegularityConfig.HasDynamics(pathRegularity))
                {
                    pathGroup.AddFunction("CompMeter", functionLocation: AssignerFunctionLocation.ControlSurfaces);

                    pathGroup.AddFunction("GateStatusMeter", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                    pathGroup.AddFunction("GateIn", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                }
                else
                {
                    pathGroup.AddFunction(NoFunctionId);
                    pathGroup.AddFunction(NoFunctionId);
                    pathGroup.AddFunction(NoFunctionId);
                }
                if (PathRegularityConfig.HasTwoInserts(pathRegularity))
                {
                    pathGroup.AddFunction("InsertInA", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                    pathGroup.AddFunction("InsertInB", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                }
                else
                {
                    pathGroup.AddFunction(NoFunctionId);
                    pathGroup.AddFunction(NoFunctionId);
                }
                // Solo takes one slot. With solo-in-place, a TwoToOneSwitch is built from Solo,
                // PressHold.SIP and the screen-wide SoloInPlaceEnable, and only its
                // CombinedSoloSIP function id is added.
                if (PathRegularityConfig.HasSolo(pathRegularity))
                {
                    if (PathRegularityConfig.HasSoloInPlace(pathRegularity))
                    {
                        var combiner = new TwoToOneSwitch(
                            new NetworkFunctionId("Solo", pathRegularity, regular, 0, AssignerFunctionLocation.ControlSurfaces),
                            new NetworkFunctionId("PressHold.SIP", pathRegularity, regular, 0, AssignerFunctionLocation.ControlSurfaces),
                            new FunctionId("CombinedSoloSIP", pathRegularity, regular),
                            new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.Screen, 0, 0, AssignerFunctionLocation.ControlSurfaces));
                        pathGroup.AddFunction(combiner.CombinedSwitchFunction.Id);
                    }
                    else
                        pathGroup.AddFunction("Solo", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                }
                else
                    pathGroup.AddFunction(NoFunctionId);
                // The remaining slots are fixed for every path: mute, a lit LED for bar
                // visibility, and the master-selected state from the panel.
                pathGroup.AddFunction("FaderMute", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                pathGroup.AddFunction(LedOnId);
                pathGroup.AddFunction("IsMasterSelectedPath", functionLocation: AssignerFunctionLocation.Panel);
                // This uses Screen regularity with zeros, so every path's group refers to one
                // shared meter-expanded function instead of a per-path one.
                pathGroup.AddFunction("OverviewMeterExpanded", AssignerRegularity.Screen, 0, 0, functionLocation: AssignerFunctionLocation.MixEngine);
                // DSPDeallocated is added only for audio paths; other regularities get a filler in
                // its slot.
                if (PathRegularityConfig.IsAudioPath(pathRegularity))
                    pathGroup.AddFunction("DSPDeallocated", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                else
                    pathGroup.AddFunction(NoFunctionId);
                if (PathRegularityConfig.HasSnapshotProtect(pathRegularity))
                    pathGroup.AddFunction("PathSnapshotProtect", functionLocation: AssignerFunctionLocation.ControlSurfaces);
                else
                    pathGroup.AddFunction(NoFunctionId);
            }

            // The bay functions are built at Screen regularity, unlike the bay control group,
            // which uses Bay regularity.
            var bayGroup = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Screen));
            bayGroup.AddFunction("PathLink.Mode", functionLocation: AssignerFunctionLocation.Panel);
            // Regular i runs from 1 to 41, so bank 12's name feeds the
            // "OverviewBank12.OverviewGroupName" control at the same position.
            for (var i = 1; i <= BankCount; ++i)
                bayGroup.AddFunction("OverviewNoPadding.BankName", AssignerRegularity.BankTable, 0, regular: i);

            // The same function name is added 41 times, once per bank control in the screen-set
            // control group.
            var guisGroup = new FunctionGroup(new FunctionGroupId("OverviewSurfaceFunctions", AssignerRegularity.ScreenSet, 0, 1));
            for (var i = 1; i <= BankCount; ++i)
                guisGroup.AddFunction("AssignGuiBankToScreen", functionLocation: AssignerFunctionLocation.Panel);
        }

        /// <summary>
        /// Select switch function groups of the strips in every bank.
        /// </summary>
        private void SortClient()
        {
            // As in FormatPane, the specifiers for paths 1 to 12 are fetched once and reused
            // across all banks.
            var pathSpecifiers = GetFunctionGroupSpecifiers(AssignerRegularity.AssignableAudioPath, 1, PathsPerBank);
            for (var i = 1; i <= BankCount; ++i)
            {
                var guiName = "OverviewBank" + i.ToString("D2");
                foreach (var pathSpecifier in pathSpecifiers)
                {
                    // The group id carries the ".GlobalStripFunctions" suffix, but the function
                    // name below uses only the bank name, as in "OverviewBank05.SelectSwitch".
                    var pathGroup = new FunctionGroup(pathSpecifier.ToFunctionGroupId(guiName + ".GlobalStripFunctions"));
                    pathGroup.AddFunction(guiName + ".SelectSwitch");
                }
            }
        }

        #endregion
    }
}
