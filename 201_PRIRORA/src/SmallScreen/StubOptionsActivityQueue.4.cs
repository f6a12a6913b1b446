/*
 * For each specifier produced by calling DeleteStub on every entry of previousSyncObject, the code
 * builds three encoder pages: aux, stem and master. Whether a page is filled depends on what the
 * specifier's regularity routes to, as reported by PathRegularityConfig. A filled page holds a
 * nested sub-page. For aux and stem, that sub-page gets the colorID group tagged "AllEncoders",
 * and PrintAspect builds one encoder group per parameter. A page that does not apply gets the
 * colorID group directly. PrintAspect makes 12 bus groups of four function slots each, then pads
 * with blank groups up to lockPosition.
 */
using System.CodeDom.Compiler;
using System.Linq;
using PRIRORA.AssignerApi;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform.Addressing;
using PRIRORA.SmallScreen.ControlSurface.ControlTile.View;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

using static PRIRORA.NetworkTypes.AssignerFunctionLocation;

using DualRegularityId = System.Tuple<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.NetworkTypes.AssignerRegularity>;

namespace SmallScreen

{
    internal partial class StubOptionsActivityQueue : GroupBuilder
    {
        private void UpdateClient()
        {
            // The DeleteStub sequences of all entries are flattened into one loop, so an empty
            // previousSyncObject, or entries yielding nothing, build no pages at all.
            foreach (var keywords in previousSyncObject.SelectMany(queryHeader => queryHeader.DeleteStub()))
            {
                var regularity = keywords.Regularity;
                var encoderFunctions = new FunctionGroup(keywords.ToFunctionGroupId("ControlTilePathEncodersFunctions.AuxPage"));
                // Aux and stem checks pass true as the second argument, while the master check
                // passes false.
                if (PRIRORA.UIConfig.PathRegularityConfig.RoutesToAuxes(regularity, true))
                {
                    var encodersPage = new FunctionGroup(keywords.ToFunctionGroupId("ControlTilePathEncodersFunctions.AuxSubPage"));
                    encoderFunctions.AddFunctionGroup(encodersPage, null);
                    encodersPage.AddFunctionGroup(ToolbarResolverActivityQueue.colorID, "AllEncoders");

                    // containsCrosspoint decides whether the pan-style encoders (Pan, Width,
                    // Divergence, FrontRearPan, Depth, LFEGain) get a bottom-row function in their
                    // fourth slot. When it is false they get the empty function there, whereas
                    // Gain always gets "RouteGain".
                    var containsCrosspoint = PRIRORA.UIConfig.PathRegularityConfig.HasCrosspointPanControlToBusRegularity(
                        regularity, AssignerRegularity.VCAGroup);
                    // d becomes PrintAspect's nextReason, so it decides whether the first slot of
                    // every bus group is "RouteIn" or the empty function.
                    var d = PRIRORA.UIConfig.PathRegularityConfig.RoutesToBusRegularity(regularity, AssignerRegularity.VCAGroup);

                    // As an example, this call builds a group identified by
                    // "ControlTilePathEncodersFunctions.Aux.Gain", holding bus groups identified
                    // by "CTPEFuncs.Aux.Gain" with indexes 0 through 11, each paged by
                    // AuxPagingFunction.
                    PrintAspect("ControlTilePathEncodersFunctions.Aux.Gain", keywords, "Aux.Gain", "RouteGain",
                          ImageListActivityQueue.AuxPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Aux.Pan", keywords, "Aux.Pan",
                          containsCrosspoint ? "PanLeftRight" : null, ImageListActivityQueue.AuxPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Aux.Width", keywords, "Aux.Width",
                          containsCrosspoint ? "PanWidth" : null, ImageListActivityQueue.AuxPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Aux.Divergence", keywords, "Aux.Divergence",
                          containsCrosspoint ? "PanDivergence" : null, ImageListActivityQueue.AuxPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Aux.FrontRearPan", keywords, "Aux.FrontRearPan",
                          containsCrosspoint ? "PanFrontRear" : null, ImageListActivityQueue.AuxPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Aux.Depth", keywords, "Aux.Depth",
                          containsCrosspoint ? "PanDepth" : null, ImageListActivityQueue.AuxPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Aux.LFEGain", keywords, "Aux.LFEGain",
                          containsCrosspoint ? "PanLFEGain" : null, ImageListActivityQueue.AuxPagingFunction, d);
                }
                else
                {
                    // When the regularity does not route to auxes, no sub-page or per-parameter
                    // groups are built and the page holds only the colorID group.
                    encoderFunctions.AddFunctionGroup(ToolbarResolverActivityQueue.colorID, null);
                }

                var stemEncoderFunctions = new FunctionGroup(keywords.ToFunctionGroupId("ControlTilePathEncodersFunctions.StemPage"));
                if (PRIRORA.UIConfig.PathRegularityConfig.RoutesToStems(regularity, true))
                {
                    var encodersPage =
                      new FunctionGroup(keywords.ToFunctionGroupId("ControlTilePathEncodersFunctions.StemSubPage"));
                    stemEncoderFunctions.AddFunctionGroup(encodersPage, null);
                    encodersPage.AddFunctionGroup(ToolbarResolverActivityQueue.colorID, "AllEncoders");

                    // The stem block mirrors the aux block, but its crosspoint and bus-routing
                    // checks use DCAGroup where the aux block uses VCAGroup.
                    var containsCrosspoint = PRIRORA.UIConfig.PathRegularityConfig.HasCrosspointPanControlToBusRegularity(
                        regularity, AssignerRegularity.DCAGroup);
                    var d = PRIRORA.UIConfig.PathRegularityConfig.RoutesToBusRegularity(regularity, AssignerRegularity.DCAGroup);
                    PrintAspect("ControlTilePathEncodersFunctions.Stem.Gain", keywords, "Stem.Gain", "RouteGain",
                          ImageListActivityQueue.StemPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Stem.Pan", keywords, "Stem.Pan",
                          containsCrosspoint ? "PanLeftRight" : null, ImageListActivityQueue.StemPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Stem.Width", keywords, "Stem.Width",
                          containsCrosspoint ? "PanWidth" : null, ImageListActivityQueue.StemPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Stem.Divergence", keywords, "Stem.Divergence",
                          containsCrosspoint ? "PanDivergence" : null, ImageListActivityQueue.StemPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Stem.FrontRearPan", keywords, "Stem.FrontRearPan",
                          containsCrosspoint ? "PanFrontRear" : null, ImageListActivityQueue.StemPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Stem.Depth", keywords, "Stem.Depth",
                          containsCrosspoint ? "PanDepth" : null, ImageListActivityQueue.StemPagingFunction, d);
                    PrintAspect("ControlTilePathEncodersFunctions.Stem.LFEGain", keywords, "Stem.LFEGain",
                          containsCrosspoint ? "PanLFEGain" : null, ImageListActivityQueue.StemPagingFunction, d);
                }
                else
                {
                    stemEncoderFunctions.AddFunctionGroup(ToolbarResolverActivityQueue.colorID, null);
                }

                var masterEncoderFunctions = new FunctionGroup(keywords.ToFunctionGroupId("ControlTilePathEncodersFunctions.MasterPage"));
                if (PRIRORA.UIConfig.PathRegularityConfig.RoutesToMasters(regularity, false))
                {
                    var encodersPage =
                      new FunctionGroup(keywords.ToFunctionGroupId("ControlTilePathEncodersFunctions.MasterSubPage"));
                    masterEncoderFunctions.AddFunctionGroup(encodersPage, null);

                    // The master encoders call PrintAspect with the default nextReason of true, so
                    // every master bus group starts with "RouteIn". A null timerMap leaves its
                    // fourth slot empty. Unlike the aux and stem calls, the returned group is
                    // added to the sub-page here.
                    encodersPage.AddFunctionGroup(
                      PrintAspect("ControlTilePathEncodersFunctions.Master", keywords, "Master", null,
                                ImageListActivityQueue.MasterPagingFunction), null);
                }
                else
                {
                    masterEncoderFunctions.AddFunctionGroup(ToolbarResolverActivityQueue.colorID, null);
                }
            }
        }

