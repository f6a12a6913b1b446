/*
 * Describes, for the assigner, the controls and functions of a meters display screen: a screen
 * link mode, per-display and master link and select switches, per-bank meter controls and master
 * meter controls. The two overrides build control groups and function groups in the same four-step
 * order (screen, global, per-bank or per-path, master), so each control side has a function side
 * built at the matching step. Within paired groups the entries line up by position: two per global
 * subgroup and five per meter group. Keep the counts and order of AddControl and AddFunction calls
 * in step when editing either side.
 */
namespace MetersDisplay
{
    using System;
    using System.Linq;
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.GUIUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;

    /// <summary>
    /// Both overrides leave group storage to GroupBuilder; the groups made here are not kept in
    /// fields and are only configured after construction.
    /// </summary>
    class AssignerBuilderManager : GroupBuilder
    {
        /// <summary>
        /// Sets how many numbered display subgroups the global control and function groups get; the
        /// two loops both read it, so their counts stay equal.
        /// </summary>
        private const int MaxNumMeterDisplays = 12;
        private const int MaxNumBanks = 12;

        public AssignerBuilderManager()
        {
        }

        /// <summary>
        /// The step order here matches BuildFunctionGroups, so each control group is built at the
        /// same step as the function group it lines up with.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildScreenControlGroup();
            BuildGlobalControlGroups(); 
            BuildBankControlGroups();
            BuildMasterControlGroup();
        }

