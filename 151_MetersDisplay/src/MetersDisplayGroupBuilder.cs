/*
 * Declares the meters display's control groups and the function groups that sit alongside them,
 * through a GroupBuilder subclass. BuildControlGroups and BuildFunctionGroups each call four
 * builders in the same order: screen, global per-strip link and select, per-path meter strips,
 * then master meter. Each function-side builder adds as many entries per group as its control-side
 * partner has controls, such as five meter controls per path against five meter functions per
 * group, with NoFunctionId filling slots that have no function. The 1 to 12 strip range set by
 * MaximumChannels is used by the global and per-path control builders and by the global function
 * builder.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    class MetersDisplayGroupBuilder : GroupBuilder
    {
        public MetersDisplayGroupBuilder()
        {
        }

        /// <summary>
        /// The order here matches BuildFunctionGroups; keep the two in step when adding a builder.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildMetersDisplayScreenControls();
            BuildGlobalMeterDisplayControls();
            BuildMetersDisplayControls();
            BuildMasterMeterDisplayControls();
        }

        protected override void BuildFunctionGroups()
        {
            BuildMetersDisplayScreenFunctions();
            BuildGlobalMeterDisplayFunctions();
            BuildMetersDisplayFunctions();
            BuildMasterMeterDisplayFunctions();
        }

        /// <summary>
        /// Highest strip number, inclusive: the loops run from 1 to 12, giving twelve path strips.
        /// </summary>
        const int MaximumChannels = 12;

        private void BuildMetersDisplayScreenControls()
        {
            // A single global group holding only the screen-wide link mode control; its function
            // side is the one PathLink.Mode entry in BuildMetersDisplayScreenFunctions.
            new ControlGroup(new ControlGroupId("MetersDisplayScreen", AssignerRegularity.Global, 0, 0)).AddControl("MetersDisplayScreenControls.LinkMode");
        }

        private void BuildGlobalMeterDisplayControls()
        {
            // First create a top level group for these controls
            var globalMeterDisplay = new ControlGroup(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.Global, 0, 0));

            // Then create a nested group control for each strip
            foreach (var controlGroupId in GetControlGroupSpecifiers(AssignerRegularity.Path, minimumChannel: 1, maximumChannel: MaximumChannels))
            {
                // Each specifier from the 1 to 12 Path range becomes a group id named
                // MetersDisplay.GlobalControls, so every strip gets its own nested group under
                // that name.
                var metersDisplayStrip = new ControlGroup(controlGroupId.ToControlGroupId("MetersDisplay.GlobalControls"));
                globalMeterDisplay.AddControlGroup(metersDisplayStrip);
                // These two controls per strip line up with the two functions per strip added in
                // BuildGlobalMeterDisplayFunctions: LinkMode first, then SelectSwitch.
                metersDisplayStrip.AddControl("MetersDisplay.GlobalControls.LinkMode");
                metersDisplayStrip.AddControl("MetersDisplay.GlobalControls.SelectSwitch");
            }

            // Create nested group controls for Master
            var globalMasterControls = new ControlGroup("MasterMetersDisplay.GlobalControls", AssignerRegularity.Global, 0, 0);
            globalMeterDisplay.AddControlGroup(globalMasterControls);
            globalMasterControls.AddControl("MasterMeterDisplay.GlobalControls.LinkMode");
            globalMasterControls.AddControl("MasterMeterDisplay.GlobalControls.SelectSwitch");
        }

        private void BuildMetersDisplayControls()
        {
            // Uses the loop index directly as the Path index, 1 through 12, instead of the
            // specifier helper; each pass creates a separate group with the same name.
            for (var i = 1; i <= MaximumChannels; i++)
            {
                var metersDisplayControls = new ControlGroup("MetersDisplayControls", AssignerRegularity.Path, i, 0);
                // Five controls per path in this order; each group built by
                // BuildMetersDisplayFunctionGroup also holds five entries.
                metersDisplayControls.AddControl("MetersDisplay.SignalMeter");
                metersDisplayControls.AddControl("MetersDisplay.MeterVisibility");
                metersDisplayControls.AddControl("MetersDisplay.MeterAutoExpand");
                metersDisplayControls.AddControl("MetersDisplay.ChannelBarSelect");
                metersDisplayControls.AddControl("MetersDisplay.ToggleExpansion");
            }
        }

        private void BuildMasterMeterDisplayControls()
        {
            var masterMeterDisplayControls = new ControlGroup("MasterMeterDisplayControls", AssignerRegularity.Global, 0, 0);

            masterMeterDisplayControls.AddControl("MasterMeterDisplay.SignalMeter");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.MeterVisibility");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.MeterAutoExpand");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.ChannelBarSelect");
            masterMeterDisplayControls.AddControl("MasterMeterDisplay.ToggleExpansion");
        }

        private void BuildMetersDisplayScreenFunctions()
        {
            // Sits on the Vca regularity and the VCA backplane, while its control partner is a
            // Global group.
            new FunctionGroup(new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.Vca, 0, 0)).AddFunction(
                "PathLink.Mode",
                functionLocation: AssignerFunctionLocation.VcaBackplane);
        }

        private void BuildGlobalMeterDisplayFunctions()
        {
            var globalMeterDisplayFunctions = new FunctionGroup(
                new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.Global, 0, 0));

            // Same 1 to 12 Path range as BuildGlobalMeterDisplayControls, so strip N's control
            // group and function group come from matching specifiers.
            foreach (var functionGroupId in GetFunctionGroupSpecifiers(AssignerRegularity.Path, minimumChannel: 1, maximumChannel: MaximumChannels))
            {
                var metersDisplayTemplateFunctions = new FunctionGroup(functionGroupId.ToFunctionGroupId("GlobalStripFunctions"));

                globalMeterDisplayFunctions.AddFunctionGroup(metersDisplayTemplateFunctions);

                // Every strip points at the same Vca 0,0 link mode function, while the select
                // switch below uses the strip's own index: strip 3 gets SelectSwitch at Path 3.
                metersDisplayTemplateFunctions.AddFunction("PathLink.Mode",
                    AssignerRegularity.Vca, 0, 0,
                    functionLocation: AssignerFunctionLocation.VcaBackplane);

                metersDisplayTemplateFunctions.AddFunction("MetersDisplayFunctions.SelectSwitch",
                    AssignerRegularity.Path, functionGroupId.Regular, 0);
            }

            var globalMasterFunctions = new FunctionGroup("GlobalMasterFunctions", AssignerRegularity.Global, 0, 0);
            globalMeterDisplayFunctions.AddFunctionGroup(globalMasterFunctions);
            // Two placeholders match the master's LinkMode and SelectSwitch controls, which get no
            // function here.
            globalMasterFunctions.AddFunction(NoFunctionId);
            globalMasterFunctions.AddFunction(NoFunctionId);
        }

        private void BuildMetersDisplayFunctions()
        {
            // Flattens the default specifiers of every path regularity into one sequence, and each
            // specifier yields one MetersDisplayFunctions group.
            foreach (var functionGroupId in PathRegularityConfig.AllPathRegularities.SelectMany(q => GetFunctionGroupSpecifiers(q)))
            {
                // ledOn is true for any regularity that is not VCA, but only the no-meter branch
                // reads it.
                BuildMetersDisplayFunctionGroup(functionGroupId.ToFunctionGroupId("MetersDisplayFunctions"), PathRegularityConfig.HasMeter(functionGroupId.Regularity, true), !PathRegularityConfig.IsVca(functionGroupId.Regularity));
            }

            // With neither meter nor LED, this group gets NoFunction, LedOff, MeterExpanded,
            // NoFunction, MeterExpanded.
            BuildMetersDisplayFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.PflMain, 0, 0), hasMeter: false, ledOn: false);
        }

        private void BuildMetersDisplayFunctionGroup(FunctionGroupId functionGroupId, bool hasMeter, bool ledOn)
        {
            var metersDisplayFunctions = new FunctionGroup(functionGroupId);

            // Both branches add five entries, and the third and fifth are MeterExpanded at PflMain
            // 0,0 in each, so only slots one, two and four differ.
            if (hasMeter)
            {
                metersDisplayFunctions.AddFunction("Meter", functionLocation: AssignerFunctionLocation.PathProcessing);
                metersDisplayFunctions.AddFunction(LedOnId);
                metersDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.PflMain, 0, 0, functionLocation: AssignerFunctionLocation.VcaBackplane);
                metersDisplayFunctions.AddFunction("IsMasterSelectedPath", functionLocation: AssignerFunctionLocation.VcaBackplane);
                metersDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.PflMain, 0, 0, functionLocation: AssignerFunctionLocation.VcaBackplane);
            }
            else
            {
                metersDisplayFunctions.AddFunction(NoFunctionId);
                // A VCA regularity for which HasMeter returns false gets LedOff here, while a
                // non-VCA one without a meter gets LedOn.
                metersDisplayFunctions.AddFunction(ledOn ? LedOnId : LedOffId);
                metersDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.PflMain, 0, 0, functionLocation: AssignerFunctionLocation.VcaBackplane);
                metersDisplayFunctions.AddFunction(NoFunctionId);
                metersDisplayFunctions.AddFunction("MeterExpanded", AssignerRegularity.PflMain, 0, 0, functionLocation: AssignerFunctionLocation.VcaBackplane);
            }
        }

        private void BuildMasterMeterDisplayFunctions()
        {
            var masterMeterDisplayFunctions = new FunctionGroup("MasterMeterDisplayFunctions", AssignerRegularity.Global, 0, 0);

            // The master meter function is built as an object, and only its Id goes into the
            // group.
            var masterMeterProcess = new MasterMeterDisplayFunction("MasterMeter.MasterFaderPath", AssignerRegularity.PflMain, 0, 0, "MasterFaderPath");

            masterMeterDisplayFunctions.AddFunction(
                    masterMeterProcess.Id);

            // The resulting slots are the master meter, LED on, LED off, master fader path select,
            // then a placeholder.
            masterMeterDisplayFunctions.AddFunction(LedOnId);
            masterMeterDisplayFunctions.AddFunction(LedOffId);

            masterMeterDisplayFunctions.AddFunction(new SelectMasterFaderPathFunction("SelectMasterFaderPath", AssignerRegularity.Global, 0, 0).Id);
            masterMeterDisplayFunctions.AddFunction(NoFunctionId);
        }
    }
}
