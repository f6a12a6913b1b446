/*
 * Describes the meters display as assigner groups. On the control side it builds a screen mode
 * switch, strip sections with a master section of link and override controls, and per-channel and
 * master meter panes. On the function side it builds groups that mirror those layouts with display
 * feedback. Meter function groups are made per path specifier, and each one chooses a feedback set
 * by whether its regularity has a meter and whether it is a VCA.
 * NetworkEventArgsMethodTree.PublishLine starts the build on a fresh instance.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    /// <summary>
    /// Every group here is created in a local variable and never kept in a field; the methods only
    /// construct groups and add entries to them.
    /// </summary>
    class TreeNodeServiceMethodTree : GroupBuilder
    {
        public TreeNodeServiceMethodTree()
        {
            // Empty
        }
        
        /// <summary>
        /// Runs the four control builders in a fixed sequence: screen mode, global link and
        /// override controls, per-channel panes, then the master pane.
        /// </summary>
        protected override void BuildControlGroups()
        {
            ChangeContext();
            RegisterStream();
            RegisterPane();
            AddDirectory();
        }

        /// <summary>
        /// The function builders keep the control side's entry counts: one screen mode function for
        /// one screen mode control, two per strip section, and five per meter group for the five
        /// controls of each pane.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            CopyDeployment();
            CleanMemory();
            PublishPartition();
            AttachXmlFile();
        }

        private void ChangeContext()
        {
            // Single Control Group for the Screen view mode change
            var controlGroup = new ControlGroup(new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Screen));

            // Screen Mode Control
            controlGroup.AddControl("MetersDisplayScreenControls.LinkMode");
        }
        
        private void RegisterStream()
        {
            var controlGroup = new ControlGroup(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Screen));

            // Creates one section per strip specifier from 1 to 12, each nested in the
            // screen-level group with link mode first and override select second.
            foreach (var strip in GetControlGroupSpecifiers(AssignerRegularity.Strip, 1, 12))
            {
                var section = new ControlGroup(strip.ToControlGroupId("MetersDisplay.GlobalControls"));
                controlGroup.AddControlGroup(section);

                // Strip Mode Select
                section.AddControl("MetersDisplay.GlobalControls.LinkMode");

                // Meters Override Select
                section.AddControl("MetersDisplay.GlobalControls.SelectSwitch");
            }

            {
                // The master section is added after every strip section, so it sits last in the
                // outer group.
                var section = new ControlGroup("MasterMetersDisplay.GlobalControls", AssignerRegularity.Screen);
                controlGroup.AddControlGroup(section);

                // Master Mode Select
                section.AddControl("MasterMeterDisplay.GlobalControls.LinkMode");

                // Meters Override Select
                section.AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");
            }
        }

        private void RegisterPane()
        {
            // Channels run from 1 to 12 inclusive, and each gets its own strip-regularity group
            // with the same five controls in the same order.
            for (int channel = 1; channel <= 12; ++channel)
            {
                var section = new ControlGroup("MetersDisplayControls", AssignerRegularity.Strip, channel, 0);

                // Level Meter
                section.AddControl("MetersDisplay.SignalMeter");

                // Channels Expanded
                section.AddControl("MetersDisplay.MeterVisibility");

                // AutoExpand Select
                section.AddControl("MetersDisplay.MeterAutoExpand");

                // Channel Name Set
                section.AddControl("MetersDisplay.ChannelBarSelect");

                // Toggle Expansion
                section.AddControl("MetersDisplay.ToggleExpansion");
            }
        }

        /// <summary>
        /// This is the master counterpart of RegisterPane: a single screen-level group whose five
        /// controls follow the per-channel order.
        /// </summary>
        private void AddDirectory()
        {   
            // Contains the specific controls for the Master strip meter
            var handler = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.Screen);

            // Master Level Meter
            handler.AddControl("MasterMeterDisplay.SignalMeter");

            // Master Channels Expanded
            handler.AddControl("MasterMeterDisplay.MeterVisibility");

            // Master Auto Expand
            handler.AddControl("MasterMeterDisplay.MeterAutoExpand");

            // Master Channel Name Set
            handler.AddControl("MasterMeterDisplay.ChannelBarSelect");

            // Master Toggle Expansion
            handler.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        private void CopyDeployment()
        {
            // Function Group containing remote screen mode control(s)
            var container = new FunctionGroup(new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.Workspace));
            
            // Screen Mode Display
            container.AddFunction("PathLink.Mode");
        }

        private void CleanMemory()
        {
            // Function Group containing remote stream feedback(s)
            var component = new FunctionGroup(new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Screen));
            
            // Each strip section gets two functions in the order of its two controls in
            // RegisterStream. The override display is addressed by the specifier's Regular value
            // at strip location, while link mode uses workspace regularity with zero indices.
            foreach (var parameters in GetFunctionGroupSpecifiers(AssignerRegularity.Strip, 1, 12))
            {
                var section = new FunctionGroup(parameters.ToFunctionGroupId("GlobalStripFunctions", 0));
                component.AddFunctionGroup(section);
                
                // Strip Mode Display
                section.AddFunction("PathLink.Mode", AssignerRegularity.Workspace, 0, 0);
                
                // Meters Override Display
                section.AddFunction("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.Strip, parameters.Regular, 0, AssignerFunctionLocation.Strip);
            }
            
            {
                // The master group keeps two slots, one for each master control in RegisterStream,
                // but both hold NoFunctionId.
                var group2 = new FunctionGroup("GlobalMasterFunctions", AssignerRegularity.Screen);
                component.AddFunctionGroup(group2);

                // Nothing to link
                group2.AddFunction(NoFunctionId);

                // Nothing to link
                group2.AddFunction(NoFunctionId);
            }
        }

        private void PublishPartition()
        {
            // Flattens the function group specifiers of every path regularity into one sequence,
            // so one meter group is built per specifier.
            foreach (var parameters in PathRegularityConfig.AllPathRegularities.SelectMany(regularity => GetFunctionGroupSpecifiers(regularity)))
            {
                // HasMeter picks the metered set, and the VCA test matters only without a meter.
                // For example, an unmetered non-VCA regularity gets LedOnId in slot two, while an
                // unmetered VCA gets LedOffId. The blank group after the loop passes false twice
                // and gets LedOffId.
                RegisterActivity(parameters.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.HasMeter(parameters.Regularity, true), !PathRegularityConfig.IsVca(parameters.Regularity));
            }
            // Collection for blank Function
            RegisterActivity(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.BlankPaths), false, false);
        }

        /// <summary>
        /// Each branch adds exactly five functions, matching the five pane controls in count.
        /// childWrapper selects the metered set, and previousLine is read only when childWrapper is
        /// false.
        /// </summary>
        private void RegisterActivity(FunctionGroupId outputCollection, bool childWrapper, bool previousLine)
        {
            // Activity collection for level meters
            var feedback = new FunctionGroup(outputCollection);

            if (childWrapper)
            {
                // Channel Path Fader Level
                feedback.AddFunction("Meter", null, null, null, AssignerFunctionLocation.Path);
                
                // Meter Expanded
                feedback.AddFunction(LedOnId);

                // Meter Expansion Display
                feedback.AddFunction("MeterExpanded", AssignerRegularity.BlankPaths, 0, 0);

                // The fourth slot reports the master selected path, where the unmetered set leaves
                // NoFunctionId.
                feedback.AddFunction("IsMasterSelectedPath");

                // Level Meter Expansion Representation
                feedback.AddFunction("MeterExpanded", AssignerRegularity.BlankPaths, 0, 0);
            }
            else
            {
                // Nothing to link
                feedback.AddFunction(NoFunctionId);

                // Fader Level Linking Representation
                feedback.AddFunction(previousLine ? LedOnId : LedOffId);

                // Master Level Meter Expansion Representation
                feedback.AddFunction("MeterExpanded", AssignerRegularity.BlankPaths, 0, 0);

                // Nothing to link
                feedback.AddFunction(NoFunctionId);

                // Master Meter Expansion Representation
                feedback.AddFunction("MeterExpanded", AssignerRegularity.BlankPaths, 0, 0);
            }
        }

        /// <summary>
        /// Adds five functions, matching the five master controls from AddDirectory in count; the
        /// two function objects are constructed only to take their Id values.
        /// </summary>
        private void AttachXmlFile()
        {
            // Function Group containing remote master level feedback(s)
            var collection = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.Screen);

            // Master Fader Level Display
            collection.AddFunction(new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.BlankPaths, 0, 0, "MasterFaderPath").Id);
            collection.AddFunction(LedOnId);
            collection.AddFunction(LedOffId);
            collection.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.Screen, 0, 0).Id);

            // Nothing to display
            collection.AddFunction(NoFunctionId);
        }
    }

    public static class NetworkEventArgsMethodTree
    {
        public static void PublishLine()
        {
            // A new builder is constructed on each call and is not kept after BuildGroups returns.
            new TreeNodeServiceMethodTree().BuildGroups();
        }
    }
}
