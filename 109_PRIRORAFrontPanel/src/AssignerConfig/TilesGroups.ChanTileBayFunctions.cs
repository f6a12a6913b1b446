/*
 * Builds the per-bay channel-tile function groups for the front panel assigner configuration. For
 * each per-bay specifier it creates a top-level group and fills it, in a fixed order, with
 * flip-to-fader, query, layer and bank functions, placeholder entries and nested quick-scroll,
 * swap-switch and strip groups. The strips group holds twelve strip groups per bay, each listing
 * front panel adaptor functions on the control surface. The order of the calls, NoFunctionId
 * entries included, sets where each entry sits in its group.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.Shared.FlipToFader;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class TilesGroups : GroupBuilder
    {
        void BuildChanTileBayFunctionGroups()
        {
            // Local static wrapper that forwards every argument to
            // GroupBuilderNetworkLocationHelpers.AddFunction; being static it cannot capture the
            // loop variables, so every scope value must be passed in. By default it passes no
            // assigner, index or regular and location Here.
            static void AddFunction(FunctionGroup group, string functionName, AssignerRegularity? assigner = null, int? index = null, int? assignerRegular = null, AssignerFunctionLocation location = AssignerFunctionLocation.Here)
                => GroupBuilderNetworkLocationHelpers.AddFunction(group, functionName, assigner, index, assignerRegular, location);

            // One specifier per bay regular; each pass of the loop builds a complete, separate
            // group tree for that bay.
            var A32Assigners = GetFunctionGroupSpecifiers(AssignerRegularity.PerBay);
            // Top level strips group
            foreach (var a32Regular in A32Assigners)
            {
                // The group id is derived from the bay specifier, so each bay gets its own
                // ChanTileBayFunctions group.
                var stripsGlobalFilled = new FunctionGroup(a32Regular.ToFunctionGroupId("ChanTileBayFunctions"));
                // NoFunctionId entries take a place in the sequence without a function, which
                // keeps the later entries at their positions.
                stripsGlobalFilled.AddFunction(NoFunctionId);
                stripsGlobalFilled.AddFunction(NoFunctionId);

                AddFunction(stripsGlobalFilled, $"{nameof(FlipToFaderState)}.{nameof(FlipToFaderState.FlipToFaderFunc)}", location: AssignerFunctionLocation.Here);
                AddFunction(stripsGlobalFilled, "TileShowFollowDetailFn", location: AssignerFunctionLocation.Here);
                // Scoped to the per-console assigner at index 0, regular 0, so every bay's group
                // points at the same console-wide function rather than a per-bay one.
                AddFunction(stripsGlobalFilled, "QueryManager.QueriedPathLabelFunc", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                AddFunction(stripsGlobalFilled, "QueryManager.QueryState.Bay", location: AssignerFunctionLocation.Here);

                // Nested group scoped to this bay's regular at index 0; it is attached under the
                // name QuickScrollSelector and then filled with the five console-wide scroller
                // functions.
                var QuickScroll = new FunctionGroup("QuickScrollSelectorGroup.Default", AssignerRegularity.PerBay, a32Regular.Regular, 0);
                stripsGlobalFilled.AddFunctionGroup(QuickScroll, "QuickScrollSelector");
                AddFunction(QuickScroll, "QuickScrollerPrev", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                AddFunction(QuickScroll, "QuickScrollerNext", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                AddFunction(QuickScroll, "QuickScrollerPrevHold", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                AddFunction(QuickScroll, "QuickScrollerNextHold", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                AddFunction(QuickScroll, "QuickScrollerEnter", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

                // Holds five NoFunctionId entries, the same count as the five scroller functions
                // in the default quick-scroll group.
                var QuickScrollQueried = new FunctionGroup("QuickScrollSelectorGroup.Queried", AssignerRegularity.PerBay, a32Regular.Regular, 0);
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);

                stripsGlobalFilled.AddFunction(NoFunctionId);
                stripsGlobalFilled.AddFunction(NoFunctionId);

                AddFunction(stripsGlobalFilled, $"{nameof(FlipToFaderState)}.{nameof(FlipToFaderState.FlipToFaderFunc)}", location: AssignerFunctionLocation.Here);
                AddFunction(stripsGlobalFilled, $"{nameof(FlipToFaderState)}.{nameof(FlipToFaderState.FlipAllFadersFunc)}", location: AssignerFunctionLocation.Here);
                AddFunction(stripsGlobalFilled, "LayerColor");
                AddFunction(stripsGlobalFilled, "LayerCue");
                // Passing PerBay with no regular leaves the regular to the helper's defaults.
                AddFunction(stripsGlobalFilled, $"PrevLayer", AssignerRegularity.PerBay);
                AddFunction(stripsGlobalFilled, $"NextLayer", AssignerRegularity.PerBay);
                AddFunction(stripsGlobalFilled, $"ActualTileBankToScreen", AssignerRegularity.PerBay);
                AddFunction(stripsGlobalFilled, "Mapped.ScreenFollowSelectMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
                // Each bay regular adds four entries (BankColor, a placeholder, BankName,
                // BankCall), so with two bay regulars this block adds eight entries, all in
                // regular order.
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
                {
                    // The regular selects which bay's bank the function refers to, independent of
                    // the bay that owns this group.
                    AddFunction(stripsGlobalFilled, "BankColor", AssignerRegularity.PerBay, assignerRegular: regular);
                    stripsGlobalFilled.AddFunction(NoFunctionId);
                    AddFunction(stripsGlobalFilled, "BankName", AssignerRegularity.PerBay, assignerRegular: regular);
                    AddFunction(stripsGlobalFilled, "BankCall", AssignerRegularity.PerBay, assignerRegular: regular);
                }
                // Named SwapSwitchSwapPoint in the parent; it holds CallSwapBank, CallSwapAllTiles
                // and one AssignSwapBank per bay regular, so it has two plus the number of bay
                // regulars entries.
                var swapswitchBank = new FunctionGroup("SwapSwitchGroup.Bank", AssignerRegularity.PerBay, a32Regular.Regular, 0);
                stripsGlobalFilled.AddFunctionGroup(swapswitchBank, "SwapSwitchSwapPoint");
                AddFunction(swapswitchBank, "CallSwapBank", AssignerRegularity.PerBay);
                AddFunction(swapswitchBank, "CallSwapAllTiles", AssignerRegularity.PerBay);
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
                {
                    AddFunction(swapswitchBank, "AssignSwapBank", AssignerRegularity.PerBay, assignerRegular: regular);
                }

                // Has the same entry count as the bank swap group: SwapPressTile, one placeholder,
                // then one placeholder per bay regular.
                var swapswitchTile = new FunctionGroup("SwapSwitchGroup.Tile", AssignerRegularity.PerBay, a32Regular.Regular, 0);
                AddFunction(swapswitchTile, "SwapPressTile", AssignerRegularity.PerBay);
                swapswitchTile.AddFunction(NoFunctionId);
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
                {
                    swapswitchTile.AddFunction(NoFunctionId);
                }
                //
                //number strips/
                //
                var strips = new FunctionGroup(a32Regular.ToFunctionGroupId("ChanTileBayFunctions.Strips"));
                // Attached without a name, unlike the quick-scroll and swap-switch groups.
                stripsGlobalFilled.AddFunctionGroup(strips);
                for (int s = 1; s <= 12; s++)
                {
                    // Turns the strip number within the bay into a console-wide strip index:
                    // regular 1 gives 1 to 12, regular 2 gives 13 to 24. This needs Regular to
                    // start at 1 for the first bay to begin at 1.
                    int index = s + (a32Regular.Regular - 1) * 12;
                    // Each strip is a separate group scoped PerRackObject by that console-wide
                    // index, so strips on different bays never share an index.
                    var strip = new FunctionGroup("ChanTileBayFunctions.Strip", AssignerRegularity.PerRackObject, index, 0);
                    strips.AddFunctionGroup(strip);
                    // These two use the group's own AddFunction with a bare name and pass no
                    // regularity or location, unlike the helper calls below.
                    strip.AddFunction($"{nameof(FlipAndFollowGroupAssigner)}.{nameof(FlipAndFollowGroupAssigner.FlipToFader)}");
                    strip.AddFunction($"{nameof(FlipAndFollowGroupAssigner)}.QueryShowFadersFunc");
                    // Ten entries use the function panel adaptor prefix and the last two use the
                    // fader adaptor prefix. All twelve are located on the ControlSurface rather
                    // than Here.
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.Title", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.TopLeftSwitch", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.TopLeftLabel", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.Encoder", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.EncoderPress", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.Encoder.Touch", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomLeftSwitch", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomLeftLabel", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomRightSwitch", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomRightLabel", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_faderFunctionPanelLabelAdaptorPrefix}FPAdaptor.Encoder", location: AssignerFunctionLocation.ControlSurface);
                    AddFunction(strip, $"{s_faderFunctionPanelLabelAdaptorPrefix}FPAdaptor.Encoder.Touch", location: AssignerFunctionLocation.ControlSurface);
                }
            }
        }
    }
}
