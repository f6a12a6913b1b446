/*
 * Describes the meters display as control groups and function groups in a GroupBuilder subclass.
 * Each of the two overrides calls four private builders in a fixed order. The control builders
 * create one master group or twelve strip groups (regulars 1 to 12) and add named controls. The
 * function builders create matching function groups, and each entry gives a function's regularity,
 * numbers and location. Strip and master subgroups are nested under a global group, and
 * DeployRegistry passes each path's group to CheckNetwork, which adds five entries per group.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    /// <summary>
    /// The class has no fields, and every group is a local that is created and filled inside a
    /// single method, so nothing here keeps a reference to it afterwards.
    /// </summary>
    class ProcessInfoSymbolSite : GroupBuilder
    {
        public ProcessInfoSymbolSite()
        {
        }

        protected override void BuildControlGroups()
        {
            ViewConfig();
            ViewAssembly();
            UnregisterMenuItem();
            ShowConnection();
        }

        protected override void BuildFunctionGroups()
        {
            SearchClient();
            ReduceContext();
            DeployRegistry();
            DisposeGroup();
        }
       
        void ViewConfig()
        {
            // A group id is a name, a regularity and two numbers, and PerMaster with 0, 0 names
            // one console-wide instance.
            var controlGroupId = new ControlGroupId(
                "MetersDisplayScreen", AssignerRegularity.PerMaster, 0, 0);

            var controlGroup = new ControlGroup(controlGroupId);

            controlGroup.AddControl("MetersDisplayScreenControls.LinkMode");
   
        }

        void ViewAssembly()
        {
            var globalControlGroup = new ControlGroup(
                new ControlGroupId("GlobalMeterDisplayControls",
                    AssignerRegularity.PerMaster, 0, 0));

            // The bounds 1 and 12 give the same strip range that UnregisterMenuItem walks with its
            // explicit loop.
            foreach (var fenledex in GetControlGroupSpecifiers(
                AssignerRegularity.PerConsole, minRegular: 1, maxRegular: 12))
            {
                var multipleCg = new ControlGroup(
                    fenledex.ToControlGroupId("MetersDisplay.GlobalControls"));

                globalControlGroup.AddControlGroup(multipleCg);

                multipleCg.AddControl("MetersDisplay.GlobalControls.LinkMode");
                multipleCg.AddControl("MetersDisplay.GlobalControls.SelectSwitch");

            }

            // The master entry is a master group at 0, 0, so it sits beside the twelve strip
            // groups rather than being numbered among them.
            var multiControlGroup = new ControlGroup("MasterMetersDisplay.GlobalControls",
                AssignerRegularity.PerMaster, 0, 0);
            globalControlGroup.AddControlGroup(multiControlGroup);

            multiControlGroup.AddControl("MasterMeterDisplay.GlobalControls.LinkMode");
            multiControlGroup.AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");                                    

        }

        void UnregisterMenuItem()
        {
            // The bounds are inclusive, so this builds twelve groups with the same name that
            // differ only in their first number; for example, regular 3 gives
            // ("MetersDisplayControls", PerConsole, 3, 0).
            for (int regular = 1; regular <= 12; regular++)
            {
                var controlGroup = new ControlGroup("MetersDisplayControls",
                    AssignerRegularity.PerConsole, regular, 0);
                
                // Five controls are added in a fixed order, the same count as the five entries
                // CheckNetwork adds to each path function group.
                controlGroup.AddControl("MetersDisplay.SignalMeter");
                controlGroup.AddControl("MetersDisplay.MeterVisibility");
                controlGroup.AddControl("MetersDisplay.MeterAutoExpand");
                controlGroup.AddControl("MetersDisplay.ChannelBarSelect");
                controlGroup.AddControl("MetersDisplay.ToggleExpansion");
            }
        }

        void ShowConnection()
        {
            // Same five controls as the strip groups, in the same order, but as a single master
            // group at 0, 0.
            var controlGroup = new ControlGroup("MasterMeterDisplayControls",
                    AssignerRegularity.PerMaster, 0, 0);

            controlGroup.AddControl("MasterMeterDisplay.SignalMeter");
            controlGroup.AddControl("MasterMeterDisplay.MeterVisibility");
            controlGroup.AddControl("MasterMeterDisplay.MeterAutoExpand");
            controlGroup.AddControl("MasterMeterDisplay.ChannelBarSelect");
            controlGroup.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        void SearchClient()
        {
            var functionGroupId = new FunctionGroupId(
                "MetersDisplayScreenFunctions", AssignerRegularity.PerConsole, 0, 0);
            var functionGroup = new FunctionGroup(functionGroupId);

            // Regularity and both numbers are passed as null, and only the location is given,
            // whereas ReduceContext names the same function with PerConsole, 0, 0.
            functionGroup.AddFunction(
                "PathLink.Mode", 
                null, 
                null, null, AssignerFunctionLocation.FrontPanel);

            
        }

        void ReduceContext()
        {
            var globalFunctionGroup = new FunctionGroup(
                new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.PerMaster, 0, 0));

            // Each specifier gives one strip subgroup; for example, a strip whose Regular is 5
            // gets SelectSwitch at PerConsole, 5, 0, while PathLink.Mode stays at 0, 0.
            foreach (var fenledex in GetFunctionGroupSpecifiers(AssignerRegularity.PerConsole, minRegular: 1, maxRegular: 12))
            {
                var stripFunctionGroup = new FunctionGroup(
                    fenledex.ToFunctionGroupId("GlobalStripFunctions"));
                globalFunctionGroup.AddFunctionGroup(stripFunctionGroup);

                // PathLink.Mode is Global at 0, 0, so all twelve strips share one function.
                // SelectSwitch instead carries fenledex.Regular and so targets only its own strip.
                stripFunctionGroup.AddFunction("PathLink.Mode",
                    AssignerRegularity.PerConsole,
                    0, 0, AssignerFunctionLocation.FrontPanel);

                // This entry uses location Here, while PathLink.Mode uses FrontPanel.
                stripFunctionGroup.AddFunction("MetersDisplayFunctions.SelectSwitch", AssignerRegularity.PerConsole,
                    fenledex.Regular, 0, AssignerFunctionLocation.Here);
            }

            var masterFunctionGroup = new FunctionGroup("GlobalMasterFunctions",
                AssignerRegularity.PerMaster, 0, 0);

            globalFunctionGroup.AddFunctionGroup(masterFunctionGroup);

            // The master subgroup gets two placeholder entries, the same count as the two
            // functions in each strip subgroup and the two controls in the master control group.
            masterFunctionGroup.AddFunction(NoFunctionId);

            masterFunctionGroup.AddFunction(NoFunctionId);
        }

        void DeployRegistry()
        {
            // SelectMany flattens the specifiers of every path regularity into one sequence, so
            // CheckNetwork runs once per specifier, with the meter flag from HasMeter and the LED
            // flag set for every path that is not a VCA.
            foreach (var functionGroupFenledex in PathRegularityConfig.AllPathRegularities
                .SelectMany(activeSession => GetFunctionGroupSpecifiers(activeSession)))
            {
                CheckNetwork(functionGroupFenledex.ToFunctionGroupId("MetersDisplayFunctions"),
                    PathRegularityConfig.HasMeter(functionGroupFenledex.Regularity, true),
                    !PathRegularityConfig.IsVca(functionGroupFenledex.Regularity));
            }

            // The blank group has regularity NotSet, and false, false sends it down the else
            // branch with LedOffId.
            CheckNetwork(new FunctionGroupId("BlankMetersDisplayFunction",AssignerRegularity.NotSet, 0, 0),
                false,false);
            
        }

        /// <summary>
        /// When parentLock is true, the real meter functions are added and optionsCache is ignored;
        /// otherwise optionsCache only chooses LedOnId or LedOffId. For example, a path with no
        /// meter that is not a VCA gets No, LedOn, MeterExpanded, No, MeterExpanded, and a VCA gets
        /// LedOff in the second slot.
        /// </summary>
        void CheckNetwork(FunctionGroupId activeSession, bool parentLock, bool optionsCache)
        {
            var functionGroup = new FunctionGroup(activeSession);

            if (parentLock)
            {
                // Meter and IsMasterSelectedPath take null regularity and numbers, while both
                // MeterExpanded entries fix PerConsole, 0, 0 at the front panel.
                functionGroup.AddFunction("Meter", 
                    null, null, null, AssignerFunctionLocation.AudioServer);

                functionGroup.AddFunction(LedOnId);

                functionGroup.AddFunction("MeterExpanded",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);

                functionGroup.AddFunction("IsMasterSelectedPath", 
                    null, null, null, AssignerFunctionLocation.UseFunctionAtControlLocation);

                functionGroup.AddFunction("MeterExpanded",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
            }
            else
            {
                // NoFunctionId fills the first and fourth slots, so both branches give every group
                // exactly five entries in the same positions.
                functionGroup.AddFunction(NoFunctionId);

                functionGroup.AddFunction(optionsCache ? LedOnId : LedOffId);

                functionGroup.AddFunction("MeterExpanded",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);              

                functionGroup.AddFunction(NoFunctionId);

                functionGroup.AddFunction("MeterExpanded",
                    AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
            }
        }

        void DisposeGroup()
        {
            // The master meter group gets five entries: the master fader path function, LED on,
            // LED off, fader path selection and one placeholder.
            var functionGroup = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.PerMaster, 0, 0);
            // The function object is created with regularity NotSet and numbers 0, 0, and only its
            // Id is added to the group.
            functionGroup.AddFunction(new MasterMeterDisplayFunction(
                "MasterMeter.MasterFaderPath", AssignerRegularity.NotSet, 0, 0, "MasterFaderPath").Id);
            functionGroup.AddFunction(LedOnId);
            functionGroup.AddFunction(LedOffId);
            functionGroup.AddFunction(new SelectMasterFaderPathFunction(
                "SelectMasterFaderPath", AssignerRegularity.PerMaster, 0, 0).Id);
            functionGroup.AddFunction(NoFunctionId);
        }

    }
}
