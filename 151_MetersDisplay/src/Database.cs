/*
 * Declares the meter-display assignment layout as named groups of controls and of functions, built
 * by a GroupBuilder subclass. The control side and the function side each have four builders run
 * in the same order: screen, global, per-path meters, then master meter. Most function groups
 * mirror a control group's entry count: five meter entries against five meter controls, and two
 * global entries against two global controls. Non-audio paths keep that shape by filling slots
 * with NoFunctionId and LedOffId. SelectionServiceDatabaseEditor.RegisterTreeNode starts the build
 * by calling BuildGroups on a new editor.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;


namespace MetersDisplay
{
    class ConfigManagerDatabaseEditor : GroupBuilder
    {
        /// <summary>
        /// Runs the four control-group builders in the same order that BuildFunctionGroups uses for
        /// the matching function groups.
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

            new ControlGroup(new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Global))
                .AddControl("MetersDisplayScreenControls.LinkMode");

        }

        private void BuildGlobalControlGroups()
        {

            var global = new ControlGroup(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Global));
            // Makes one path-scoped subgroup for each path specifier in the range 1 to 12, each
            // holding a LinkMode control and a SelectSwitch control.
            foreach (var pathSpec in GetControlGroupSpecifiers(AssignerRegularity.PathScoped, 1, 12))
            {
                var path = new ControlGroup(pathSpec.ToControlGroupId("MetersDisplay.GlobalControls"));
                global.AddControlGroup(path);
                path.AddControl("MetersDisplay.GlobalControls.LinkMode")
                    .AddControl("MetersDisplay.GlobalControls.SelectSwitch");
            }

            // The master entry is a single global subgroup, not one per path, with the same two
            // controls as each path subgroup.
            var masterPath = new ControlGroup("MasterMetersDisplay.GlobalControls", AssignerRegularity.Global);
            global.AddControlGroup(masterPath);
            masterPath.AddControl("MasterMeterDisplay.GlobalControls.LinkMode")
                    .AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");
        }

        private void BuildMeterControlGroups()
        {

            // Path indices run from 1 to 12, the same range the global builders pass to their
            // specifier queries.
            for (int i = 1; i <= 12; i++)
            {
                var group = new ControlGroup("MetersDisplayControls", AssignerRegularity.PathScoped, i, 0);

                // Lists the five per-path meter controls; BuildMeterFunctionGroup adds exactly
                // five functions to each meter function group.
                group
                    .AddControl("MetersDisplay.SignalMeter")
                    .AddControl("MetersDisplay.MeterVisibility")
                    .AddControl("MetersDisplay.MeterAutoExpand")
                    .AddControl("MetersDisplay.ChannelBarSelect")
                    .AddControl("MetersDisplay.ToggleExpansion");

            }

        }

        private void BuildMasterMeterControlGroup()
        {
            var group = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.Global);
            group
                .AddControl("MasterMeterDisplay.SignalMeter")
                .AddControl("MasterMeterDisplay.MeterVisibility")
                .AddControl("MasterMeterDisplay.MeterAutoExpand")                    
                .AddControl("MasterMeterDisplay.ChannelBarSelect")
                .AddControl("MasterMeterDisplay.ToggleExpansion");
        }



        private void BuildScreenFunctionGroup()
        {
            new FunctionGroup(new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.Console))
                .AddFunction("PathLink.Mode");
        }

        private void BuildGlobalFunctionGroups()
        {
            var global = new FunctionGroup(new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Global));

            // Each path subgroup pairs a console-wide PathLink.Mode with a SelectSwitch function
            // scoped to that path's own index (pathSpec.Regular) on the surface, matching the two
            // controls per path subgroup.
            foreach (var pathSpec in GetFunctionGroupSpecifiers(AssignerRegularity.PathScoped, 1, 12))
            {
                var path = new FunctionGroup(pathSpec.ToFunctionGroupId("GlobalStripFunctions"));
                global.AddFunctionGroup(path);
                path.AddFunction("PathLink.Mode", AssignerRegularity.Console)
                        .AddFunction("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.PathScoped, pathSpec.Regular, 0, AssignerFunctionLocation.Surface);
            }

            var masterPath = new FunctionGroup("GlobalMasterFunctions", AssignerRegularity.Global);
            global.AddFunctionGroup(masterPath);
            // Adds two NoFunctionId entries so the master subgroup has the same two entries as the
            // master control subgroup, with no functions bound.
            masterPath.AddFunction(NoFunctionId);
            masterPath.AddFunction(NoFunctionId);
        }

        private void BuildMeterFunctionGroups()
        {


            // Flattens the specifiers of every path regularity into one sequence and tags each
            // group as audio or not from its regularity.
            foreach (var outputSpec in PathRegularityConfig.AllPathRegularities.SelectMany(outputID => GetFunctionGroupSpecifiers(outputID)))
            {
                BuildMeterFunctionGroup(outputSpec.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.IsAudioPath(outputSpec.Regularity));
            }

            // Adds one extra screen-level group that uses the non-audio layout, so it carries no
            // meter function.
            BuildMeterFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Screen), false);
        }

        /// <summary>
        /// Fills five slots in a fixed order; only audio paths get the meter and master-selection
        /// functions.
        /// </summary>
        private void BuildMeterFunctionGroup(FunctionGroupId groupId, bool isAudioPath)
        {
            var meter = new FunctionGroup(groupId);
            if (isAudioPath)
            {
                meter.AddFunction("Meter", AssignerFunctionLocation.AttachedClientScreen)
                .AddFunction(LedOnId)
                .AddFunction("MeterExpanded", AssignerRegularity.Screen)
                .AddFunction("IsMasterSelectedPath")
                .AddFunction("MeterExpanded", AssignerRegularity.Screen);
                // Returning here keeps an audio group from also receiving the five non-audio
                // entries below.
                return;
            }
            // Non-audio layout keeps the two MeterExpanded slots but replaces the meter with
            // NoFunctionId, the LED with LedOffId and the master-selection slot with NoFunctionId.
            meter.AddFunction(NoFunctionId)
                 .AddFunction(LedOffId)
                 .AddFunction("MeterExpanded", AssignerRegularity.Screen)
                 .AddFunction(NoFunctionId)                
                 .AddFunction("MeterExpanded", AssignerRegularity.Screen);
        }



        private void BuildMasterMeterFunctionGroup()
        {
            var masterScreen = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.Global);

            // Gives five entries to match the five master meter controls: master fader path meter,
            // LED on, LED off, master fader path selection, and an empty last slot.
            masterScreen
                .AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.Screen, 0, 0, "MasterFaderPath").Id)
                .AddFunction(LedOnId)
                .AddFunction(LedOffId)
                .AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.Global, 0, 0).Id)
                .AddFunction(NoFunctionId);

        }
  }

   public static class SelectionServiceDatabaseEditor
   {
        public static void RegisterTreeNode()
        {
            new ConfigManagerDatabaseEditor().BuildGroups();
        }
   }

}
