/*
 * Declares the meter display's assigner groups on a ServerDesigner. BuildControlGroups and
 * BuildFunctionGroups each build the meter groups first, then the master group, then the focus
 * group. Every control group gets the same five symbol names under its own prefix, and every
 * function group gets five entries. Meter function groups are derived from the control groups
 * found for each regularity in RegistryManagerServerLayout.AllocateView, with the entry layout
 * chosen per group, and one global blank group is added after them. The names and ids used here
 * are the ones RegistryStreamServerLayout pairs up once the window first renders.
 */
#region using

using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIConfig;
#endregion

namespace MetersDisplay
{
    internal class MeterGroupDesigner: ServerDesigner
    {

        protected override void BuildControlGroups()
        {
            BuildMeterControlGroups();
            BuildMasterMeterControlGroup();
            BuildFocusMeterControlGroup();
        }

        protected override void BuildFunctionGroups()
        {
            BuildMeterFunctionGroups();
            BuildMasterMeterFunctionGroup();
            BuildFocusMeterFunctionGroup();
        }

        private void BuildMeterControlGroups()
        {
            // Indices run from 1 to 12 inclusive, giving twelve groups. This matches the 1 to 12
            // range the window passes to DriveTree for MetersDisplayControls.
            for (int meterIndex = 1; meterIndex <= 12; meterIndex++)
            {
                // Each group is a local that is discarded once its five symbols are inserted.
                // Every symbol goes to the Primary location, with the three middle arguments null.
                ServerLayout controlGroup = new ServerLayout("MetersDisplayControls", AssignerRegularity.Meter, meterIndex, 0);
                controlGroup.InsertSymbol("MetersDisplay.SignalMeter", null, null, null,
                                          AssignerControlLocation.Primary);
                controlGroup.InsertSymbol("MetersDisplay.MeterVisibility", null, null, null,
                                          AssignerControlLocation.Primary);
                controlGroup.InsertSymbol("MetersDisplay.MeterAutoExpand", null, null, null,
                                          AssignerControlLocation.Primary);
                controlGroup.InsertSymbol("MetersDisplay.ChannelBarSelect", null, null, null,
                                          AssignerControlLocation.Primary);
                controlGroup.InsertSymbol("MetersDisplay.ToggleExpansion", null, null, null,
                                          AssignerControlLocation.Primary);
            }
        }

