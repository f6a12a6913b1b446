/*
 * Builds the assigner control groups and function groups that one tablet instance needs for its
 * strips, aux list, bank buttons, path processing and automation display. BuildControlGroups
 * creates only per-instance groups, each named with the instance prefix. BuildFunctionGroups first
 * adds per-instance strip selection function groups. It then takes a static lock and builds the
 * shared function groups only if the static built flag is still false. Instanced functions are
 * built on every call. The constructor's prefix, strip count and selection path block must be
 * supplied before either build method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Windows.Input;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.UIConfig;
using System.Runtime.InteropServices;

namespace PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders
{
    internal partial class StripGroups : GroupBuilder
    {
        #region Internal State

        /// <summary>
        /// Upper regular for the PerLayer strip control groups, so strips are wired for regulars 1
        /// to 12 only.
        /// </summary>
        private const int BusPageSize = 12;
        /// <summary>
        /// Prepended to every control group name, control name and strip selection function group
        /// name built here, so each tablet instance gets distinct ids.
        /// </summary>
        private readonly string m_instancePrefix;
        /// <summary>
        /// Number of faders per bank. Each bank gets fader groups numbered 0 to m_numStrips - 1.
        /// </summary>
        private readonly int m_numStrips;

        /// <summary>
        /// Static, so it is shared by every StripGroups instance. It is read and set only inside
        /// the build lock, which lets the first successful BuildFunctionGroups call build the
        /// shared function groups for all instances.
        /// </summary>
        private static bool s_functionsBuilt;
        private BusPagesFunction m_auxBusPagesFunction;
        private BusPagesFunction m_stemBusPagesFunction;
        private BusPagesFunction m_dryAuxBusPagesFunction;
        private BusPagesFunction m_dryStemBusPagesFunction;
        private BusPagesFunction m_masterBusPagesFunction;
        private BusPagesFunction m_dryMasterBusPagesFunction;

        public PagingFunction AuxPagingFunction { get; private set; }
        public PagingFunction StemPagingFunction { get; private set; }
        public PagingFunction MasterPagingFunction { get; private set; }
        public PagingFunction DryMasterPagingFunction { get; private set; }
        public static PagingFunction MasterSinglePagingFunction { get; private set; }
        public static PagingFunction VcaPagingFunction { get; private set; }
        public static PagingFunction MuteGroupDetailViewPagingFunction { get; private set; }

        private const string MgIndexFormatFuncName = "MGIndexFormat";
        private const string VcaIndexFormatFuncName = "VCAIndexFormat";
        private const string MasterIndexFormatFuncName = "MasterIndexFormat";
        private const string DryMasterIndexFormatFuncName = "DryMasterIndexFormat";
        
        public BusSelectFunction StemSelectFunction { get; private set; }
        public BusSelectFunction MasterSelectFunction { get; private set; }
        public BusSelectFunction DryMasterSelectFunction { get; private set; }
        public static BusSelectFunction MuteGroupBusSelectFunction { get; private set; }

        /// <summary>
        /// The regularities iterated by BuildAuxControlGroups. Each one gets its own set of aux
        /// control groups.
        /// </summary>
        private readonly AssignerRegularity[] m_mixRegularities =
            new[] { AssignerRegularity.PerAux, AssignerRegularity.PerMaster, AssignerRegularity.PerStem, AssignerRegularity.PerDryAux };
        private readonly AssignerRegularity[] m_pathProcessingRegularities =
            new[] { AssignerRegularity.PerAux, AssignerRegularity.PerStem };
        private readonly AssignerRegularity[] m_masterRgularities =
            new[] { AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster };
        private FunctionId m_tabletLockFunctionId;

        private const int NumNormalEqBands = 4;

        private const int NumMuteGroupsInVcaMgDisplay = 10;
        private const int NumVcasInVcaMgDisplay = 36;

        // Unlike classic, non-instanced in these groups so functions and controls can appear on scrutiny
        public const string PathProcessingControlGroupName = "TabletPathProcessingControls";
        public const string PathProcessingFunctionGroupName = "TabletPathProcessingFunctions";
        public const string PathProcessingInstancedControlGroupName = "TabletPathProcessingControlsWithInstancedFunctions";
        public const string PathProcessingInstancedFunctionGroupName = "TabletPathProcessingInstancedFunctions";

        private readonly Dictionary<AssignerRegularity, PagingFunction> m_masterPagingFunctions = new Dictionary<AssignerRegularity, PagingFunction>();

        private static FunctionGroup s_blankFullEQFunctionGroup;

        private BusPagesFunction m_vcaBusPagesFunction;
        private NetworkFunctionId m_perVcaNumRegularsFunctionId;

        /// <summary>
        /// Supplies the IsSelected function for each regularity and regular when the per-instance
        /// strip selection function groups are built.
        /// </summary>
        private TabletSelectedPathBlock m_tabletSelectionPathBlock;
        #endregion

        #region Construction

        /// <summary>
        /// Stores its arguments without checks. A null selectionPathBlock only fails later, when
        /// BuildFunctionGroups calls GetIsSelectedFunction on it.
        /// </summary>
        public StripGroups(string instPrefix, int numStrips, TabletSelectedPathBlock selectionPathBlock)
        {
            m_instancePrefix = instPrefix;
            m_numStrips = numStrips;
            m_tabletSelectionPathBlock = selectionPathBlock;
        }

        #endregion

        #region AssignerConfig Implementation

        /// <summary>
        /// Each step creates groups named with this instance's prefix, so the whole method runs
        /// once per tablet. Controls whose functions are instanced are added last.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildStripControlGroups();

            BuildAuxControlGroups();

            BuildBankButtonControlGroups();
            
            BuildPathProcessingControlGroup();

            // A single PerConsole group at regulars 0, 0 that holds the cue list details control
            // for this instance.
            var globalFunctionGroup = new ControlGroup(m_instancePrefix + "AutomationControls", AssignerRegularity.PerConsole, 0, 0);
            globalFunctionGroup.AddControl(m_instancePrefix + "CueListDetails", AssignerRegularity.PerConsole, 1);

            BuildControlsWithInstancedFunctions();
        }

        /// <summary>
        /// The per-instance selection groups are built outside the lock because their names carry
        /// the prefix and cannot clash. Everything under the lock except BuildInstancedFunctions is
        /// shared.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            /**************************** Per Path Data ****************************/

            // Per Path groups need to be defined for the combination of Regularity (e.g. TK, Mix or Master) and Location/Index (e.g. on the strip or in the Aux List).

            // Per Tablet Path Functions
            // For path selection within the tablet, we need for each possible location/regularity to update the tablets path selection.
            foreach(var specifier in PRIRORA.UIConfig.PathRegularityConfig.AllPathRegularities.SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity)))
            {
                // One group per path regularity and regular specifier. Each group holds the single
                // IsSelected function that the tablet selection block returns for that pair.
                var stripSelectionFunctionGroup = new FunctionGroup(specifier.ToFunctionGroupId(m_instancePrefix + "StripSelectionFunctions"));
                stripSelectionFunctionGroup.AddFunction(m_tabletSelectionPathBlock.GetIsSelectedFunction(specifier.Regularity, specifier.Regular).Id);
            }

            // Functions defined here are shared across all instances, so they are built once under a static lock
            lock (s_functionsBuildingLock)
            {
                // Only the first instance to reach this point builds the shared groups. Later
                // instances skip straight to BuildInstancedFunctions.
                if (!s_functionsBuilt)
                {
                    BuildPerAssignerHelpers();
                    BuildTabletBusPageGroupHelpers();
                    BuildMiscHelperFunctions();

                    BuildBusSelectionFunctions();
                    BuildBusRoutingPanSelectionFunctions();
                    BuildBusPagingFunctions();
                    BuildStripFunctionGroups();
                    BuildAuxFunctionGroups();
                    BuildBankButtonFunctionGroups();
                    BuildPathProcessingFunctionGroup();

                    GroupBuilderNetworkLocationHelpers.AddFunction(new FunctionGroup("AutomationFunctions", AssignerRegularity.PerConsole, 0, 0),
                        "Cue Navigator Display", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

                    // Set only after every shared build above has returned. If any of them throws,
                    // the flag stays false and the next call retries the whole shared set.
                    s_functionsBuilt = true;
                }
                // Outside the flag check but still inside the lock, so it runs for every instance
                // and call, serialised with the shared build.
                BuildInstancedFunctions();
            }
        }

        /// <summary>
        /// Creates one prefixed StripSelectionControls group for the given specifier. The group
        /// holds only the selected bar button control.
        /// </summary>
        private void BuildStripSelectionControlGroup(ControlGroupSpecifier specifier)
        {
            var stripSelectionControlGroup = new ControlGroup(specifier.ToControlGroupId(m_instancePrefix + "StripSelectionControls"));
            stripSelectionControlGroup.AddControl(m_instancePrefix + "StripControls.SelectedBarButton");
        }

        private void BuildStripControlGroups()
        {
            // Strip groups cover regulars 1 to BusPageSize on PerLayer, so one page of 12 strips is
            // wired; each also gets its selection control group first.
            foreach (var specifier in GetControlGroupSpecifiers(AssignerRegularity.PerLayer, minRegular: 1, maxRegular: BusPageSize))
            {
                BuildStripSelectionControlGroup(specifier);
                // The group name carries the instance prefix, so several tablets can hold strip
                // groups for the same PerLayer regular without their ids clashing.
                var stripControlGroup = new ControlGroup(new ControlGroupId(m_instancePrefix + "StripControls", AssignerRegularity.PerLayer, specifier.Regular, 0));

                // Ten controls are added per strip, all PerLayer. Regulars 1 to 12 therefore give
                // 12 groups of 10 controls.
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.PathName", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.Gain", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.PathColour", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.Meter", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.ChannelType", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.ChannelNo", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.Mute", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.Solo", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.In", AssignerRegularity.PerLayer);
                stripControlGroup.AddControl(m_instancePrefix + "StripControls.Format", AssignerRegularity.PerLayer);
            }
        }


        /// <summary>
        /// Builds one AuxControls group for each regularity in m_mixRegularities and for each
        /// regular from 1 to that regularity's Max(). The total group count is the sum of the four
        /// Max() values.
        /// </summary>
        private void BuildAuxControlGroups()
        {
            for (int regIndex = 0; regIndex < m_mixRegularities.Length; ++regIndex)
            {
                // Cannot use normal GetRegular function to get specifiers due to the difference in Aux Mix Counts
                for (int inst = 1; inst <= m_mixRegularities[regIndex].Max(); ++inst)
                {
                    // The index is always 0. Only the regularity and the regular distinguish these
                    // groups.
                    var curAuxControlId = new ControlGroupId(m_instancePrefix + "AuxControls", m_mixRegularities[regIndex], inst, 0);
                    var auxControlGroup = new ControlGroup(curAuxControlId);

                    // Each aux group holds the same four display controls, tagged with the group's
                    // own regularity.
                    auxControlGroup.AddControl(m_instancePrefix + "AuxControls.PathName", m_mixRegularities[regIndex]);
                    auxControlGroup.AddControl(m_instancePrefix + "AuxControls.PathColour", m_mixRegularities[regIndex]);
                    auxControlGroup.AddControl(m_instancePrefix + "AuxControls.ChannelType", m_mixRegularities[regIndex]);
                    auxControlGroup.AddControl(m_instancePrefix + "AuxControls.ChannelNo", m_mixRegularities[regIndex]);
                }
            }
        }

        /// <summary>
        /// The bank number runs from 1, while the fader number starts at 0. With 12 strips, bank 1
        /// gets groups BankControls1Fader0 through BankControls1Fader11. A strip count of 0 or less
        /// yields no bank groups.
        /// </summary>
        private void BuildBankButtonControlGroups()
        {
            // Control groups are needed for every possible bank and every fader within it.
            for (int inst = 1; inst <= AssignerRegularity.PerBay.Max(); ++inst)
            {
                // Cannot use the GetControlId function in this case
                for (int fader = 0; fader < m_numStrips; ++fader)
                {
                    // Bank and fader numbers are folded into the group name, and every group uses
                    // PerLayer with regular 1, so the name alone tells them apart. With 5 banks and 12
                    // strips this makes 60 groups.
                    var curBankFaderControlId = new ControlGroupId(m_instancePrefix + "BankControls" + inst.ToString() + "Fader" + fader.ToString(), AssignerRegularity.PerLayer, 1, 0);
                    var bankFaderControlGroup = new ControlGroup(curBankFaderControlId);
                    
                    // Control names are the group name plus a .Gain or .Meter suffix, so each
                    // control maps to exactly one bank and fader group.
                    bankFaderControlGroup.AddControl(m_instancePrefix + "BankControls" + inst.ToString() + "Fader" + fader.ToString() + ".Gain", AssignerRegularity.PerLayer);
                    bankFaderControlGroup.AddControl(m_instancePrefix + "BankControls" + inst.ToString() + "Fader" + fader.ToString() + ".Meter", AssignerRegularity.PerLayer);
                }
            }
        }


        /// <summary>
        /// Returns a PerConsole id with regular 1. The caller's index goes in the last position and
        /// defaults to 0.
        /// </summary>
        private ControlGroupId GetControlGroupId(string controlGroupName, int index = 0)
        {
            return new ControlGroupId(controlGroupName, AssignerRegularity.PerConsole, 1, index);
        }
        #endregion
    }
}
