/*
 * Defines the assigner control and function groups for the meters display, the master meter and
 * the focus meter; each override calls its three builders in that order. The control groups are
 * twelve dynamic MetersDisplayControls instances indexed 1 to 12, plus one static master group and
 * one static focus group. Each control group holds the same five on-screen control names under its
 * own prefix. The function groups are dynamic meters display functions derived from
 * ImageEditorStubLoader.ToggleBitmap, a blank meters display function, and static master and focus
 * functions. App sets up this provider through AssignerGroupService before creating MainWindow,
 * which later names these groups.
 */
using System.Collections.Generic;
using System.Linq;
using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace MetersDisplay
{
    class MetersAssignerGroupProvider : AspectProvider
    {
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
            // Inclusive bounds give twelve instances with indices 1 to 12, each with the same five
            // controls in the same order; MainWindow passes the same 1 and 12.
            for (int i = 1; i <= 12; ++i)
            {
                var controlsDynamic = new RegistryTree("MetersDisplayControls", AssignerRegularity.Dynamic, i);

                controlsDynamic.CheckMenuItem("MetersDisplay.SignalMeter", location: AssignerControlLocation.OnScreen);
                controlsDynamic.CheckMenuItem("MetersDisplay.MeterVisibility", location: AssignerControlLocation.OnScreen);
                controlsDynamic.CheckMenuItem("MetersDisplay.MeterAutoExpand", location: AssignerControlLocation.OnScreen);
                controlsDynamic.CheckMenuItem("MetersDisplay.ChannelBarSelect", location: AssignerControlLocation.OnScreen);
                controlsDynamic.CheckMenuItem("MetersDisplay.ToggleExpansion", location: AssignerControlLocation.OnScreen);
            }
        }

        private void BuildMasterMeterDisplayControls()
        {
            var controlsStatic = new RegistryTree("MasterMeterDisplayControls", AssignerRegularity.Static);

            controlsStatic.CheckMenuItem("MasterMeterDisplay.SignalMeter", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("MasterMeterDisplay.MeterVisibility", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("MasterMeterDisplay.MeterAutoExpand", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("MasterMeterDisplay.ChannelBarSelect", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("MasterMeterDisplay.ToggleExpansion", location: AssignerControlLocation.OnScreen);
        }

        private void BuildFocusMeterDisplayControls()
        {
            var controlsStatic = new RegistryTree("FocusMeterDisplayControls", AssignerRegularity.Static);

            controlsStatic.CheckMenuItem("FocusMeterDisplay.SignalMeter", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("FocusMeterDisplay.MeterVisibility", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("FocusMeterDisplay.MeterAutoExpand", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("FocusMeterDisplay.ChannelBarSelect", location: AssignerControlLocation.OnScreen);
            controlsStatic.CheckMenuItem("FocusMeterDisplay.ToggleExpansion", location: AssignerControlLocation.OnScreen);
        }

        private void BuildMetersDisplayFunctions()
        {
            var regularities = ImageEditorStubLoader.ToggleBitmap;
            // SelectMany runs GetFunctionGroups once per regularity and flattens the results; the
            // loop enumerates it once, and an empty ToggleBitmap leaves only the blank function.
            var dynamicFunctions = regularities.SelectMany(GetFunctionGroups);
            foreach (var function in dynamicFunctions)
            {
                // Each group gets the MetersDisplayFunctions name through JoinAspect, and
                // SortWindow of its regularity decides whether it receives the meter entries.
                BuildMetersDisplayFunction(function.JoinAspect("MetersDisplayFunctions"), ImageEditorStubLoader.SortWindow(function.Regularity));
            }
            // Built last and without meter entries; MainWindow passes this same blank id when
            // creating the dynamic meters display groups.
            BuildMetersDisplayFunction(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Blank), false);
        }

        private void BuildMetersDisplayFunction(FunctionGroupId functionGroupId, bool hasMeter)
        {
            var function = new MenuStream(functionGroupId);
            // Both branches add five entries, with MeterExpanded added twice, in third and fifth
            // place, so only the other three entries differ between the layouts.
            if (hasMeter)
            {
                function.FindMenu("Meter", location: AssignerFunctionLocation.OnMeter);
                function.FindMenu(userDataID);
                function.FindMenu("MeterExpanded", AssignerRegularity.Blank, 0, 0, AssignerFunctionLocation.OnLogic);
                function.FindMenu("IsMasterSelectedPath", location: AssignerFunctionLocation.OnLogic);
                function.FindMenu("MeterExpanded", AssignerRegularity.Blank, 0, 0, AssignerFunctionLocation.OnLogic);
            }
            else
            {
                // Without a meter, childUrl fills both the first and fourth places and categoryID
                // the second.
                function.FindMenu(childUrl);
                function.FindMenu(categoryID);
                function.FindMenu("MeterExpanded", AssignerRegularity.Blank, 0, 0, AssignerFunctionLocation.OnLogic);
                function.FindMenu(childUrl);
                function.FindMenu("MeterExpanded", AssignerRegularity.Blank, 0, 0, AssignerFunctionLocation.OnLogic);
            }
        }

        private void BuildMasterMeterDisplayFunctions()
        {
            // Five entries: a master fader path entry, userDataID, categoryID, a select entry and
            // childUrl; the two registry objects are created only to take their Id.
            var function = new MenuStream("MasterMeterDisplayFunctions", AssignerRegularity.Static);
            function.FindMenu(new ProjectContextRegistryTree("MasterMeter.MasterFaderPath", AssignerRegularity.Blank, 0, 0, "MasterFaderPath").Id);
            function.FindMenu(userDataID);
            function.FindMenu(categoryID);
            function.FindMenu(new DialogScopeRegistryTree("SelectMasterFaderPath", AssignerRegularity.Static, 0, 0).Id);
            function.FindMenu(childUrl);
        }

        private void BuildFocusMeterDisplayFunctions()
        {
            // Mirrors the master meter functions with focus fader names, in the same five-entry
            // order.
            var nodeStream = new MenuStream("FocusMeterDisplayFunctions", AssignerRegularity.Static);
            nodeStream.FindMenu(new VectorSetRegistryTree("MasterMeter.FocusFaderPath", AssignerRegularity.Blank, 0, 0, "FocusFaderPath").Id);
            nodeStream.FindMenu(userDataID);
            nodeStream.FindMenu(categoryID);
            nodeStream.FindMenu(new ConditionHelperRegistryTree("SelectFocusFaderPath", AssignerRegularity.Static, 0, 0).Id);
            nodeStream.FindMenu(childUrl);
        }

        private static IEnumerable<ConnectionTable> GetFunctionGroups(AssignerRegularity regularity)
        {
            // Forwards the regularity to InsertConfig with null, null and 0 for the remaining
            // arguments.
            return InsertConfig(regularity, null, null, 0);
        }
    }
}