        private void BuildMasterMeterControlGroup()
        {
            // Unlike the per-meter groups, this group uses Credential regularity with index 0. Its
            // name, regularity and index match the ControlGroupId that the window pairs with
            // MasterMeterDisplayFunctions.
            ServerLayout controlGroup = new ServerLayout("MasterMeterDisplayControls", AssignerRegularity.Credential, 0, 0);
            controlGroup.InsertSymbol("MasterMeterDisplay.SignalMeter", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("MasterMeterDisplay.MeterVisibility", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("MasterMeterDisplay.MeterAutoExpand", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("MasterMeterDisplay.ChannelBarSelect", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("MasterMeterDisplay.ToggleExpansion", null, null, null,
                                      AssignerControlLocation.Primary);
        }

        private void BuildFocusMeterControlGroup()
        {
            // Holds the same five symbols as the master group, under the FocusMeterDisplay prefix.
            ServerLayout controlGroup = new ServerLayout("FocusMeterDisplayControls", AssignerRegularity.Credential, 0, 0);
            controlGroup.InsertSymbol("FocusMeterDisplay.SignalMeter", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("FocusMeterDisplay.MeterVisibility", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("FocusMeterDisplay.MeterAutoExpand", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("FocusMeterDisplay.ChannelBarSelect", null, null, null,
                                      AssignerControlLocation.Primary);
            controlGroup.InsertSymbol("FocusMeterDisplay.ToggleExpansion", null, null, null,
                                      AssignerControlLocation.Primary);
        }

        private void BuildMeterFunctionGroups()
        {
            // The query flattens two levels: for each regularity in AllocateView, it takes every
            // AspectSite that GetControlGroups returns. One function group is built per control
            // group found; for example, two regularities with three control groups each yield six
            // function groups.
            foreach (AspectSite controlGroupReference in from MetersLocation in RegistryManagerServerLayout.AllocateView
                                                         from controlGroupReference
                                                             in GetControlGroups(MetersLocation)
                                                         select controlGroupReference)
            {
                // The id is derived from the control group reference using the
                // MetersDisplayFunctions name. CheckComponent on the reference's regularity picks
                // which entry layout the group gets.
                BuildMeterFunctionGroup(controlGroupReference.DeployIcon("MetersDisplayFunctions"),
                                   RegistryManagerServerLayout.CheckComponent(controlGroupReference.Regularity));
            }

            // Built after the loop, with isComponent always false. Its id is the one the window
            // hands to DriveTree alongside the meter range.
            BuildMeterFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Global, 0, 0), false);
        }

        /// <summary>
        /// When isComponent is true, the Meter entry goes in LocalSessionPreferences and
        /// IsMasterSelectedPath is added. When false, only inherited members and MeterExpanded are
        /// used. In both branches MeterExpanded sits third and fifth, as Global index 0 in
        /// Tertiary.
        /// </summary>
        private void BuildMeterFunctionGroup(FunctionGroupId functionGroupId, bool isComponent)
        {
            PartitionEventArgs functionGroup = new PartitionEventArgs(functionGroupId);
            if (isComponent)
            {
                functionGroup.NavigateStream("Meter", null, null, null,
                                   AssignerFunctionLocation.LocalSessionPreferences);
                functionGroup.NavigateStream(firstName);
                functionGroup.NavigateStream("MeterExpanded", AssignerRegularity.Global, 0, 0,
                                   AssignerFunctionLocation.Tertiary);
                functionGroup.NavigateStream("IsMasterSelectedPath", null, null, null,
                                   AssignerFunctionLocation.Tertiary);
                functionGroup.NavigateStream("MeterExpanded", AssignerRegularity.Global, 0, 0,
                                   AssignerFunctionLocation.Tertiary);
            }
            else
            {
                functionGroup.NavigateStream(wrapperDisposed);
                functionGroup.NavigateStream(filterInitialized);
                functionGroup.NavigateStream("MeterExpanded", AssignerRegularity.Global, 0, 0,
                                   AssignerFunctionLocation.Tertiary);
                functionGroup.NavigateStream(wrapperDisposed);
                functionGroup.NavigateStream("MeterExpanded", AssignerRegularity.Global, 0, 0,
                                   AssignerFunctionLocation.Tertiary);
            }
        }

        private void BuildMasterMeterFunctionGroup()
        {
            // Its name, regularity and index match the FunctionGroupId that the window pairs with
            // the master control group.
            PartitionEventArgs functionGroup = new PartitionEventArgs("MasterMeterDisplayFunctions",
                AssignerRegularity.Credential, 0, 0);
            // The SelectionEditor and SolutionHelper objects are used here only for their Id.
            // Entries are added in the order: path, firstName, filterInitialized, select,
            // wrapperDisposed.
            functionGroup.NavigateStream(new SelectionEditor(
                "MasterMeter.MasterFaderPath", AssignerRegularity.Global, 0, 0, "MasterFaderPath").Id);
            functionGroup.NavigateStream(firstName);
            functionGroup.NavigateStream(filterInitialized);
            functionGroup.NavigateStream(new SolutionHelper(
                "SelectMasterFaderPath", AssignerRegularity.Credential, 0, 0).Id);
            functionGroup.NavigateStream(wrapperDisposed);
        }

        private void BuildFocusMeterFunctionGroup()
        {
            PartitionEventArgs functionGroup = new PartitionEventArgs("FocusMeterDisplayFunctions",
                AssignerRegularity.Credential, 0, 0);
            // Mirrors the master group, with DriveSet and ToolbarTree supplying the FocusFaderPath
            // and SelectFocusFaderPath ids.
            functionGroup.NavigateStream(new DriveSet(
                "MasterMeter.FocusFaderPath", AssignerRegularity.Global, 0, 0, "FocusFaderPath").Id);
            functionGroup.NavigateStream(firstName);
            functionGroup.NavigateStream(filterInitialized);
            functionGroup.NavigateStream(new ToolbarTree(
                "SelectFocusFaderPath", AssignerRegularity.Credential, 0, 0).Id);
            functionGroup.NavigateStream(wrapperDisposed);
        }

        /// <summary>
        /// Only the regularity varies; every other argument to DetachWindow is null or 0.
        /// </summary>
        private static IEnumerable<AspectSite> GetControlGroups(AssignerRegularity regularity)
        {
            return AssignerGroups.ServerDesigner.DetachWindow(regularity, null, null, 0, null);
        }
    }
}
