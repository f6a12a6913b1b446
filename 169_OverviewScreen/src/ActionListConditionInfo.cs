/*
 * Describes the overview screen's banks to the assigner: the control-group override builds
 * per-bank control lists and a shared bay group, and the function-group override builds matching
 * function lists for every path type. Each of the 41 banks, OverviewBank01 to OverviewBank41, gets
 * one control group per specifier returned for Standard regularity with arguments 1 and 12, each
 * holding 21 widget controls, plus separate groups for its select switch. The function side offers
 * 21-entry lists in the same slot order: one blank list and one list per path specifier, where
 * each feature check fills its slots with either a real function or a placeholder. The bay control
 * and function groups both hold a link-mode entry followed by one entry per bank.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Configuration.Physical;
using PRIRORA.UIConfig;

namespace OverviewScreen
{
    /// <summary>
    /// Both overrides split their work into two private builders, and all four builders share the
    /// bank count and specifier bound below, so changing either constant changes every per-bank
    /// loop.
    /// </summary>
    class ActionListConditionInfo : GroupBuilder
    {
        /// <summary>
        /// Number of overview banks; every per-bank loop runs i from 1 to this value inclusive, and
        /// the bay groups get one entry per bank, so this also sets their length.
        /// </summary>
        private const int reasonSet = 41;
        /// <summary>
        /// Passed with 1 to both the control and the function specifier lookups, so control groups
        /// and function groups are built from the same specifier range.
        /// </summary>
        private const int currentCaption = 12;

        public ActionListConditionInfo()
        {}

        /// <summary>
        /// Builds the 21-control bank widget groups and the bay group first, then the select-switch
        /// groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            HidePlugin();
            RegisterConfig();
        }

        protected override void BuildFunctionGroups()
        {
            ShowComponent();
            BatchBuildPackage();
        }

        private void HidePlugin()
        {
            for (int i=1; i<=reasonSet; i++)
            {
                // D2 pads the bank number to two digits, so bank 7 becomes OverviewBank07 and bank
                // 41 becomes OverviewBank41; each control name is this prefix plus a dot and the
                // widget name.
                string posType = string.Format("OverviewBank{0:D2}", i);

                // Each specifier yields its own group id derived from the bank prefix, so with n
                // specifiers a bank gets n groups holding the same 21 controls.
                foreach (ControlGroupSpecifier csp in GetControlGroupSpecifiers(AssignerRegularity.Standard, 1, currentCaption))
                {
                    ControlGroup cg = new ControlGroup(csp.ToControlGroupId(posType));
                    // The 21 controls are added in a fixed order, and the function lists built in
                    // ShowComponent fill 21 slots in the matching order, so adding, removing or
                    // reordering a control here needs the same change there.
                    cg.AddControl(posType + ".OverviewDualLeds");
                    cg.AddControl(posType + ".OverviewSignalMeter");
                    cg.AddControl(posType + ".OverviewPhantomLed");
                    cg.AddControl(posType + ".OverviewPhantomLedTB");
                    cg.AddControl(posType + ".OverviewPhaseLed");
                    cg.AddControl(posType + ".OverviewPhaseLedTB");
                    cg.AddControl(posType + ".OverviewChannelShortName");
                    cg.AddControl(posType + ".OverviewChannelColor");
                    cg.AddControl(posType + ".OverviewFader");
                    cg.AddControl(posType + ".OverviewCompressorMeter");
                    cg.AddControl(posType + ".OverviewGateMeter");
                    cg.AddControl(posType + ".OverviewGateMeterIn");
                    cg.AddControl(posType + ".OverviewInsert1");
                    cg.AddControl(posType + ".OverviewInsert2");
                    cg.AddControl(posType + ".OverviewSolo");
                    cg.AddControl(posType + ".OverviewMute");
                    cg.AddControl(posType + ".OverviewBarVisibility");
                    cg.AddControl(posType + ".OverviewBarSelect");
                    cg.AddControl(posType + ".OverviewMeterExpanded");
                    cg.AddControl(posType + ".DSPDeallocated");
                    cg.AddControl(posType + ".OverviewBarRecallProtect");
                }
            }

            // A single bay-level group, not repeated per bank or specifier, holding the link-mode
            // control and then every bank's group-name control.
            ControlGroup attached = new ControlGroup(new ControlGroupId("OverviewBay", AssignerRegularity.Bay, 2, 0));
            attached.AddControl("OverviewScreenControls.LinkMode");

            // Display group names for bank widgets
            for (int i = 1; i <= reasonSet; i++)
            {
                attached.AddControl(string.Format("OverviewBank{0:D2}.OverviewGroupName", i));
            }
        }

        private void RegisterConfig()
        {
            for (int i=1; i<=reasonSet; i++)
            {
                // Here the prefix includes GlobalStripControls, so the control becomes
                // OverviewBankNN.GlobalStripControls.SelectSwitch, while BatchBuildPackage names
                // the function OverviewBankNN.SelectSwitch.
                string posType = string.Format("OverviewBank{0:D2}.GlobalStripControls", i);

                foreach (ControlGroupSpecifier csp in GetControlGroupSpecifiers(AssignerRegularity.Standard, 1, currentCaption))
                {
                    ControlGroup cg = new ControlGroup(csp.ToControlGroupId(posType));

                    cg.AddControl(posType + ".SelectSwitch");
                }
            }
        }

        private void ShowComponent()
        {
            // Placeholder list of 21 entries: the first 16 slots carry no function, and the last
            // five set the visibility, expanded-meter and DSP slots to LED off and leave the
            // select and recall-protect slots empty.
            FunctionGroup blankmono = new FunctionGroup("BlankOverviewFunctions", AssignerRegularity.Infrastructure, 0);
            for (int fadvar=0; fadvar<16; fadvar++)
            {
                blankmono.AddFunction(NoFunctionId);
            }

            blankmono.AddFunction(LedOffId);
            blankmono.AddFunction(NoFunctionId);
            blankmono.AddFunction(LedOffId);
            blankmono.AddFunction(LedOffId);
            blankmono.AddFunction(NoFunctionId);

            // Flattens the specifiers of every path regularity into one sequence and builds one
            // OverviewFunctions group for each.
            foreach (FunctionGroupSpecifier fgsp in PathRegularityConfig.AllPathRegularities.SelectMany(r => GetFunctionGroupSpecifiers(r)))
            {
                FunctionGroup stereo = new FunctionGroup(fgsp.ToFunctionGroupId("OverviewFunctions"));

                AssignerRegularity reg = fgsp.Regularity;
                int num = fgsp.Regular;

                // Every branch below adds a fixed number of entries whatever the path supports,
                // with NoFunctionId standing in for a missing feature, so later slots never shift;
                // for example, a path without dynamics still takes the three slots at positions 10
                // to 12.
                stereo.AddFunction(PathRegularityConfig.HasDoubleInput(reg) ? LedOnId : LedOffId);

                if (PathRegularityConfig.IsAudioPath(reg))
                {
                    stereo.AddFunction("Meter");
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                }

                // A standard-input path fills the first phantom slot and leaves the second empty,
                // while a dual-input path fills both with regular 1 and 2.
                if (PathRegularityConfig.HasStandardInput(reg))
                {
                    stereo.AddFunction("PhantomPower");
                    stereo.AddFunction(NoFunctionId);
                }
                else if (PathRegularityConfig.HasDoubleInput(reg))
                {
                    stereo.AddFunction("PhantomPower", regular: 1);
                    stereo.AddFunction("PhantomPower", regular: 2);
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                    stereo.AddFunction(NoFunctionId);
                }

                // Polarity uses the same two-slot pattern, but only once the invert check passes;
                // without invert both slots are empty even on a dual-input path.
                if (PathRegularityConfig.HasPolarityInvert(reg))
                {
                    if (PathRegularityConfig.HasDoubleInput(reg))
                    {
                        stereo.AddFunction("InputPolarity", regular: 1);
                        stereo.AddFunction("InputPolarity", regular: 2);
                    }
                    else
                    {
                        stereo.AddFunction("InputPolarity");
                        stereo.AddFunction(NoFunctionId);
                    }
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                    stereo.AddFunction(NoFunctionId);
                }


                stereo.AddFunction("PathLabel");
                stereo.AddFunction("PathColourLed");
                stereo.AddFunction("FaderGain");

                if (PathRegularityConfig.HasDynamics(reg))
                {
                    stereo.AddFunction("CompMeter");
                    stereo.AddFunction("GateStatusMeter");
                    stereo.AddFunction("GateIn");
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                    stereo.AddFunction(NoFunctionId);
                    stereo.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasTwoInserts(reg))
                {
                    stereo.AddFunction("InsertInA");
                    stereo.AddFunction("InsertInB");
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                    stereo.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasSolo(reg))
                {
                    if (PathRegularityConfig.HasSoloInPlace(reg))
                    {
                        // With solo in place, the single solo slot takes the combined function id
                        // of a TwoToOneSwitch built from the path's Solo and PressHold.SIP
                        // functions, the CombinedSoloSIP id and SoloInPlaceEnable.
                        stereo.AddFunction(new TwoToOneSwitch(new NetworkFunctionId("Solo", reg, num), new NetworkFunctionId("PressHold.SIP", reg, num), new FunctionId("CombinedSoloSIP", reg, num), new NetworkFunctionId("SoloInPlaceEnable")).CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        stereo.AddFunction("Solo");
                    }
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                }

                stereo.AddFunction("FaderMute");
                // Slot 17 is LED on for every real path, where the blank list has LED off.
                stereo.AddFunction(LedOnId);
                // These two slots pass explicit locations: BackTile for the selected-path entry,
                // and Gui for the expanded-meter entry, which is fixed to Infrastructure regular 0
                // instead of the path's own regularity.
                stereo.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.BackTile);
                stereo.AddFunction("OverviewMeterExpanded", AssignerRegularity.Infrastructure, 0, 0, AssignerFunctionLocation.Gui);

                if (PathRegularityConfig.IsAudioPath(reg))
                {
                    stereo.AddFunction("DSPDeallocated");
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasSnapshotProtect(reg))
                {
                    stereo.AddFunction("PathSnapshotProtect");
                }
                else
                {
                    stereo.AddFunction(NoFunctionId);
                }
            }

            // Bay functions mirror the bay control group: link mode first, then one BankName entry
            // per bank at GlobalStrip regular i with Local location.
            FunctionGroup attached = new FunctionGroup(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Infrastructure, 0, 0));
            attached.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.BackTile);

            // Add a function for each bank's name
            for (int i = 1; i <= reasonSet; i++)
                attached.AddFunction("OverviewNoPadding.BankName", AssignerRegularity.GlobalStrip, 0, i, AssignerFunctionLocation.Local);

        }

        /// <summary>
        /// Second half of the select-switch pairing: one function group per bank and specifier,
        /// named from the bank prefix plus GlobalStripFunctions, each holding that bank's
        /// SelectSwitch function at Local location.
        /// </summary>
        void BatchBuildPackage()
        {

            for (int i = 1; i <= reasonSet; i++)
            {
                string posType = string.Format("OverviewBank{0:D2}", i);

                foreach (FunctionGroupSpecifier fgsp in GetFunctionGroupSpecifiers(AssignerRegularity.Standard, 1, currentCaption))
                {
                    FunctionGroup imaxmix = new FunctionGroup(fgsp.ToFunctionGroupId(posType + ".GlobalStripFunctions"));
                    imaxmix.AddFunction(posType + ".SelectSwitch", null, null, null, AssignerFunctionLocation.Local);
                }
            }
        }
    }
}