        /// <summary>
        /// Returns a new group whose id comes from queryHeader. firstUserData names the bus groups
        /// and timerMap names the optional fourth-slot function. nodeLength is the paging function
        /// given to each bus group, and nextReason chooses the first slot's content.
        /// </summary>
        private FunctionGroup PrintAspect(string queryHeader, FunctionGroupSpecifier currentKeywords, string firstUserData,
                                        string timerMap, PagingFunction nodeLength, bool nextReason = true)
        {
            var encoders = new FunctionGroup(currentKeywords.ToFunctionGroupId(queryHeader));

            // Exactly 12 bus groups are created, and the loop index is passed to ToFunctionGroupId
            // so each one gets a distinct id.
            for (var i = 0; i < 12; i++)
            {
                var bus = new BusPageFunctionGroup(currentKeywords.ToFunctionGroupId("CTPEFuncs." + firstUserData, i),
                                                   nodeLength);
                encoders.AddFunctionGroup(bus, null);
                if (nextReason)
                {
                    // The first slot is placed in the tile's bottom row; the same placement is
                    // used for the fourth slot.
                    bus.AddFunction("RouteIn", null, null, -2, locationInGroup: AssignerTileBottomRow);
                }
                else
                {
                    bus.AddFunction(NoFunctionId);
                }
                // Slots two and three are always empty, so each bus group's layout is first slot,
                // two blanks, then the timerMap slot.
                bus.AddFunction(NoFunctionId);
                bus.AddFunction(NoFunctionId);

                // Both a null and an empty timerMap produce the empty function rather than a named
                // one.
                if (string.IsNullOrEmpty(timerMap))
                {
                    bus.AddFunction(NoFunctionId);
                }
                else
                {
                    bus.AddFunction(timerMap, null, null, -2, locationInGroup: AssignerTileBottomRow);
                }
            }

            // Blank groups fill positions 12 up to lockPosition. With a lockPosition of 16 this
            // adds 4 blanks, and a lockPosition of 12 or less adds none.
            for (var i = 12; i < lockPosition; i++)
            {
                encoders.AddBlankFunctionGroup(null);
            }

            return encoders;
        }
    }
}
