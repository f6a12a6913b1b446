/*
 * Builds the assigner function groups for the control tile and for the channel tile strip. The
 * control tile part creates four per-console groups: surface, surface test, context and context
 * test. The channel strip part walks every function group specifier of every path regularity. For
 * each specifier it builds query, disable query and strip groups, and their ids come from that
 * specifier. Display, solo and meter groups are nested inside the strip group. Capability checks
 * on PathRegularityConfig decide whether a slot gets a real function or NoFunctionId, and wherever
 * such a check chooses, both branches add the same number of entries.
 */
#region Using Directives

using System.Linq;

using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

#endregion

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class TilesGroups : GroupBuilder
    {
        #region Methods

        #region Build Methods

        /// <summary>
        /// Each group here is created with PerConsole regularity and zero for both numbers, so none
        /// of them depends on a path regularity.
        /// </summary>
        private void BuildControlTileGlobalFunctionGroups()
        {
            FunctionGroup aSurfaceFunctions = new FunctionGroup("ControlTile.SurfaceFunctions",
                AssignerRegularity.PerConsole, 0, 0);
            // Screen, surface and lights each get a recall entry, then a store entry, then
            // NoFunctionId, which gives nine entries in three runs of three.
            aSurfaceFunctions.AddFunction("RecallDefaultScreenBrightness", null, null, null, AssignerFunctionLocation.ControlSurface);
            aSurfaceFunctions.AddFunction("StoreDefaultScreenBrightness", null, null, null, AssignerFunctionLocation.ControlSurface);
            aSurfaceFunctions.AddFunction(NoFunctionId);
            aSurfaceFunctions.AddFunction("RecallDefaultSurfaceBrightness", null, null, null, AssignerFunctionLocation.ControlSurface);
            aSurfaceFunctions.AddFunction("StoreDefaultSurfaceBrightness", null, null, null, AssignerFunctionLocation.ControlSurface);
            aSurfaceFunctions.AddFunction(NoFunctionId);
            aSurfaceFunctions.AddFunction("RecallDefaultLightsBrightness", null, null, null, AssignerFunctionLocation.ControlSurface);
            aSurfaceFunctions.AddFunction("StoreDefaultLightsBrightness", null, null, null, AssignerFunctionLocation.ControlSurface);
            aSurfaceFunctions.AddFunction(NoFunctionId);

            FunctionGroup aSurfaceTestFunctions = new FunctionGroup("ControlTile.SurfaceTestFunctions",
                AssignerRegularity.PerConsole, 0, 0);
            // Fill Up Default Function Range
            for (int i = 1; i <= 9; i++)
            {
                // Runs nine times (i from 1 to 9), matching the nine entries of the surface group;
                // i serves only as a counter.
                aSurfaceTestFunctions.AddFunction(NoFunctionId);
            }

            // Context Tile FunctionGroup Built Here

            FunctionGroup aContextFunctions =
                new FunctionGroup("ControlTile.ContextFunctions",
                    AssignerRegularity.PerConsole, 0, 0);
            // Six entries, each id built by prefixing s_controlTileFunctionPanelLabelAdaptorPrefix
            // to an adaptor control name, in this order: top left switch, encoder, encoder press,
            // encoder touch, bottom left switch, bottom right switch.
            aContextFunctions.AddFunction(s_controlTileFunctionPanelLabelAdaptorPrefix + "FPAdaptor.TopLeftSwitch",
                null, null, null, AssignerFunctionLocation.ControlSurface);
            aContextFunctions.AddFunction(s_controlTileFunctionPanelLabelAdaptorPrefix + "FPAdaptor.Encoder",
                null, null, null, AssignerFunctionLocation.ControlSurface);
            aContextFunctions.AddFunction(s_controlTileFunctionPanelLabelAdaptorPrefix + "FPAdaptor.EncoderPress",
                null, null, null, AssignerFunctionLocation.ControlSurface);
            aContextFunctions.AddFunction(s_controlTileFunctionPanelLabelAdaptorPrefix + "FPAdaptor.Encoder.Touch",
                null, null, null, AssignerFunctionLocation.ControlSurface);
            aContextFunctions.AddFunction(s_controlTileFunctionPanelLabelAdaptorPrefix + "FPAdaptor.BottomLeftSwitch",
                null, null, null, AssignerFunctionLocation.ControlSurface);
            aContextFunctions.AddFunction(s_controlTileFunctionPanelLabelAdaptorPrefix + "FPAdaptor.BottomRightSwitch",
                null, null, null, AssignerFunctionLocation.ControlSurface);

            FunctionGroup aContextTestFunctions =
                new FunctionGroup("ControlTile.TestContextFunctions",
                    AssignerRegularity.PerConsole, 0, 0);
            // Six entries that follow the same order as the context group: a push switch test for
            // each switch position and three encoder tests for the encoder, its switch and its
            // touch. The push switch id is added three times and differs only in the fourth
            // argument (30, 31, 32). All encoder entries use 17.
            aContextTestFunctions.AddFunction("ControlTile.TestPushSwitchFunction", null, null, 30,
                AssignerFunctionLocation.ControlSurface);
            aContextTestFunctions.AddFunction("ControlTile.TestEncoderFunction", null, null, 17,
                AssignerFunctionLocation.ControlSurface);
            aContextTestFunctions.AddFunction("ControlTile.TestEncoderFunction.Switch", null, null, 17,
                AssignerFunctionLocation.ControlSurface);
            aContextTestFunctions.AddFunction("ControlTile.TestEncoderFunction.Touch", null, null, 17,
                AssignerFunctionLocation.ControlSurface);
            aContextTestFunctions.AddFunction("ControlTile.TestPushSwitchFunction", null, null, 31,
                AssignerFunctionLocation.ControlSurface);
            aContextTestFunctions.AddFunction("ControlTile.TestPushSwitchFunction", null, null, 32,
                AssignerFunctionLocation.ControlSurface);
        }

        private void BuildChanTileStripFunctionGroups()
        {
            // SelectMany flattens the specifiers of every regularity into one sequence, so the
            // body runs once per specifier, and a regularity that yields no specifiers adds
            // nothing.
            foreach (FunctionGroupSpecifier aRegularFgSpecifier in PathRegularityConfig.AllPathRegularities
                .SelectMany(curRegularity => GetFunctionGroupSpecifiers(curRegularity)))
            {
                #region Building

                AssignerRegularity aRegularity = aRegularFgSpecifier.Regularity;
                // The regular is cast to int because the formatted number display below takes it
                // as an int.
                int aRegular = (int) aRegularFgSpecifier.Regular;

                // Every group id is produced by ToFunctionGroupId on the current specifier, so
                // each specifier gets its own set of groups.
                FunctionGroup queryFunctionGroup =
                    new FunctionGroup(aRegularFgSpecifier.ToFunctionGroupId("ChanTile.QueryFunctions"));
                FunctionGroup disableQueryFunctionGroup =
                    new FunctionGroup(
                        aRegularFgSpecifier.ToFunctionGroupId("ChanTile.DisableQueryFunctions"));

                // DAW regularities put one shared DAW query group into both the query and the
                // disable query group. Other regularities get a separate two-level Query chain
                // under each.
                if (PathRegularityConfig.HasDawControlFunctions(aRegularity))
                {
                    FunctionGroup dawQueryFunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("Chan/MasterTile.QueryFunctions.DAW"));
                    queryFunctionGroup.AddFunctionGroup(dawQueryFunctionGroup);
                    disableQueryFunctionGroup.AddFunctionGroup(dawQueryFunctionGroup);

                    FunctionGroup dawSelFunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("Chan/MasterTile.QueryFunctions.DAW.Sel"));
                    // The Sel group is nested with the extra name DawQuerySwitch. Sel, Rec and
                    // Auto each hold one AudioServer function followed by NoFunctionId.
                    dawQueryFunctionGroup.AddFunctionGroup(dawSelFunctionGroup, "DawQuerySwitch");
                    dawSelFunctionGroup.AddFunction("DawSel", null, null, null, AssignerFunctionLocation.AudioServer);
                    dawSelFunctionGroup.AddFunction(NoFunctionId);

                    FunctionGroup dawRecFunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("Chan/MasterTile.QueryFunctions.DAW.Rec"));
                    dawRecFunctionGroup.AddFunction("RecArm", null, null, null, AssignerFunctionLocation.AudioServer);
                    dawRecFunctionGroup.AddFunction(NoFunctionId);

                    FunctionGroup dawAutoFunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("Chan/MasterTile.QueryFunctions.DAW.Auto"));
                    dawAutoFunctionGroup.AddFunction("AutoSw", null, null, null, AssignerFunctionLocation.AudioServer);
                    dawAutoFunctionGroup.AddFunction(NoFunctionId);
                }
                else
                {
                    FunctionGroup queryQueryFunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("Chan/MasterTile.QueryFunctions.Query"));
                    queryFunctionGroup.AddFunctionGroup(queryQueryFunctionGroup);

                    FunctionGroup queryFunction2FunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("ChanTile.QueryFunctions.Query.Query"));
                    queryQueryFunctionGroup.AddFunctionGroup(queryFunction2FunctionGroup);

                    // Without query support both entries are NoFunctionId, so this group holds two
                    // entries either way.
                    if (PathRegularityConfig.HasQuery(aRegularity))
                    {
                        queryFunction2FunctionGroup.AddFunction("Follow.Query", null, null, null, AssignerFunctionLocation.Here);
                        queryFunction2FunctionGroup.AddFunction("QueryHold", null, null, null, AssignerFunctionLocation.Here);
                    }
                    else
                    {
                        queryFunction2FunctionGroup.AddFunction(NoFunctionId);
                        queryFunction2FunctionGroup.AddFunction(NoFunctionId);
                    }

                    FunctionGroup disableQueryQueryFunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("ChanTile.DisableQueryFunctions.Query"));
                    disableQueryFunctionGroup.AddFunctionGroup(disableQueryQueryFunctionGroup);

                    FunctionGroup disableQueryFunction2FunctionGroup =
                        new FunctionGroup(
                            aRegularFgSpecifier.ToFunctionGroupId("ChanTile.DisableQueryFunctions.Query.Query"));
                    disableQueryQueryFunctionGroup.AddFunctionGroup(disableQueryFunction2FunctionGroup);

                    // The disable side always holds two NoFunctionId entries, the same count as
                    // the query side above.
                    disableQueryFunction2FunctionGroup.AddFunction(NoFunctionId);
                    disableQueryFunction2FunctionGroup.AddFunction(NoFunctionId);
                }

                FunctionGroup chanTileStripFunctionGroup =
                    new FunctionGroup(aRegularFgSpecifier.ToFunctionGroupId("ChanTileStripFunctions"));

                // Display entries in order: fader gain, path label, channel label, formatted
                // number, short format name, LCD show type, two solo feeds, DSP deallocation,
                // snapshot protect; ten in all.
                FunctionGroup bitmapDisplayFunctionGroup =
                    new FunctionGroup(aRegularFgSpecifier.ToFunctionGroupId("BitmapDisplayGroup"));
                chanTileStripFunctionGroup.AddFunctionGroup(bitmapDisplayFunctionGroup);

                bitmapDisplayFunctionGroup.AddFunction("FaderGain", null, null, null, AssignerFunctionLocation.AudioServer);

                bitmapDisplayFunctionGroup.AddFunction("PathLabel", null, null, null, AssignerFunctionLocation.AudioServer);

                // A slave regularity is given its master regularity's label, so slave and master
                // strips use the same label display; any other regularity uses its own.
                FunctionId aChanNumberId = CommonFunctionStore.GetDisplayFunctionId(
                    AssignerRegularityHelper.Label(AssignerRegularityHelper.IsSlaveRegularity(aRegularity)
                        ? AssignerRegularityHelper.GetMasterRegularity(aRegularity)
                        : aRegularity));
                // The format string {0:000} pads a number to three digits, so regular 7 would read
                // 007. The last argument passes whether the regularity is a master.
                FunctionId aFormattedPathCharNumberId =
                    CommonTempestFunctionStore.GetRegularFormatDisplayFunction(aRegularity,
                        aRegular, "{0:000}", aRegularity.IsMaster());

                bitmapDisplayFunctionGroup.AddFunction(aChanNumberId);
                bitmapDisplayFunctionGroup.AddFunction(aFormattedPathCharNumberId);
                // The short format name is added only for formatted paths that are not slaves;
                // every other strip gets NoFunctionId in this slot.
                if (PathRegularityConfig.IsFormattedPath(aRegularity) &&
                    !AssignerRegularityHelper.IsSlaveRegularity(aRegularity))
                {
                    bitmapDisplayFunctionGroup.AddFunction("FormatShortName", null, null, null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    bitmapDisplayFunctionGroup.AddFunction(NoFunctionId);
                }

                // Unlike the other entries, this one is given PerConsole with zeros rather than
                // the strip's own regularity.
                bitmapDisplayFunctionGroup.AddFunction("ChanTileLcdShowType", AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.ControlSurface);

                if (PathRegularityConfig.HasConfigurableSolo(aRegularity))
                {
                    // Feeds 1 and 2 are separate entries that differ only in the fourth argument;
                    // without configurable solo, both slots become NoFunctionId.
                    bitmapDisplayFunctionGroup.AddFunction("ActiveMainSoloFeed", null, null, 1, AssignerFunctionLocation.AudioServer);
                    bitmapDisplayFunctionGroup.AddFunction("ActiveMainSoloFeed", null, null, 2, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    bitmapDisplayFunctionGroup.AddFunction(NoFunctionId);
                    bitmapDisplayFunctionGroup.AddFunction(NoFunctionId);
                }

                // The DSP and snapshot protect slots are chosen independently, and each adds
                // exactly one entry.
                if (PathRegularityConfig.HasDspInterop(aRegularity))
                {
                    bitmapDisplayFunctionGroup.AddFunction("DSPDeallocated", null, null, null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    bitmapDisplayFunctionGroup.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasSnapshotProtect(aRegularity))
                {
                    bitmapDisplayFunctionGroup.AddFunction("PathSnapshotProtect", null, null, null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    bitmapDisplayFunctionGroup.AddFunction(NoFunctionId);
                }

                FunctionGroup soloFunctionGroup =
                    new FunctionGroup(aRegularFgSpecifier.ToFunctionGroupId("ChanTile.SoloFunctions"));
                chanTileStripFunctionGroup.AddFunctionGroup(soloFunctionGroup);

                #region Solo And Fader Dim

                bool isMomentary;
                // The checks run in a fixed precedence: solo in place first, then momentary or
                // plain follow solo, then fader dim, else NoFunctionId. One entry is added in
                // every case. isMomentary is read only after HasSolo returns true.
                if (PathRegularityConfig.HasSolo(aRegularity, out isMomentary))
                {
                    if (PathRegularityConfig.HasSoloInPlace(aRegularity))
                    {
                        soloFunctionGroup.AddFunction("CombinedFollowSoloSIP", null, null, null, AssignerFunctionLocation.ControlSurface);
                    }
                    else
                    {
                        soloFunctionGroup.AddFunction(isMomentary ? "Momentary.Follow.Solo" : "Follow.Solo",
                            null, null, null, AssignerFunctionLocation.ControlSurface);
                    }
                }
                else if (PathRegularityConfig.HasFaderDim(aRegularity))
                {
                    soloFunctionGroup.AddFunction("FaderDim", null, null, null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    soloFunctionGroup.AddFunction(NoFunctionId);
                }

                #endregion

                // Fader mute is added directly to the strip group, between the solo group and the
                // meter group.
                chanTileStripFunctionGroup.AddFunction("FaderMute", null, null, null, AssignerFunctionLocation.AudioServer);

                FunctionGroup meterFunctionGroup =
                    new FunctionGroup(
                        aRegularFgSpecifier.ToFunctionGroupId("ChanTile.MeterFunctions"));
                chanTileStripFunctionGroup.AddFunctionGroup(meterFunctionGroup);

                // The main meter slot and the two dynamics slots are filled independently, so a
                // path can have gate and comp meters without a main meter. The meter group always
                // ends up with three entries.
                if (PathRegularityConfig.HasMeter(aRegularity, true))
                {
                    meterFunctionGroup.AddFunction("Meter", null, null, null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    meterFunctionGroup.AddFunction(NoFunctionId);
                }

                if (PathRegularityConfig.HasDynamics(aRegularity))
                {
                    meterFunctionGroup.AddFunction("GateMeter", null, null, null, AssignerFunctionLocation.AudioServer);
                    meterFunctionGroup.AddFunction("CompMeter", null, null, null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    meterFunctionGroup.AddFunction(NoFunctionId);
                    meterFunctionGroup.AddFunction(NoFunctionId);
                }

                #endregion
            }
        }

        #endregion

        #endregion
    }
}