        /// <summary>
        /// Path groups come third, matching the per-bank control groups built third in
        /// BuildControlGroups.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildScreenFunctionGroup();
            BuildGlobalFunctionGroups();
            BuildPathFunctionGroups();
            BuildMasterFunctionGroup();
        }

        /// <summary>
        /// Builds the screen's link mode control group.
        /// </summary>
        void BuildScreenControlGroup()
        {
            // Single regularity gives one screen-wide control group, while the screen function
            // group below is built with Multi regularity.
            var controlGroup = new ControlGroup(
                new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Single),
                AssignerControlLocation.Local);
            controlGroup.AddControl("MetersDisplayScreenControls.LinkMode");
            
        }

        /// <summary>
        /// Builds the global controls of each meter display and of the master meter display.
        /// </summary>
        void BuildGlobalControlGroups()
        {
            // The outer group only holds subgroups: twelve numbered display subgroups followed by
            // one master subgroup, each with a link mode control then a select switch control.
            var controlGroup = new ControlGroup(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Single), AssignerControlLocation.Local);
            // Loop through all meter display numbers and add them to the group
            foreach (
                var action in
                    GroupBuilder.GetControlGroupSpecifiers(AssignerRegularity.Regular, 1, MaxNumMeterDisplays))
            {
                // Each subgroup id comes from the loop specifier, so display number 3 gets the
                // GlobalControls group for regular index 3.
                var subControlGroup = new ControlGroup(action.ToControlGroupId("MetersDisplay.GlobalControls"), AssignerControlLocation.Local);
                controlGroup.AddControlGroup(subControlGroup);
                subControlGroup.AddControl("MetersDisplay.GlobalControls.LinkMode");
                subControlGroup.AddControl("MetersDisplay.GlobalControls.SelectSwitch");
            }

            // Added after the loop, so the master subgroup always follows the twelve numbered
            // subgroups.
            var allMastersSubControlGroup = new ControlGroup("MasterMetersDisplay.GlobalControls",
                        AssignerRegularity.Single, controlLocation: AssignerControlLocation.Local);
            controlGroup.AddControlGroup(allMastersSubControlGroup);
            allMastersSubControlGroup.AddControl("MasterMeterDisplay.GlobalControls.LinkMode");
            allMastersSubControlGroup.AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");
        }

        /// <summary>
        /// Builds the meter controls of each bank.
        /// </summary>
        void BuildBankControlGroups()
        {
            // Banks run from 1 to MaxNumBanks inclusive, giving twelve control groups keyed by
            // bank number.
            for (var bank = 1; bank <= MaxNumBanks; bank++)
            {
                // The five controls below line up by position with the five functions each path
                // function group adds.
                var controlGroup = new ControlGroup("MetersDisplayControls", AssignerRegularity.Regular, bank, controlLocation: AssignerControlLocation.Local);
                controlGroup.AddControl("MetersDisplay.SignalMeter");
                controlGroup.AddControl("MetersDisplay.MeterVisibility");
                controlGroup.AddControl("MetersDisplay.MeterAutoExpand");
                controlGroup.AddControl("MetersDisplay.ChannelBarSelect");
                controlGroup.AddControl("MetersDisplay.ToggleExpansion");
            }

        }

        /// <summary>
        /// Builds the master meter display controls.
        /// </summary>
        void BuildMasterControlGroup()
        {
            // Same five controls in the same order as a bank group, matching the five entries of
            // the master function group.
            var controlGroup = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.Single, controlLocation: AssignerControlLocation.Local);
            controlGroup.AddControl("MasterMeterDisplay.SignalMeter");
            controlGroup.AddControl("MasterMeterDisplay.MeterVisibility");
            controlGroup.AddControl("MasterMeterDisplay.MeterAutoExpand");
            controlGroup.AddControl("MasterMeterDisplay.ChannelBarSelect");
            controlGroup.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        /// <summary>
        /// Builds the screen's link mode function group.
        /// </summary>
        void BuildScreenFunctionGroup()
        {
            // Holds one local PathLink.Mode function to pair with the screen's single LinkMode
            // control.
            var functionId = new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.Multi);
            var functionGroup = new FunctionGroup(functionId);
            functionGroup.AddFunction("PathLink.Mode",functionLocation: AssignerFunctionLocation.Local);
        }

        /// <summary>
        /// Builds the global functions of each meter display and of the master meter display.
        /// </summary>
        void BuildGlobalFunctionGroups()
        {
            
            // Mirrors the global control group: one function subgroup per display number, then a
            // master subgroup, each with two entries in control order.
            var functionGroup = new FunctionGroup(new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Single));
            foreach (
                var action in
                    GroupBuilder.GetFunctionGroupSpecifiers(AssignerRegularity.Regular, 1, MaxNumMeterDisplays))
            {
                var subFunctionGroup =
                    new FunctionGroup(action.ToFunctionGroupId("GlobalStripFunctions", 0));
                functionGroup.AddFunctionGroup(subFunctionGroup);
                // Link mode is added with Multi regularity and zero indices, so every display
                // subgroup gets the same link mode function.
                subFunctionGroup.AddFunction("PathLink.Mode", AssignerRegularity.Multi, 0, 0, functionLocation: AssignerFunctionLocation.Local);
                // Passing action.Regular ties each display's select switch function to its own
                // display number, for example display 5 to index 5.
                subFunctionGroup.AddFunction("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Regular, action.Regular, 0);

            }

            // Both master slots are filled with NoFunctionId so the subgroup keeps two positions,
            // one for each master control.
            var allMastersSubFunctionGroup = new FunctionGroup("GlobalMasterFunctions",
                        AssignerRegularity.Single);
            functionGroup.AddFunctionGroup(allMastersSubFunctionGroup);
            allMastersSubFunctionGroup.AddFunction(GroupBuilder.NoFunctionId); // Master LinkMode
            allMastersSubFunctionGroup.AddFunction(GroupBuilder.NoFunctionId); // Master SelectSwitch
        }
        /// <summary>
        /// Builds the meter function group of every path type.
        /// </summary>
        void BuildPathFunctionGroups()
        {
            // SelectMany flattens the specifiers of every path regularity into one sequence, so
            // one function group is built per specifier.
            foreach (var action in PathRegularityConfig.AllPathRegularities.SelectMany(regularity => GroupBuilder.GetFunctionGroupSpecifiers(regularity)))
            {
                // The LED is lit for any path that is not a VCA; it only matters on the no-meter
                // branch, because metered paths always get LedOnId.
                BuildPathFunctionGroup(action.ToFunctionGroupId("MetersDisplayFunctions"),
                    PathRegularityConfig.HasMeter(action.Regularity, true), !PathRegularityConfig.IsVca(action.Regularity)); 
            }
            // Null FunctionGroup
            BuildPathFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction",AssignerRegularity.Other),false,false);
        }

        /// <summary>
        /// Always adds five functions. Slots three and five are MeterExpanded on both branches, so
        /// only the meter, LED and master-selected slots differ.
        /// </summary>
        void BuildPathFunctionGroup(FunctionGroupId functionGroupId, bool hasMeter, bool ledOn)
        {
            var functionGroup = new FunctionGroup(functionGroupId);
            // The early return keeps the metered layout from also receiving the placeholder
            // entries below.
            if (hasMeter)
            {
                functionGroup.AddFunction("Meter",functionLocation:AssignerFunctionLocation.Graphics);
                functionGroup.AddFunction(GroupBuilder.LedOnId);
                functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Other, 0, 0, functionLocation: AssignerFunctionLocation.Local);
                functionGroup.AddFunction("IsMasterSelectedPath",functionLocation:AssignerFunctionLocation.Local);
                functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Other, 0, 0, functionLocation: AssignerFunctionLocation.Local);
                return;
            }
            // NoFunctionId fills a slot so the following functions keep their positions against
            // the five controls.
            functionGroup.AddFunction(GroupBuilder.NoFunctionId);
            // For example, a VCA path without a meter gets LedOffId, and a non-VCA path without a
            // meter gets LedOnId. The blank group passes false, so it gets LedOffId.
            functionGroup.AddFunction(ledOn ? GroupBuilder.LedOnId : GroupBuilder.LedOffId);
            functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Other, 0, 0, functionLocation: AssignerFunctionLocation.Local);
            functionGroup.AddFunction(GroupBuilder.NoFunctionId);
            functionGroup.AddFunction("MeterExpanded", AssignerRegularity.Other, 0, 0, functionLocation: AssignerFunctionLocation.Local);
            
        }
        /// <summary>
        /// Builds the master meter display function group.
        /// </summary>
        void BuildMasterFunctionGroup()
        {
            // Five entries follow in the order of the master control group: fader path meter, LED
            // on, LED off, select master fader path, and no function.
            var masterSlavesFunctionGroup = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.Single);
            // Only the Id of the new MasterMeterDisplayFunction is added to the group.
            masterSlavesFunctionGroup.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.Other, 0, 0, "MasterFaderPath").Id);
            masterSlavesFunctionGroup.AddFunction(GroupBuilder.LedOnId);
            masterSlavesFunctionGroup.AddFunction(GroupBuilder.LedOffId);
            masterSlavesFunctionGroup.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.Single, 0, 0).Id); // SelectMasterFaderPath
            masterSlavesFunctionGroup.AddFunction(GroupBuilder.NoFunctionId);


        }

    }
}
