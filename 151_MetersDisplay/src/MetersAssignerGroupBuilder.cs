/*
 * Defines the control groups and function groups for three kinds of meter display: twelve user
 * meter slots, one master meter and one focus meter. Each of the two SelectionQueue overrides
 * calls three private builders in the same user, master, focus order. Every control group calls
 * Exit with the same five operation names (SignalMeter, MeterVisibility, MeterAutoExpand,
 * ChannelBarSelect, ToggleExpansion) under its own prefix. Function groups are ComponentSets
 * filled through ReplacePage; user function groups are derived from the registered contexts, and a
 * blank instance group is added after them.
 */
using PRIRORA.NetworkTypes;
using GraphicsAssigner;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIConfig;
using AssignerGroups;

namespace MetersDisplay
{
    /// <summary>
    /// Created and used by ComponentToken.LoadMenuItem; the group content comes from the two
    /// protected overrides.
    /// </summary>
    class MetersAssignerGroupBuilder : SelectionQueue
    {
        #region Construction
        public MetersAssignerGroupBuilder() {
        }
        #endregion

        #region Group Building
        /// <summary>
        /// Group names here must stay in step with the names Pane.MakeInitialAssignments passes for
        /// the user and master groups.
        /// </summary>
        protected override void BuildControlGroups() {
            BuildUserMeterControls();
            BuildMasterMeterControls();
            BuildFocusMeterControls();
        }

        /// <summary>
        /// Same user, master, focus order as BuildControlGroups, so each control group has a
        /// function group of the matching name.
        /// </summary>
        protected override void BuildFunctionGroups() {
            BuildUserMeterFunctions();
            BuildMasterMeterFunctions();
            BuildFocusMeterFunctions();
        }

        private void BuildUserMeterControls() {
            //User Meters
            for (int i = 1; i <= 12; ++i) {
                var userBehaviour = new PaneSite("MetersDisplayControls", AssignerRegularity.User, i, 0);
                userBehaviour.Exit("MetersDisplay.SignalMeter");
                userBehaviour.Exit("MetersDisplay.MeterVisibility");
                userBehaviour.Exit("MetersDisplay.MeterAutoExpand");
                userBehaviour.Exit("MetersDisplay.ChannelBarSelect");
                userBehaviour.Exit("MetersDisplay.ToggleExpansion");
            }
        }

        private void BuildMasterMeterControls() {
            //Master Meters
            var programBehaviour = new PaneSite("MasterMeterDisplayControls", AssignerRegularity.Server);
            programBehaviour.Exit("MasterMeterDisplay.SignalMeter");
            programBehaviour.Exit("MasterMeterDisplay.MeterVisibility");
            programBehaviour.Exit("MasterMeterDisplay.MeterAutoExpand");
            programBehaviour.Exit("MasterMeterDisplay.ChannelBarSelect");
            programBehaviour.Exit("MasterMeterDisplay.ToggleExpansion");
        }

        private void BuildFocusMeterControls() {
            //Focus Meter
            var serverBehaviour = new PaneSite("FocusMeterDisplayControls", AssignerRegularity.Server);
            serverBehaviour.Exit("FocusMeterDisplay.SignalMeter");
            serverBehaviour.Exit("FocusMeterDisplay.MeterVisibility");
            serverBehaviour.Exit("FocusMeterDisplay.MeterAutoExpand");
            serverBehaviour.Exit("FocusMeterDisplay.ChannelBarSelect");
            serverBehaviour.Exit("FocusMeterDisplay.ToggleExpansion");
        }
        #endregion

        #region Function Building
        private void BuildUserMeterFunctions()
        {
            // For standard users, define standard presets.
            foreach (var regularity in DirectoryProviderPaneSite.RegisterContext.SelectMany(GetUserMeterGroups))
            {
                // SearchServer supplies the function group id for each group, and CloseMethod on
                // its Regularity chooses between the instance and non-instance page layouts.
                BuildMeterFunctionGroup(regularity.SearchServer("MetersDisplayFunctions"), DirectoryProviderPaneSite.CloseMethod(regularity.Regularity));
            }
            // Ensure user instance functions always have a blank preset
            BuildMeterFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.Instance), false);
        }

        /// <summary>
        /// Creates one ComponentSet for the id and adds five pages; the instance layout names Meter
        /// at Definition location and IsMasterSelectedPath locally, while the non-instance layout
        /// uses the shared childHandler and idInstance pages.
        /// </summary>
        private void BuildMeterFunctionGroup(FunctionGroupId controlFormId, bool isInstance)
        {
            var component = new ComponentSet(controlFormId);
            if (isInstance)
            {
                // Named pages pass only instanceAssignment by name, leaving the other ReplacePage
                // parameters at their defaults.
                component.ReplacePage("Meter", instanceAssignment: AssignerFunctionLocation.Definition);
                component.ReplacePage(sessionPosition);
                component.ReplacePage("MeterExpanded", AssignerRegularity.Instance, 0, 0, AssignerFunctionLocation.Local);
                component.ReplacePage("IsMasterSelectedPath", instanceAssignment: AssignerFunctionLocation.Local);
                component.ReplacePage("MeterExpanded", AssignerRegularity.Instance, 0, 0, AssignerFunctionLocation.Local);
            }
            else
            {
                component.ReplacePage(childHandler);
                component.ReplacePage(idInstance);
                component.ReplacePage("MeterExpanded", AssignerRegularity.Instance, 0, 0, AssignerFunctionLocation.Local);
                component.ReplacePage(childHandler);
                component.ReplacePage("MeterExpanded", AssignerRegularity.Instance, 0, 0, AssignerFunctionLocation.Local);
            }
        }

        /// <summary>
        /// Mixes Instance-level and Server-level pages in one Server-regularity set: the master
        /// fader path at Instance level, the select command at Server level, plus the shared pages.
        /// </summary>
        private void BuildMasterMeterFunctions()
        {
            // Master fader functions
            var component = new ComponentSet("MasterMeterDisplayFunctions", AssignerRegularity.Server);
            // The PluginEditor is created only to obtain its Id; the page is added by that id.
            component.ReplacePage(new PluginEditor("MasterMeter.MasterFaderPath", AssignerRegularity.Instance, 0, 0, "MasterFaderPath").Id);
            component.ReplacePage(sessionPosition);
            component.ReplacePage(idInstance);
            component.ReplacePage(new MenuItemConverter("SelectMasterFaderPath", AssignerRegularity.Server).Id);
            component.ReplacePage(childHandler);
        }

        private void BuildFocusMeterFunctions()
        {
            // Focus fader functions
            var component = new ComponentSet("FocusMeterDisplayFunctions", AssignerRegularity.Server);
            // Follows BuildMasterMeterFunctions step for step, with the focus fader path and the
            // SelectFocusFaderPath command in place of the master ones.
            component.ReplacePage(new DockingPaneManager("MasterMeter.FocusFaderPath", AssignerRegularity.Instance, 0, 0, "FocusFaderPath").Id);
            component.ReplacePage(sessionPosition);
            component.ReplacePage(idInstance);
            component.ReplacePage(new ViewManager("SelectFocusFaderPath", AssignerRegularity.Server).Id);
            component.ReplacePage(childHandler);
        }

        /// <summary>
        /// Static so it can be passed to SelectMany as a method group; it forwards the regularity
        /// to the static ReplacePage overload with null, null and 0 for the other arguments.
        /// </summary>
        private static IEnumerable<EmulatorDesigner> GetUserMeterGroups(AssignerRegularity regularity)
        {
            return ReplacePage(regularity, null, null, 0);
        }
        #endregion
    }
}
