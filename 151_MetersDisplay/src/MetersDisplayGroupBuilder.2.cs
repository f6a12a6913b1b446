/*
 * Declares the meters display assigner layout as two parallel builds, control groups and function
 * groups, each run in the order screen, global strips, per-path meters, master meter. Control
 * groups list named controls, and each matching function group lists the same number of entries,
 * with the fixed ids NoFunctionId, LedOnId and LedOffId filling some slots. Per-path meter
 * function groups come from PathRegularityConfig, so whether a path gets a live meter and whether
 * its LED slot is on follows that configuration rather than a fixed list.
 */
using System.Linq;
using System.Windows;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    internal class MetersDisplayGroupBuilder : GroupBuilder
    {
        public MetersDisplayGroupBuilder()
        {
        }

        /// <summary>
        /// The screen group is built first, then the global, per-meter and master groups;
        /// BuildFunctionGroups follows the same order.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildScreenControlGroup();

            BuildGlobalControlGroups();
            BuildMeterControlGroups();
            BuildMasterMeterControlGroup();
        }

        protected override void BuildFunctionGroups()
        {
            BuildScreenFunctionGroup();
            BuildGlobalFunctionGroups();
            BuildMeterFunctionGroups();
            BuildMasterMeterFunctionGroup();
        }

        private void BuildScreenControlGroup()
        {
            // A single LinkMode control at AnyCell 0,0, matched by the one PathLink.Mode entry in
            // BuildScreenFunctionGroup.
            var screenGroup = new ControlGroup(new ControlGroupId("MetersDisplayScreen", AssignerRegularity.AnyCell, 0, 0), AssignerControlLocation.Path);

            screenGroup.AddControl("MetersDisplayScreenControls.LinkMode");
        }

        private void BuildGlobalControlGroups()
        {
            var globalGroup = new ControlGroup(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.AnyCell, 0, 0), AssignerControlLocation.Path);

            // Strip specifiers use the same Path regularity and 1 to 12 bounds as the meter loop,
            // and each strip nests two controls, LinkMode and SelectSwitch, under globalGroup.
            foreach (var specifier in GetControlGroupSpecifiers(AssignerRegularity.Path, 1, 12))
            {
                var stripGroup = new ControlGroup(specifier.ToControlGroupId("MetersDisplay.GlobalControls"), AssignerControlLocation.Path);
                globalGroup.AddControlGroup(stripGroup);

                stripGroup.AddControl("MetersDisplay.GlobalControls.LinkMode");
                stripGroup.AddControl("MetersDisplay.GlobalControls.SelectSwitch");
            }

            // The master strip joins the same parent with its own LinkMode and SelectSwitch, but
            // at AnyCell 0,0 rather than at a path index.
            var masterGroup = new ControlGroup("MasterMetersDisplay.GlobalControls", AssignerRegularity.AnyCell, 0, 0, AssignerControlLocation.Path);
            globalGroup.AddControlGroup(masterGroup);

            masterGroup.AddControl("MasterMeterDisplay.GlobalControls.LinkMode");
            masterGroup.AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");
        }

        private void BuildMeterControlGroups()
        {
            // Indices run 1 to 12 inclusive, giving twelve groups that share one name and differ
            // only by Path index; each holds five controls, matched in count by
            // BuildMeterFunctionGroup's five entries.
            for (int index = 1; index <= 12; index++)
            {
                var meterGroup = new ControlGroup("MetersDisplayControls", AssignerRegularity.Path, index, 0, AssignerControlLocation.Path);

                meterGroup.AddControl("MetersDisplay.SignalMeter");
                meterGroup.AddControl("MetersDisplay.MeterVisibility");
                meterGroup.AddControl("MetersDisplay.MeterAutoExpand");
                meterGroup.AddControl("MetersDisplay.ChannelBarSelect");
                meterGroup.AddControl("MetersDisplay.ToggleExpansion");
            }
        }

        private void BuildMasterMeterControlGroup()
        {
            // The same five controls as a path meter, but as one group at AnyCell 0,0.
            var masterGroup = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.AnyCell, 0, 0, AssignerControlLocation.Path);

            masterGroup.AddControl("MasterMeterDisplay.SignalMeter");
            masterGroup.AddControl("MasterMeterDisplay.MeterVisibility");
            masterGroup.AddControl("MasterMeterDisplay.MeterAutoExpand");
            masterGroup.AddControl("MasterMeterDisplay.ChannelBarSelect");
            masterGroup.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        private void BuildScreenFunctionGroup()
        {
            var screenGroup = new FunctionGroup(new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.Global, 0, 0));

            // Regularity and both indices are left null, so the Global location is the only
            // placement given.
            screenGroup.AddFunction("PathLink.Mode", default(AssignerRegularity?), default(int?), default(int?), AssignerFunctionLocation.Global);
        }

        private void BuildGlobalFunctionGroups()
        {
            var globalGroup = new FunctionGroup(new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.AnyCell, 0, 0));

            foreach (var specifier in GetFunctionGroupSpecifiers(AssignerRegularity.Path, 1, 12))
            {
                var stripGroup = new FunctionGroup(specifier.ToFunctionGroupId("GlobalStripFunctions"));
                globalGroup.AddFunctionGroup(stripGroup);

                // LinkMode in every strip points at the one Global 0,0 PathLink.Mode function,
                // while SelectSwitch takes specifier.Regular as its index so each strip addresses
                // its own path.
                stripGroup.AddFunction("PathLink.Mode", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Global);
                stripGroup.AddFunction("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Path, specifier.Regular, 0, AssignerFunctionLocation.Path);
            }

            var masterGroup = new FunctionGroup("GlobalMasterFunctions", AssignerRegularity.AnyCell, 0, 0);
            globalGroup.AddFunctionGroup(masterGroup);

            // Both master slots take NoFunctionId, matching the two master controls by count.
            masterGroup.AddFunction(NoFunctionId);
            masterGroup.AddFunction(NoFunctionId);
        }

        private void BuildMeterFunctionGroups()
        {
            // SelectMany flattens the specifiers of every path regularity into one sequence; an
            // empty AllPathRegularities leaves only the blank group below.
            foreach (var specifier in PathRegularityConfig.AllPathRegularities.SelectMany(regularity =>
                         GetFunctionGroupSpecifiers(regularity)))
            {
                // Non-VCA paths pass ledOn true, and this flag only matters when HasMeter reports
                // no meter.
                BuildMeterFunctionGroup(specifier.ToFunctionGroupId("MetersDisplayFunctions"),
                    PathRegularityConfig.HasMeter(specifier.Regularity, true),
                    !PathRegularityConfig.IsVca(specifier.Regularity));
            }

            // With no meter and LED off, the blank group's slots become NoFunctionId, LedOffId,
            // MeterExpanded, NoFunctionId, MeterExpanded.
            BuildMeterFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.StageVca, 0, 0), false, false);
        }

        /// <summary>
        /// Always adds exactly five functions; slots three and five are MeterExpanded in both
        /// branches, so only slots one, two and four depend on hasMeter.
        /// </summary>
        private void BuildMeterFunctionGroup(FunctionGroupId groupId, bool hasMeter, bool ledOn)
        {
            var meterGroup = new FunctionGroup(groupId);

            if (hasMeter)
            {
                meterGroup.AddFunction("Meter", default(AssignerRegularity?), default(int?), default(int?), AssignerFunctionLocation.PathSide);
                meterGroup.AddFunction(LedOnId);
                meterGroup.AddFunction("MeterExpanded", AssignerRegularity.StageVca, 0, 0, AssignerFunctionLocation.Global);
                meterGroup.AddFunction("IsMasterSelectedPath", default(AssignerRegularity?), default(int?), default(int?), AssignerFunctionLocation.Global);
                meterGroup.AddFunction("MeterExpanded", AssignerRegularity.StageVca, 0, 0, AssignerFunctionLocation.Global);
            }
            else
            {
                meterGroup.AddFunction(NoFunctionId);
                // For example, a non-VCA path without a meter gets LedOnId here, and a VCA path
                // without one gets LedOffId.
                meterGroup.AddFunction(ledOn ? LedOnId : LedOffId);
                meterGroup.AddFunction("MeterExpanded", AssignerRegularity.StageVca, 0, 0, AssignerFunctionLocation.Global);
                meterGroup.AddFunction(NoFunctionId);
                meterGroup.AddFunction("MeterExpanded", AssignerRegularity.StageVca, 0, 0, AssignerFunctionLocation.Global);
            }
        }

        private void BuildMasterMeterFunctionGroup()
        {
            // Five entries against the five master controls: the master fader path meter, LedOnId,
            // LedOffId, the select function and NoFunctionId.
            var masterGroup = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.AnyCell, 0, 0);

            // Only the Id of the new function is passed to the group.
            masterGroup.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.StageVca, 0, 0, "MasterFaderPath").Id);
            masterGroup.AddFunction(LedOnId);
            masterGroup.AddFunction(LedOffId);
            masterGroup.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.AnyCell, 0, 0).Id);
            masterGroup.AddFunction(NoFunctionId);
        }
    }
}
