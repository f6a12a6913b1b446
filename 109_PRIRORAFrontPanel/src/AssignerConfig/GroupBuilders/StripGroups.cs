/*
 * Builds the assigner control groups and function groups for mixer strips, in each case running a
 * global-strip pass before a per-strip pass. BuildHelperFunctions first runs the base helpers. It
 * then builds routing-display helpers for an input/output routes configuration and an insert
 * routes configuration, and wires the insert configuration's routing-point selection function ids
 * into a single per-console OR switch. Both the insert configuration and that switch stay null
 * until BuildHelperFunctions runs.
 */
using System.ComponentModel.Composition;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.Core.Constants;
using PRIRORA.FrontPanel.Shared.Routing;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal sealed partial class StripGroups : GroupBuilder
    {
        private FunctionGroup m_blankAssignedItemsFunctionGroup;
        /// <summary>
        /// Per-console OR switch over the insert-route selection functions, limited to the Routes
        /// region.
        /// </summary>
        private OrSwitchFunction m_selectFunctionPanelInsertRoutesFunction;
        private StripInsertRoutesViewConfiguration m_stripInsertRoutesViewConfiguration;

        private const int NumBusInStrip = 8;
        private const int NumVcasInStrip = 8;
        private const int NumMuteGroupsInStrip = 10;
        
        public StripGroups()
        {
        }

        protected override void BuildControlGroups()
        {
            BuildGlobalStripControlGroups();
            BuildStripControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildGlobalStripFunctionGroups();
            BuildStripFunctionGroups();
        }

        protected override void BuildHelperFunctions()
        {
            base.BuildHelperFunctions();

            // Only the helper functions it builds are needed, so this configuration is not kept
            // after the call.
            StripInputOutputRoutesViewConfiguration ioroutesViewConfiguration =
                new StripInputOutputRoutesViewConfiguration();
            ioroutesViewConfiguration.BuildRoutingDisplayHelperFunctions();
            
            m_stripInsertRoutesViewConfiguration = new StripInsertRoutesViewConfiguration();
            m_stripInsertRoutesViewConfiguration.BuildRoutingDisplayHelperFunctions();
            // The switch's inputs come from the insert configuration's selection function ids,
            // which are read only after that configuration has built its helper functions.
            m_selectFunctionPanelInsertRoutesFunction =
                new OrSwitchFunction("SelectFunctionPanelInsertRoutes", AssignerRegularity.PerConsole,
                    0, 0, new[] {AssignerRegions.Routes},
                    m_stripInsertRoutesViewConfiguration.RoutingPointSelectionFunctionIds,
                    OrSwitchFunction.SwitchInputBehaviour.InputToAllFunctions,
                    LedColourType.NotSet, false, false, null, null);
        }
    }
}
