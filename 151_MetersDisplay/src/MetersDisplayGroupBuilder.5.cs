/*
 * Defines the control groups and function groups for meter displays: twelve per-input control
 * groups plus one master and one focus control group, each listing the same five controls in the
 * same order. Per-path function groups are made for every specifier of every path regularity, and
 * one blank group is added. Audio paths get live meter functions and other paths get placeholders.
 * Every function group holds five entries, matching the five controls of each control group.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    class MetersDisplayGroupBuilder : GroupBuilder
    {
        public MetersDisplayGroupBuilder()
        {
        }

        /// <summary>
        /// The general, master and focus control groups are added in that order, and the function
        /// override below follows the same order.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildMetersDisplayControls();
            BuildMasterMeterDisplayControls();
            BuildFocusMeterDisplayControls();
        }

        protected override void BuildFunctionGroups()
        {
            BuildMetersDisplayFunctions();
            BuildMasterMeterDisplayFunctions();
            BuildFocusMeterDisplayFunctions();
        }


        private void BuildMetersDisplayControls()
        {
            // inputNum runs from 1 to 12 inclusive, so this gives twelve groups that share one
            // name and PathRegularity1 and differ only in the number passed as the third argument.
            for (int inputNum = 1; inputNum <= 12; ++inputNum)
            {
                var metersDisplayControls = new ControlGroup("MetersDisplayControls", AssignerRegularity.PathRegularity1, inputNum);

                // The five controls are added here in the same order as in the master and focus
                // groups below, so position n holds the same kind of control in every group.
                metersDisplayControls.AddControl("MetersDisplay.SignalMeter");
                metersDisplayControls.AddControl("MetersDisplay.MeterVisibility");
                metersDisplayControls.AddControl("MetersDisplay.MeterAutoExpand");
                metersDisplayControls.AddControl("MetersDisplay.ChannelBarSelect");
                metersDisplayControls.AddControl("MetersDisplay.ToggleExpansion");
            }
        }

        private void BuildMasterMeterDisplayControls()
        {
            var masterMeterDisplayControls = new ControlGroup("MasterMeterDisplayControls",
                AssignerRegularity.MainRegularity);

            masterMeterDisplayControls.AddControl("MasterMeterDisplay.SignalMeter");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.MeterVisibility");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.MeterAutoExpand");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.ChannelBarSelect");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        private void BuildFocusMeterDisplayControls()
        {
            var focusMeterDisplayControls = new ControlGroup("FocusMeterDisplayControls",
                AssignerRegularity.MainRegularity);

            focusMeterDisplayControls.AddControl("FocusMeterDisplay.SignalMeter");
            focusMeterDisplayControls.AddControl("FocusMeterDisplay.MeterVisibility");
            focusMeterDisplayControls.AddControl("FocusMeterDisplay.MeterAutoExpand");
            focusMeterDisplayControls.AddControl("FocusMeterDisplay.ChannelBarSelect");
            focusMeterDisplayControls.AddControl("FocusMeterDisplay.ToggleExpansion");
        }

        private void BuildMetersDisplayFunctions()
        {
            // SelectMany flattens the specifiers of all path regularities into one sequence; each
            // specifier gives a group id under the shared name, and IsAudioPath on its regularity
            // picks which function set the group gets.
            foreach (var categorySpecifier in
                PathRegularityConfig.AllPathRegularities.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity)))
            {
                BuildMetersDisplayFunctionGroup(categorySpecifier.ToFunctionGroupId("MetersDisplayFunctions"),
                    PathRegularityConfig.IsAudioPath(categorySpecifier.Regularity));
            }

            // One extra group under BlanksRegularity always gets the non-audio set, because false
            // is passed.
            BuildMetersDisplayFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction",
                AssignerRegularity.BlanksRegularity), false);

        }

        private void BuildMetersDisplayFunctionGroup(FunctionGroupId groupId, bool isAudioPath)
        {
            var meterDisplayFunctions = new FunctionGroup(groupId);

            // Both branches add exactly five functions; for example, an audio path gets Meter,
            // LedOn, MeterExpanded, IsMasterSelectedPath and MeterExpanded, in that order.
            if (isAudioPath)
            {
                meterDisplayFunctions.AddFunction("Meter", null, null, null,
                    AssignerFunctionLocation.Level);
                meterDisplayFunctions.AddFunction(LedOnId);
                // MeterExpanded is added twice, in the third and fifth positions, each time with
                // BlanksRegularity and both numeric arguments zero.
                meterDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.BlanksRegularity, 0, 0,
                    AssignerFunctionLocation.Led);
                meterDisplayFunctions.AddFunction("IsMasterSelectedPath", null,
                    null, null,
                    AssignerFunctionLocation.Led);
                meterDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.BlanksRegularity, 0, 0,
                    AssignerFunctionLocation.Led);
            }
            else
            {
                // The non-audio set keeps both MeterExpanded entries in the same positions, but
                // puts NoFunctionId in place of Meter and IsMasterSelectedPath and LedOff in place
                // of LedOn.
                meterDisplayFunctions.AddFunction(NoFunctionId);
                meterDisplayFunctions.AddFunction(LedOffId);
                meterDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.BlanksRegularity, 0, 0,
                    AssignerFunctionLocation.Led);
                meterDisplayFunctions.AddFunction(NoFunctionId);
                meterDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.BlanksRegularity, 0, 0,
                    AssignerFunctionLocation.Led);
            }
        }

        private void BuildMasterMeterDisplayFunctions()
        {
            var masterMeterDisplayFunctions = new FunctionGroup("MasterMeterDisplayFunctions",
                AssignerRegularity.MainRegularity);

            // The group gets five entries: a display function bound to MasterFaderPath, LedOn,
            // LedOff, a selector function and NoFunctionId; each function object is built inline
            // and only its Id is passed.
            masterMeterDisplayFunctions.AddFunction(
                new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.BlanksRegularity,
                    0, 0, "MasterFaderPath").Id);
            masterMeterDisplayFunctions.AddFunction(LedOnId);
            masterMeterDisplayFunctions.AddFunction(LedOffId);
            masterMeterDisplayFunctions.AddFunction(
                new SelectMasterFaderPathFunction("SelectMasterFaderPath",
                    AssignerRegularity.MainRegularity).Id);
            masterMeterDisplayFunctions.AddFunction(NoFunctionId);
        }

        private void BuildFocusMeterDisplayFunctions()
        {
            var focusMeterDisplay = new FunctionGroup("FocusMeterDisplayFunctions",
                AssignerRegularity.MainRegularity);

            // Mirrors the master group entry for entry, with the focus display and selector
            // functions in place of the master ones.
            focusMeterDisplay.AddFunction(
                new FocusMeterDisplayFunction("MasterMeter.FocusFaderPath", AssignerRegularity.BlanksRegularity,
                    0, 0, "FocusFaderPath").Id);
            focusMeterDisplay.AddFunction(LedOnId);
            focusMeterDisplay.AddFunction(LedOffId);
            focusMeterDisplay.AddFunction(
                new SelectFocusFaderPathFunction("SelectFocusFaderPath",
                    AssignerRegularity.MainRegularity).Id);
            focusMeterDisplay.AddFunction(NoFunctionId);
        }
    }
}
