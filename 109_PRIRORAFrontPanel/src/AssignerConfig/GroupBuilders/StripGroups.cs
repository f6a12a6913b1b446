using System.ComponentModel.Composition;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Functions.Done;
using PRIRORA.AssignerLib.Functions.Done.GainFader;
using PRIRORA.AssignerLib.Functions.Done.RoutingPoint;
using PRIRORA.AssignerLib.Functions.ToDo.Controllers;
using PRIRORA.FrontPanel.Effects.ViewModels;
using PRIRORA.FrontPanel.Effects.ViewModels.InitialisationData;
using PRIRORA.FrontPanel.Effects.ViewModels.Live;
using PRIRORA.FrontPanel.Matrix.ViewModels.IdentifierConstants;
using PRIRORA.FrontPanel.Matrix.ViewModels.InitialisationData;
using PRIRORA.FrontPanel.Matrix.ViewModels.Live;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.Core.Constants;
using PRIRORA.FrontPanel.Shared.Dynamics.Equalisation;
using PRIRORA.FrontPanel.Shared.Dynamics.InitialisationData;
using PRIRORA.FrontPanel.Shared.Dynamics.Live;
using PRIRORA.FrontPanel.Shared.Fader;
using PRIRORA.FrontPanel.Shared.Fader.Sends;
using PRIRORA.FrontPanel.Shared.Identifier;
using PRIRORA.FrontPanel.Shared.Itemising;
using PRIRORA.FrontPanel.Shared.Metering.Live.Channel;
using PRIRORA.FrontPanel.Shared.Metering.Live.MasterSection;
using PRIRORA.FrontPanel.Shared.Metering.Pickoffs.Live;
using PRIRORA.FrontPanel.Shared.Routing;
using PRIRORA.FrontPanel.Shared.Routing.GroupBuilders;
using PRIRORA.FrontPanel.Shared.Routing.LeftHandDisplay;
using PRIRORA.FrontPanel.Shared.Routing.ViewModel;
using PRIRORA.FrontPanel.Shared.Strip;
using PRIRORA.FrontPanel.Shared.Strip.Live;
using PRIRORA.FrontPanel.Shared.Utils;
using PRIRORA.FrontPanel.ViewModels.Common.Live;
using PRIRORA.GenericLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.Utils.Xml.Serialisation;
using MelleNor.ViewModels.InitialisationData;
using MelleNor.ViewModels.Live;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal sealed partial class StripGroups : GroupBuilder
    {
        private FunctionGroup m_blankAssignedItemsFunctionGroup;
        private OrSwitchFunction m_selectFunctionPanelInsertRoutesFunction;
        private StripInsertRoutesViewConfiguration m_stripInsertRoutesViewConfiguration;

        /// <summary>
        /// Fixed counts per strip: eight buses, eight VCAs and ten mute groups.
        /// </summary>
        private const int NumBusInStrip = 8;
        private const int NumVcasInStrip = 8;
        private const int NumMuteGroupsInStrip = 10;
        
        public StripGroups()
        {
        }

        protected override void BuildControlGroups()
        {
            // Global strip control groups are built before the per-strip groups.
            BuildGlobalStripControlGroups();
            BuildStripControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            // Global strip function groups are built before the per-strip groups, following the
            // same order as the control groups.
            BuildGlobalStripFunctionGroups();
            BuildStripFunctionGroups();
        }

        protected override void BuildHelperFunctions()
        {
            // Base helper functions are built before the routing view helpers added here.
            base.BuildHelperFunctions();

            StripInputOutputRoutesViewConfiguration ioroutesViewConfiguration =
                new StripInputOutputRoutesViewConfiguration();
            ioroutesViewConfiguration.BuildRoutingDisplayHelperFunctions();
            
            // Kept in a field, unlike the input/output configuration, because the switch below
            // reads its selection function ids.
            m_stripInsertRoutesViewConfiguration = new StripInsertRoutesViewConfiguration();
            m_stripInsertRoutesViewConfiguration.BuildRoutingDisplayHelperFunctions();
            // The switch's inputs are the insert view's routing-point selection function ids, so
            // the insert view configuration must be built first; any one selected input brings up
            // the insert routing view in the Routes region.
            m_selectFunctionPanelInsertRoutesFunction =
                new OrSwitchFunction("SelectFunctionPanelInsertRoutes", AssignerRegularity.Imperative,
                    0, 0, new[] {AssignerRegions.Routes},
                    m_stripInsertRoutesViewConfiguration.RoutingPointSelectionFunctionIds,
                    OrSwitchFunction.SwitchInputBehaviour.AllowMultipleUp,
                    LedColourType.off, false, false, null, null);
        }
    }
}
