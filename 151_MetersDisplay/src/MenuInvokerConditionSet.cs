/*
 * Builds the meters display's assigner layout: control groups that list on-screen panel controls,
 * and function groups that list the functions for those controls. The two overrides each call four
 * builders in a fixed sequence: screen, global, per-path and master. Each builder creates groups
 * and fills them with AddControl, AddFunction or AddControlGroup, nesting per-path and master
 * children under a single global container. HideEmulator creates a fresh builder and calls its
 * inherited BuildGroups.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.UIConfig;

namespace MetersDisplay {
    /// <summary>
    /// Supplies the meter layout by overriding the two GroupBuilder hooks, and keeps no fields of
    /// its own.
    /// </summary>
    internal class MeterGroupBuilder : GroupBuilder {
        public MeterGroupBuilder() {
        }

        #region Control Groups

        protected override void BuildControlGroups() {
            BuildMeterScreenControlGroup();
            BuildGlobalMeterControlGroups();

            BuildPathMeterControlGroups();
            BuildMasterMeterControlGroup();
        }

        /// <summary>
        /// Function groups are built in the same four-part sequence as the control groups, so each
        /// control-group builder above has a counterpart here.
        /// </summary>
        protected override void BuildFunctionGroups() {
            BuildMeterScreenFunctionGroup();
            BuildGlobalMeterFunctionGroups(); 

            BuildPathMeterFunctionGroups();
            BuildMasterMeterFunctionGroup();
        }

        private void BuildMeterScreenControlGroup() {
            // The screen group uses Master regularity with both specifiers at zero and holds a
            // single LinkMode control.
            var meterScreenControlGroup = new ControlGroup(new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Master, 0, 0), AssignerControlLocation.OnScreenPanel);
            meterScreenControlGroup.AddControl("MetersDisplayScreenControls.LinkMode");
        }

        private void BuildGlobalMeterControlGroups() {
            ControlGroup globalMeterControlGroup = new ControlGroup(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Master, 0, 0), AssignerControlLocation.OnScreenPanel);
            // Each specifier from the Path range 1 to 12 becomes one child group whose id is
            // derived from the shared base name, and each child holds the same two controls,
            // LinkMode then SelectSwitch.
            foreach (var specifier in GetControlGroupSpecifiers(AssignerRegularity.Path, 1, 12)) {
                var pathControlGroup = new ControlGroup(specifier.ToControlGroupId("MetersDisplay.GlobalControls"), AssignerControlLocation.OnScreenPanel);
                globalMeterControlGroup.AddControlGroup(pathControlGroup);
                pathControlGroup.AddControl("MetersDisplay.GlobalControls.LinkMode");
                pathControlGroup.AddControl("MetersDisplay.GlobalControls.SelectSwitch");
            }
            // The master child is added after all the path children, so it is the last entry in
            // the global container, and it carries the same two control kinds.
            var masterPathControlGroup = new ControlGroup("MasterMetersDisplay.GlobalControls", AssignerRegularity.Master, 0, 0, AssignerControlLocation.OnScreenPanel);
            globalMeterControlGroup.AddControlGroup(masterPathControlGroup);
            masterPathControlGroup.AddControl("MasterMeterDisplay.GlobalControls.LinkMode");
            masterPathControlGroup.AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");
        }
        private void BuildPathMeterControlGroups() {
            for (var specifier = 1; specifier <= 12; ++specifier) {
                var pathControlGroup = new ControlGroup("MetersDisplayControls", AssignerRegularity.Path, specifier, 0, AssignerControlLocation.OnScreenPanel);
                pathControlGroup.AddControl("MetersDisplay.SignalMeter");
                pathControlGroup.AddControl("MetersDisplay.MeterVisibility");
                pathControlGroup.AddControl("MetersDisplay.MeterAutoExpand");
                pathControlGroup.AddControl("MetersDisplay.ChannelBarSelect");
                pathControlGroup.AddControl("MetersDisplay.ToggleExpansion");
            }
        }
        
        private void BuildMasterMeterControlGroup() {
            // These are the same five control kinds as each path group, under Master regularity
            // with zero specifiers.
            var masterMeterControlGroup = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.Master, 0, 0, AssignerControlLocation.OnScreenPanel);
            masterMeterControlGroup.AddControl("MasterMeterDisplay.SignalMeter");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.MeterVisibility");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.MeterAutoExpand");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.ChannelBarSelect");
            masterMeterControlGroup.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        #endregion

        #region Function Groups

        private void BuildMeterScreenFunctionGroup() {
            // Regularity None with zero specifiers; the three nulls leave the function's
            // regularity and specifiers unset.
            var meterScreenFunctionGroup = new FunctionGroup(new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.None, 0, 0));
            meterScreenFunctionGroup.AddFunction("PathLink.Mode", null, null, null, AssignerFunctionLocation.InstanceStatus);
        }

        private void BuildGlobalMeterFunctionGroups() {
            var globalMeterFunctionGroup = new FunctionGroup(new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Master, 0, 0));
            foreach (var specifier in GetFunctionGroupSpecifiers(AssignerRegularity.Path, 1, 12)) {
                var pathParentFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId("GlobalStripFunctions", 0));
                globalMeterFunctionGroup.AddFunctionGroup(pathParentFunctionGroup);
                pathParentFunctionGroup.AddFunction("PathLink.Mode", AssignerRegularity.None, 0, 0, AssignerFunctionLocation.InstanceStatus);
                pathParentFunctionGroup.AddFunction("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Path, specifier.Regular, 0, AssignerFunctionLocation.InternalState);
            }
            // The master child gets two NoFunctionId entries, keeping its count at two to match
            // the two controls of the master control child.
            var globalMasterFunctionGroup = new FunctionGroup("GlobalMasterFunctions", AssignerRegularity.Master, 0, 0);
            globalMeterFunctionGroup.AddFunctionGroup(globalMasterFunctionGroup);
            globalMasterFunctionGroup.AddFunction(NoFunctionId);
            globalMasterFunctionGroup.AddFunction(NoFunctionId);
        }

        private void BuildPathMeterFunctionGroups() {
            // Specifiers for every regularity in AllPathRegularities are flattened into one
            // sequence, and each gets a meter group whose audio flag comes from IsAudioPath.
            foreach (var specifier in PathRegularityConfig.AllPathRegularities.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity))) {
                BuildMeterFunctionGroup(specifier.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.IsAudioPath(specifier.Regularity));
            }
            // A final private blank group is built and always takes the non-audio branch.
            BuildMeterFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Private, 0, 0), false);
        }

        /// <summary>
        /// Both branches add exactly five entries, the same count as the five meter controls per
        /// path. A non-audio group replaces Meter and IsMasterSelectedPath with NoFunctionId and
        /// LedOn with LedOff, keeping MeterExpanded in the third and fifth slots.
        /// </summary>
        private void BuildMeterFunctionGroup(FunctionGroupId functionGroupId, bool isAudioPath) {
            var meterFunctionGroup = new FunctionGroup(functionGroupId);
            if (isAudioPath) {
                meterFunctionGroup.AddFunction("Meter", null, null, null, AssignerFunctionLocation.ExecuteFunction);
                meterFunctionGroup.AddFunction(LedOnId);
                meterFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Private, 0, 0, AssignerFunctionLocation.InstanceStatus);
                meterFunctionGroup.AddFunction("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.InstanceStatus);
                meterFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Private, 0, 0, AssignerFunctionLocation.InstanceStatus);
            } else {
                meterFunctionGroup.AddFunction(NoFunctionId);
                meterFunctionGroup.AddFunction(LedOffId);
                meterFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Private, 0, 0, AssignerFunctionLocation.InstanceStatus);
                meterFunctionGroup.AddFunction(NoFunctionId);
                meterFunctionGroup.AddFunction("MeterExpanded", AssignerRegularity.Private, 0, 0, AssignerFunctionLocation.InstanceStatus);
            }
        }

        #endregion

        #region Master

        private void BuildMasterMeterFunctionGroup() {
            // Five entries, matching the five master controls; the two function objects are
            // constructed inline and only their Id is added to the group.
            var masterFunctionGroup = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.Master, 0, 0);
            masterFunctionGroup.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.Private, 0, 0, "MasterFaderPath").Id);
            masterFunctionGroup.AddFunction(LedOnId);
            masterFunctionGroup.AddFunction(LedOffId);
            masterFunctionGroup.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.Master, 0, 0).Id);
            masterFunctionGroup.AddFunction(NoFunctionId);
        }

        #endregion
    }

    public static class PaneResolverConditionSet {
        /// <summary>
        /// Each call constructs a new builder, so repeated calls run the whole build again.
        /// </summary>
        public static void HideEmulator() {
            (new MeterGroupBuilder()).BuildGroups();
        }
    }

}
