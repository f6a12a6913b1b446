/*
 * Builds the assigner group layout for the tiles control surface by overriding four build steps of
 * GroupBuilder, each of which calls its private builders in a fixed sequence. The two
 * function-panel builders shown here create nested ControlGroup trees, one set per console bay and
 * one per strip, with a branch for every FunctionPanelControlGroupType value. Every leaf receives
 * exactly ten control slots, filled with named control-surface controls or dummy placeholders
 * according to the mapping type. Control names are a static prefix joined with an "FPAdaptor."
 * suffix, so the fader layout resolves its encoder under a different prefix from the other
 * layouts.
 */
using System;

using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.AssignerConfig;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    // Groups for the Tiles Control Surface
    internal partial class TilesGroups : GroupBuilder
    {
        private const int NumMuteUserSwitches = 10;
        /// <summary>
        /// Each legend array holds a short form first and a longer form second, for example "Trk"
        /// then "Track Arm".
        /// </summary>
        private static readonly string[] s_dawRecFunctionLegends = new string[] {"Trk", "Track Arm"};
        private static readonly string[] s_dawAutoFunctionLegends = new string[] { "Auto", "Auto Set" };
        /// <summary>
        /// Prepended to the "FPAdaptor.*" names in the Switches and Encoder layouts, giving names
        /// such as "ChanTileStripFP.FPAdaptor.Title".
        /// </summary>
        private static readonly string s_functionPanelLabelAdaptorPrefix = "ChanTileStripFP.";
        /// <summary>
        /// In the two function-panel builders this prefix is used only by the Fader layout, so its
        /// encoder control is "ChanTileStripFaderFP.FPAdaptor.Encoder" rather than the Encoder
        /// layout's "ChanTileStripFP.FPAdaptor.Encoder".
        /// </summary>
        private static readonly string s_faderFunctionPanelLabelAdaptorPrefix = "ChanTileStripFaderFP.";
        private static readonly string s_controlTileFunctionPanelLabelAdaptorPrefix = "ControlTile.Context.";

        public TilesGroups()
        {
        }

        protected override void BuildControlGroups()
        {
            BuildFunctionPanelBayControlGroups();
            BuildFunctionPanelStripControlGroups();
            BuildMasterTileControlGroups();
            BuildControlTileControlGroups();
            BuildChanTileStripControlGroups();
            BuildChanTileBayControlGroups();
        }

        /// <summary>
        /// Master, channel strip and channel bay tiles each get a test-function builder after their
        /// regular builders, while the control tile gets only a global builder.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildMasterTileGlobalFunctionGroups();
            BuildMasterTileMuteUserSwitchFunctionGroups();
            BuildMasterTilePathFunctionGroups();
            BuildMasterTileTestFunctionGroups();
            BuildControlTileGlobalFunctionGroups();
            BuildChanTileStripFunctionGroups();
            BuildChanTileStripTestFunctionGroups();
            BuildChanTileBayFunctionGroups();
            BuildChanTileBayTestFunctionGroups();
        }

        /// <summary>
        /// DAW query selection functions are built before the master tile ones; helper functions
        /// come from the master tile alone.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            BuildDawQuerySelectionFunctions();
            BuildMasterTileSelectionFunctions();
        }

        protected override void BuildHelperFunctions()
        {
            BuildMasterTileHelperFunctions();
        }

        /// <summary>
        /// For every console specifier and every mapping type, builds a four-level tree:
        /// BayFPControls holds a section, the section holds a page, and the page holds one group
        /// per strip in that bay. Each group id ends with the enum name, so the Fader tree is
        /// rooted at "BayFPControls.Fader".
        /// </summary>
        private void BuildFunctionPanelBayControlGroups()
        {
            foreach (var id in GetControlGroupSpecifiers(AssignerRegularity.PerConsole))
            {
                foreach (FunctionPanelControlGroupType mappingType in Enum.GetValues(typeof(FunctionPanelControlGroupType)))
                {
                    var fpBayGroup = new ControlGroup(id.ToControlGroupId("BayFPControls." + mappingType));
                    var fpBaySection = new ControlGroup(id.ToControlGroupId("BayFPControlsSection." + mappingType));
                    fpBayGroup.AddControlGroup(fpBaySection);
                    var fpBayPage = new ControlGroup(id.ToControlGroupId("BayFPControlsPage." + mappingType));
                    fpBaySection.AddControlGroup(fpBayPage);
                    
                    // The bay's Regular number selects a block of twelve strips: Regular 1 gives
                    // bounds 1 and 12, Regular 2 gives 13 and 24.
                    var startStripIndex = (id.Regular - 1) * 12 + 1;
                    foreach (var strip in GetControlGroupSpecifiers(AssignerRegularity.PerStrip, startStripIndex,
                        startStripIndex + 12 - 1))
                    {
                        var fpStrip = new ControlGroup(strip.ToControlGroupId("BayFPControlsStrip." + mappingType));
                        fpBayPage.AddControlGroup(fpStrip);

                        // The Switches layout fills ten slots with dummies at slots 4 and 6, so
                        // the encoder press sits in slot 5 and the bottom switch and label pairs
                        // take slots 7 to 10. Removing or reordering a dummy moves every later
                        // control to another slot index. The strip builder repeats this same
                        // layout, so the two must be changed together.
                        if (mappingType == FunctionPanelControlGroupType.Switches)
                        {
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.Title", null, null, null, AssignerControlLocation.ControlSurface);
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.TopLeftSwitch", null, null, null, AssignerControlLocation.ControlSurface);
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.TopLeftLabel", null, null, null, AssignerControlLocation.ControlSurface);
                            fpStrip.AddDummyControl();
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.EncoderPress", null, null, null, AssignerControlLocation.ControlSurface);
                            fpStrip.AddDummyControl();
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomLeftSwitch", null, null, null, AssignerControlLocation.ControlSurface);
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomLeftLabel", null, null, null, AssignerControlLocation.ControlSurface);
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomRightSwitch", null, null, null, AssignerControlLocation.ControlSurface);
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomRightLabel", null, null, null, AssignerControlLocation.ControlSurface);
                            continue;
                        }

                        // The Encoder layout puts its only real control in slot 4, the slot the
                        // Switches layout leaves as a dummy, then pads with six dummies to reach
                        // ten.
                        if (mappingType == FunctionPanelControlGroupType.Encoder)
                        {
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.Encoder", null, null, null, AssignerControlLocation.ControlSurface);
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            continue;
                        }

                        // Same slot pattern as the Encoder layout; only the control name differs,
                        // because it uses the fader prefix.
                        if (mappingType == FunctionPanelControlGroupType.Fader)
                        {
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();

                            GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_faderFunctionPanelLabelAdaptorPrefix + "FPAdaptor.Encoder", null, null, null, AssignerControlLocation.ControlSurface);
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            continue;
                        }

                        // PathLabel strips get ten dummies and no named control, which keeps the
                        // slot count at ten for every mapping type.
                        if (mappingType == FunctionPanelControlGroupType.PathLabel)
                        {
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            fpStrip.AddDummyControl();
                            continue;
                        }

                        // Each handled branch ends with continue, so this assertion is reached
                        // only by an enum value that none of the four branches matches. A new
                        // FunctionPanelControlGroupType member needs its own branch here and in
                        // the strip builder.
                        PriroraAssert.Assert(false);
                    }
                }
            }
        }
        
        /// <summary>
        /// Per-strip counterpart of the bay builder: for every strip specifier and mapping type it
        /// nests StripFPControls, a section, a subsection and a page. Both trees are four levels
        /// deep, but here the controls go directly on the page instead of on twelve child strip
        /// groups.
        /// </summary>
        private void BuildFunctionPanelStripControlGroups()
        {
            foreach (var id in GetControlGroupSpecifiers(AssignerRegularity.PerStrip))
            {
                foreach (FunctionPanelControlGroupType mappingType in Enum.GetValues(typeof(FunctionPanelControlGroupType)))
                {
                    var fpGroup = new ControlGroup(id.ToControlGroupId("StripFPControls." + mappingType));
                    var fpSection = new ControlGroup(id.ToControlGroupId("StripFPControlsSection." + mappingType));
                    fpGroup.AddControlGroup(fpSection);
                    var fpSubSection = new ControlGroup(id.ToControlGroupId("StripFPControlsSubSection." + mappingType));
                    fpSection.AddControlGroup(fpSubSection);
                    // Despite its name, fpStrip holds the page group, and the slot layouts below
                    // are written into that page.
                    var fpStrip = new ControlGroup(id.ToControlGroupId("StripFPControlsPage." + mappingType));
                    fpSubSection.AddControlGroup(fpStrip);

                    // Same ten-slot layout as the Switches branch of the bay builder, with dummies
                    // at slots 4 and 6.
                    if (mappingType == FunctionPanelControlGroupType.Switches)
                    {
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.Title", null, null, null, AssignerControlLocation.ControlSurface);
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.TopLeftSwitch", null, null, null, AssignerControlLocation.ControlSurface);
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.TopLeftLabel", null, null, null, AssignerControlLocation.ControlSurface);
                        fpStrip.AddDummyControl();
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.EncoderPress", null, null, null, AssignerControlLocation.ControlSurface);
                        fpStrip.AddDummyControl();
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomLeftSwitch", null, null, null, AssignerControlLocation.ControlSurface);
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomLeftLabel", null, null, null, AssignerControlLocation.ControlSurface);
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomRightSwitch", null, null, null, AssignerControlLocation.ControlSurface);
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.BottomRightLabel", null, null, null, AssignerControlLocation.ControlSurface);
                        continue;
                    }

                    // Encoder control in slot 4 with dummy padding on both sides, matching the bay
                    // builder's Encoder branch.
                    if (mappingType == FunctionPanelControlGroupType.Encoder)
                    {
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_functionPanelLabelAdaptorPrefix + "FPAdaptor.Encoder", null, null, null, AssignerControlLocation.ControlSurface);
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        continue;
                    }

                    // Fader layout uses the fader prefix for its slot-4 encoder; the rest of the
                    // slots are padding.
                    if (mappingType == FunctionPanelControlGroupType.Fader)
                    {
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();

                        GroupBuilderNetworkLocationHelpers.AddControl(fpStrip, s_faderFunctionPanelLabelAdaptorPrefix + "FPAdaptor.Encoder", null, null, null, AssignerControlLocation.ControlSurface);
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        continue;
                    }

                    // Ten dummies with no named control, as in the bay builder's PathLabel branch.
                    if (mappingType == FunctionPanelControlGroupType.PathLabel)
                    {
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        fpStrip.AddDummyControl();
                        continue;
                    }

                    // Reached only by a mapping type that none of the four branches above matches.
                    PriroraAssert.Assert(false);
                }
            }
        }
    }
}
