using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.FrontPanel.Shared;
using System.Linq;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// A <see cref="GroupBuilder"/> implementation that manages the control and function groups for assigners that control bays.
    /// </summary>
    internal partial class BayGroups : GroupBuilder
    {
        /// <summary>
        /// The number of normal EQ bands.
        /// </summary>
        const int NumNormalEQBands = 4;
        static readonly Dictionary<int, FunctionPanelLabelAdaptor> s_bayLabelDetailFunctionPanelLabelAdaptors = new Dictionary<int, FunctionPanelLabelAdaptor>();
        private readonly Dictionary<AssignerRegularity, PagingFunction> m_pagingFunctions = new Dictionary<AssignerRegularity, PagingFunction>();
        private readonly Dictionary<AssignerRegularity, BusPagesFunction> m_busPagesFunctions = new Dictionary<AssignerRegularity, BusPagesFunction>();

        /// <summary>
        /// The number of mute groups shown on the mute group VCA display.
        /// </summary>
        const int NumMuteGroupsInMgVcaDisplay = 10;

        /// <summary>
        /// The number of VCAs shown on the mute group VCA display.
        /// </summary>
        const int NumVcasInMgVcaDisplay = 36;

        /// <summary>
        /// Page sizes are counts of bus controls per page. The full and dry variants of one bus
        /// kind differ: 36 against 12.
        /// </summary>
        static readonly int s_fullStemMasterBusPageSize = 36;
        static readonly int s_auxBusPageSize = 48;
        static readonly int s_fullVcaBusPageSize = 36; 
        static readonly int s_dryStemMasterBusPageSize = 12; 

        /// <summary>
        /// Bus types that can take routes, in the order later code will see them when it iterates.
        /// </summary>
        static readonly AssignerRegularity[] s_routeableBusRegularities = {
            AssignerRegularity.PerAux,
            AssignerRegularity.PerStem,
            AssignerRegularity.PerMaster,
            AssignerRegularity.PerDryAux,
            AssignerRegularity.PerDryStem,
            AssignerRegularity.PerDryMaster
        };

        /// <summary>
        /// AuxBusReturn can take routes but has no page of its own. Its control count in
        /// s_numBusControls is the aux page size, 48, the same as AuxBus.
        /// </summary>
        static readonly HashSet<AssignerRegularity> s_routeableBusRegularitiesWithoutDedicatedPage = new HashSet<AssignerRegularity>(){
            AssignerRegularity.PerDryAux
        };

        /// <summary>
        /// GroupVCABus can be selected but never takes routes. It appears only in the union below.
        /// </summary>
        static readonly AssignerRegularity[] s_nonRoutableBusRegularities = {
            AssignerRegularity.PerVca
        };

        /// <summary>
        /// Union keeps first-seen order and drops duplicates, so this holds the six routeable types
        /// followed by GroupVCABus, seven entries in all.
        /// </summary>
        static readonly AssignerRegularity[] s_allSelectableBusRegularities = s_routeableBusRegularities.Union(s_nonRoutableBusRegularities).ToArray();

        /// <summary>
        /// Number of bus controls for each bus type. Every type in s_allSelectableBusRegularities
        /// has a key here, so an indexer lookup for any selectable type finds a value. FullVCABus
        /// and DryVCABus take the stem master sizes, 36 and 12. GroupVCABus takes the full VCA
        /// size, which is also 36.
        /// </summary>
        static readonly Dictionary<AssignerRegularity, int> s_numBusControls = new Dictionary<AssignerRegularity, int> {
            { AssignerRegularity.PerAux, s_auxBusPageSize },
            { AssignerRegularity.PerDryAux, s_auxBusPageSize },
            { AssignerRegularity.PerStem, s_fullStemMasterBusPageSize },
            { AssignerRegularity.PerDryStem, s_dryStemMasterBusPageSize },
            { AssignerRegularity.PerMaster, s_fullStemMasterBusPageSize},
            { AssignerRegularity.PerDryMaster, s_dryStemMasterBusPageSize},
            { AssignerRegularity.PerVca, s_fullVcaBusPageSize}
        };

        static FunctionGroup s_blankFullEQFunctionGroup;

        static FunctionGroup s_blankDynamicsSetupFunctionGroup;

        static FunctionGroup s_blankInsertMetersFunctionGroup;

        FunctionId m_bayBusLockFunctionId;

        FunctionId m_zeroFunctionId;

        /// <summary>
        /// Builds the control group structures required for <see cref="PRIRORA.NetworkTypes.AssignerRegularity.BayChannel"/>s.
        /// </summary>
        protected override void BuildControlGroups()
        {
            // Global groups are built first, then the label groups, then the per-path groups.
            BuildGlobalControlGroups();
            BuildGlobalBayLabelControlGroups();
            BuildPathControlGroups();
        }

        /// <summary>
        /// Builds the function group structures required for <see cref="PRIRORA.NetworkTypes.AssignerRegularity.BayChannel"/>s.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildGlobalFunctionGroups();
            BuildPathFunctionGroups();
        }

        /// <summary>
        /// Builds the helper function structures required for <see cref="PRIRORA.NetworkTypes.AssignerRegularity.BayChannel"/>s.
        /// </summary>
        protected override void BuildHelperFunctions()
        {
            // The four helper builders run in this fixed order on every build.
            BuildBusPagingFunctions();
            BuildBusPagesFunctions();
            BuildControlHelperFunctions();
            BuildMiscHelperFunctions();
        }

        /// <summary>
        /// Builds the selection function structures required for <see cref="PRIRORA.NetworkTypes.AssignerRegularity.BayChannel"/>s.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            BuildPathSelectionFunctions();
        }

        static FunctionGroup s_blankBusDetailsPagedFunctionGroup;

        static FunctionGroup s_blankBusDetailsFunctionGroup;

        /// <summary>
        /// Gets the specified ControlGroupId.
        /// </summary>
        /// <param name="controlGroupName"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private ControlGroupId GetControlGroupId(string controlGroupName, int index = 0)
        {
            // Every id built here uses the BayChannel regularity with instance 1. Only the name
            // and index vary between groups.
            return new ControlGroupId(controlGroupName, AssignerRegularity.PerChan, 1, index);
        }

        /// <summary>
        /// Builds global control group structures for bays.
        /// </summary>
        private void BuildGlobalControlGroups()
        {
            ControlGroup globalBayControlParent = new ControlGroup(GetControlGroupId("GlobalBayControls"));

            ControlGroup baySelectedPathGroup = new ControlGroup(GetControlGroupId("BaySelectedPath"));
            globalBayControlParent.AddControlGroup(baySelectedPathGroup);

            // These five controls make up the selected-path strip shared by all bays. It sits once
            // under the global parent, not once per bay.
            baySelectedPathGroup.AddControl("BaySelectedPath.MasterSelectedPath");
            baySelectedPathGroup.AddControl("BaySelectedPath.PrevChan");
            baySelectedPathGroup.AddControl("BaySelectedPath.SelectedChannelType");
            baySelectedPathGroup.AddControl("BaySelectedPath.SelectedChannelDisplay");
            baySelectedPathGroup.AddControl("BaySelectedPath.NextChan");
        }

        /// <summary>
        /// Builds the label control group structures for bays.
        /// </summary>
        private void BuildGlobalBayLabelControlGroups()
        {
            ControlGroup bayLabelParent = new ControlGroup(GetControlGroupId("BayLabels"));
            // Twelve bays, numbered from 1. Each label group takes the bay number as its instance
            // number and index 0, under the BayLabel regularity rather than BayChannel.
            for (int i = 1; i <= 12; ++i)
            {
                ControlGroup labelDetailGroup = new ControlGroup(new ControlGroupId("LabelGroup", AssignerRegularity.PerStrip, i, 0));
                bayLabelParent.AddControlGroup(labelDetailGroup);

                // The same four label controls are added for every bay, so each bay's group has an
                // identical layout.
                labelDetailGroup.AddControl("Label.ExtendedLabelBorder");
                labelDetailGroup.AddControl("Label.ExtendedLabelName");
                labelDetailGroup.AddControl("Label.ExtendedLabelValue1");
                labelDetailGroup.AddControl("Label.ExtendedLabelValue2");
            }
        }
    }
}
