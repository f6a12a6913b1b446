/*
 * Declares the assigner control groups for control tiles and channel tile strips by building trees
 * of ControlGroup objects and adding named controls to them through AddControl. The control tile
 * method creates three groups with PerSurface regularity: a flat group of brightness controls, a
 * section, page and group nesting whose innermost level holds function panel adaptor controls, and
 * a flat group of context controls. The channel tile method builds two trees, query controls and
 * strip controls, once for each specifier that GetControlGroupSpecifiers returns for PerStrip. It
 * names each group through the specifier, so group ids differ per strip while the control names
 * stay the same.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using static PRIRORA.AssignerGroups.GroupBuilderNetworkLocationHelpers;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class TilesGroups : GroupBuilder
    {
        #region Control Tile Control Groups

        /// <summary>
        /// Builds the control groups for control tiles
        /// </summary>
        private void BuildControlTileControlGroups()
        {
            // Top-level surface controls
            ControlGroup surfaceControlsGroup = new ControlGroup("ControlTile.SurfaceControls", AssignerRegularity.PerSurface, 0, 0);

            // Each brightness target (screen, surface, lights) gets a switch, a .PH variant of
            // that switch and a touch control. All nine are added to the surface group with the
            // short AddControl overload, so no regularity or numbers are passed per control here,
            // unlike the context controls further down.
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Screen.Switch");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Screen.Switch.PH");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Screen.Touch");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Surface.Switch");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Surface.Switch.PH");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Surface.Touch");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Lights.Switch");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Lights.Switch.PH");
            AddControl(surfaceControlsGroup, "ControlTile.Brightness.Lights.Touch");

            //////////////////
            // Per-context controls

            #region Control Tile Self Contained Function Panels
            // Per-context controls
            ControlGroup contextControlsGroup = new ControlGroup("ControlTileContextControls.PerSurface", AssignerRegularity.PerSurface, 0, 0);

            // For each section
            ControlGroup sectionGroup = new ControlGroup("ControlTileContextControlsSection", AssignerRegularity.PerSurface, 0, 0);
            // The nesting is built top-down: the section group goes into the per-surface group,
            // the page group into the section group, and the group group into the page group.
            // Controls added to groupGroup therefore end up three levels below
            // contextControlsGroup, and all four levels use PerSurface with the same trailing
            // zeros.
            contextControlsGroup.AddControlGroup(sectionGroup);

            // For each page
            ControlGroup pageGroup = new ControlGroup("ControlTileContextControlsPage", AssignerRegularity.PerSurface, 0, 0);
            sectionGroup.AddControlGroup(pageGroup);

            // For each group
            ControlGroup groupGroup = new ControlGroup("ControlTileContextControlsGroup", AssignerRegularity.PerSurface, 0, 0);
            pageGroup.AddControlGroup(groupGroup);

            // The ten adaptor control names are the value of
            // s_controlTileFunctionPanelLabelAdaptorPrefix followed by FPAdaptor. and a part name,
            // so changing that field renames all of them at once. For example, the title control's
            // name is the prefix value followed by FPAdaptor.Title.
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.Title");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.TopLeftSwitch");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.TopLeftLabel");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.Encoder");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.EncoderPress");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.EncoderLabel");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.BottomLeftSwitch");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.BottomLeftLabel");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.BottomRightSwitch");
            AddControl(groupGroup, $"{s_controlTileFunctionPanelLabelAdaptorPrefix}FPAdaptor.BottomRightLabel");

            #endregion

            //////////////////
            // Context controls
            ControlGroup controlTileContextControlsGroup = new ControlGroup("ControlTile.ContextControls", AssignerRegularity.PerSurface, 0, 0);

            // Unlike the brightness and adaptor controls, these six are added with an explicit
            // PerSurface regularity and two zero values passed to AddControl, the same values used
            // to create the group they are placed in.
            AddControl(controlTileContextControlsGroup, "ControlTile.Context.TopLeft", AssignerRegularity.PerSurface, 0, 0);
            AddControl(controlTileContextControlsGroup, "ControlTile.Context.Position", AssignerRegularity.PerSurface, 0, 0);
            AddControl(controlTileContextControlsGroup, "ControlTile.Context.Switch", AssignerRegularity.PerSurface, 0, 0);
            AddControl(controlTileContextControlsGroup, "ControlTile.Context.Touch", AssignerRegularity.PerSurface, 0, 0);
            AddControl(controlTileContextControlsGroup, "ControlTile.Context.BottomLeft", AssignerRegularity.PerSurface, 0, 0);
            AddControl(controlTileContextControlsGroup, "ControlTile.Context.BottomRight", AssignerRegularity.PerSurface, 0, 0);
        }

        #endregion

        #region Channel Tile Control Groups
        /// <summary>
        /// Builds the control groups for the channel tile strips
        /// </summary>
        private void BuildChanTileStripControlGroups()
        {
            // Every group below is created from specifier.ToControlGroupId, so each pass of the
            // loop yields a separate pair of trees whose ids come from that specifier. If the
            // sequence is empty, no channel tile groups are built. The control names passed to
            // AddControl do not include the specifier, so they repeat on every pass.
            foreach (ControlGroupSpecifier specifier in GetControlGroupSpecifiers(AssignerRegularity.PerStrip))
            {
                // Channel tile query controls, one instance of this for every column in the assigner table
                ControlGroup chanTileStripQueryControlsGroup = new ControlGroup(specifier.ToControlGroupId("ChanTile.QueryControls"));

                // Channel tile query Query group
                ControlGroup chanTileStripQueryGroup = new ControlGroup(specifier.ToControlGroupId("ChanTile.QueryControls.Query"));
                // The query tree nests three deep, with QueryControls holding Query and Query
                // holding Content, and only the innermost content group receives controls.
                chanTileStripQueryControlsGroup.AddControlGroup(chanTileStripQueryGroup);

                // Channel tile query Query Content
                ControlGroup chanTileStripQueryContentGroup = new ControlGroup(specifier.ToControlGroupId("ChanTile.QueryControls.Query.Content"));
                chanTileStripQueryGroup.AddControlGroup(chanTileStripQueryContentGroup);

                // The query switch is added together with its .PH variant, the same pairing used
                // for the brightness switches on the control tile.
                AddControl(chanTileStripQueryContentGroup, "ChanTile.Strip.QSwitch");
                AddControl(chanTileStripQueryContentGroup, "ChanTile.Strip.QSwitch.PH");

                // Channel tile strip controls, one instance of this for every column in the assigner table
                ControlGroup chanTileStripControlsGroup = new ControlGroup(specifier.ToControlGroupId("ChanTileStripControls"));

                // Channel tile bitmap
                ControlGroup chanTileStripBitmapGroup = new ControlGroup(specifier.ToControlGroupId("ChanTile.Strip.BitmapDisplayGroup"));
                // The strip controls group ends up holding three subgroups (bitmap, solo and
                // meter) plus the mute switch attached directly to it.
                chanTileStripControlsGroup.AddControlGroup(chanTileStripBitmapGroup);

                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.PathName");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.PathType");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.PathNumber");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.PathFormat");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.ShowMode");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.SoloBus1");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.SoloBus2");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.DSPDeallocated");
                AddControl(chanTileStripBitmapGroup, "ChanTile.Strip.BitmapDisplay.PathSnapshotProtect");

                // The solo switch sits alone in its own subgroup, created with a specifier-based
                // id like the other subgroups, rather than directly in the strip group.
                ControlGroup chanTileStripSoloGroup = new ControlGroup(specifier.ToControlGroupId("ChanTile.SoloGroup"));
                chanTileStripControlsGroup.AddControlGroup(chanTileStripSoloGroup);

                AddControl(chanTileStripSoloGroup, "ChanTile.Strip.SoloSwitch");

                // The mute switch goes into the strip controls group itself, between the solo and
                // meter subgroups, so it has no subgroup of its own.
                AddControl(chanTileStripControlsGroup, "ChanTile.Strip.MuteSwitch");

                // The meter subgroup gathers the signal, gate and comp meter controls of the strip
                // and is the last subgroup added on each pass.
                ControlGroup chanTileStripMeterGroup = new ControlGroup(specifier.ToControlGroupId("ChanTile.MeterGroup"));
                chanTileStripControlsGroup.AddControlGroup(chanTileStripMeterGroup);

                AddControl(chanTileStripMeterGroup, "ChanTile.Strip.Meter.Signal");
                AddControl(chanTileStripMeterGroup, "ChanTile.Strip.Meter.Gate");
                AddControl(chanTileStripMeterGroup, "ChanTile.Strip.Meter.Comp");
            }
        }

        #endregion
    }
}
