using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class TilesGroups : GroupBuilder
    {
        void BuildChanTileBayFunctionGroups()
        {
            // Local wrapper that sends every call to the network-location helper. Unless a
            // location is given, functions are placed at AssignerFunctionLocation.Config.
            static void AddFunction(FunctionGroup group, string functionName, AssignerRegularity? assigner = null, int? index = null, int? assignerRegular = null, AssignerFunctionLocation location = AssignerFunctionLocation.Config)
                => GroupBuilderNetworkLocationHelpers.AddFunction(group, functionName, assigner, index, assignerRegular, location);

            // One top-level group is built for each regular specifier. The regular number of that
            // specifier also sets the strip indices further down.
            var A32Assigners = GetFunctionGroupSpecifiers(AssignerRegularity.Regular);
            // Top level strips group
            foreach (var a32Regular in A32Assigners)
            {
                var stripsGlobalFilled = new FunctionGroup(a32Regular.ToFunctionGroupId("ChanTileBayFunctions"));
                // Function order inside a group sets slot positions, so these NoFunctionId entries
                // hold places open. Removing or reordering any placeholder shifts every function
                // added after it.
                stripsGlobalFilled.AddFunction(NoFunctionId);
                stripsGlobalFilled.AddFunction(NoFunctionId);

                AddFunction(stripsGlobalFilled, $"{nameof(FlipToFaderState)}.{nameof(FlipToFaderState.FlipToFaderFunc)}", location: AssignerFunctionLocation.Group);
                AddFunction(stripsGlobalFilled, "TileShowFollowDetailFn", location: AssignerFunctionLocation.Config);
                AddFunction(stripsGlobalFilled, "QueryManager.QueriedPathLabelFunc", AssignerRegularity.Config, 0, 0, AssignerFunctionLocation.Config);
                AddFunction(stripsGlobalFilled, "QueryManager.QueryState.Bay", location: AssignerFunctionLocation.Config);

                var QuickScroll = new FunctionGroup("QuickScrollSelectorGroup.Default", AssignerRegularity.Regular, a32Regular.Regular);
                stripsGlobalFilled.AddFunctionGroup(QuickScroll, "QuickScrollSelector");
                AddFunction(QuickScroll, "QuickScrollerPrev", AssignerRegularity.Config, 0, 0, AssignerFunctionLocation.Config);
                AddFunction(QuickScroll, "QuickScrollerNext", AssignerRegularity.Config, 0, 0, AssignerFunctionLocation.Config);
                AddFunction(QuickScroll, "QuickScrollerPrevHold", AssignerRegularity.Config, 0, 0, AssignerFunctionLocation.Config);
                AddFunction(QuickScroll, "QuickScrollerNextHold", AssignerRegularity.Config, 0, 0, AssignerFunctionLocation.Config);
                AddFunction(QuickScroll, "QuickScrollerEnter", AssignerRegularity.Config, 0, 0, AssignerFunctionLocation.Config);

                var QuickScrollQueried = new FunctionGroup("QuickScrollSelectorGroup.Queried", AssignerRegularity.Regular, a32Regular.Regular);
                // The queried group gets five empty slots, one for each function added to the
                // default quick-scroll group, so the two groups keep the same shape. It is never
                // added to the bay group here.
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);
                QuickScrollQueried.AddFunction(NoFunctionId);

                // These two empty slots come after the quick-scroll group was attached and keep
                // the layer controls at fixed positions.
                stripsGlobalFilled.AddFunction(NoFunctionId);
                stripsGlobalFilled.AddFunction(NoFunctionId);

                // FlipToFaderFunc is added a second time on purpose; because functions are placed
                // by position, this entry fills a separate slot from the one above.
                AddFunction(stripsGlobalFilled, $"{nameof(FlipToFaderState)}.{nameof(FlipToFaderState.FlipToFaderFunc)}", location: AssignerFunctionLocation.Group);
                AddFunction(stripsGlobalFilled, $"{nameof(FlipToFaderState)}.{nameof(FlipToFaderState.FlipAllFadersFunc)}", location: AssignerFunctionLocation.Group);
                AddFunction(stripsGlobalFilled, "LayerColor");
                AddFunction(stripsGlobalFilled, "LayerCue");
                AddFunction(stripsGlobalFilled, $"PrevLayer", AssignerRegularity.Regular);
                AddFunction(stripsGlobalFilled, $"NextLayer", AssignerRegularity.Regular);
                AddFunction(stripsGlobalFilled, $"ActualTileBankToScreen", AssignerRegularity.Regular);
                AddFunction(stripsGlobalFilled, "Mapped.ScreenFollowSelectMode", AssignerRegularity.Config, 0, 0, AssignerFunctionLocation.Config);
                // Each bank takes four slots in a fixed order: color, an empty slot, name, then
                // call. The total grows with the number of banks returned for
                // AssignerRegularity.Bank.
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Bank))
                {
                    AddFunction(stripsGlobalFilled, "BankColor", AssignerRegularity.Regular, assignerRegular: regular);
                    stripsGlobalFilled.AddFunction(NoFunctionId);
                    AddFunction(stripsGlobalFilled, "BankName", AssignerRegularity.Regular, assignerRegular: regular);
                    AddFunction(stripsGlobalFilled, "BankCall", AssignerRegularity.Regular, assignerRegular: regular);
                }
                // The bank swap group has two fixed calls, then one assign slot for each bank, so
                // its length follows the bank count.
                var swapswitchBank = new FunctionGroup("SwapSwitchGroup.Bank", AssignerRegularity.Regular, a32Regular.Regular);
                stripsGlobalFilled.AddFunctionGroup(swapswitchBank, "SwapSwitchSwapPoint");
                AddFunction(swapswitchBank, "CallSwapBank", AssignerRegularity.Regular);
                AddFunction(swapswitchBank, "CallSwapAllTiles", AssignerRegularity.Regular);
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Bank))
                {
                    AddFunction(swapswitchBank, "AssignSwapBank", AssignerRegularity.Regular, assignerRegular: regular);
                }

                // The tile swap group matches the bank swap group's layout: one press function, an
                // empty slot where the second call would be, then one empty slot per bank. It is
                // never attached to the bay group here.
                var swapswitchTile = new FunctionGroup("SwapSwitchGroup.Tile", AssignerRegularity.Regular, a32Regular.Regular);
                AddFunction(swapswitchTile, "SwapPressTile", AssignerRegularity.Regular);
                swapswitchTile.AddFunction(NoFunctionId);
                foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Bank))
                {
                    swapswitchTile.AddFunction(NoFunctionId);
                }
                //
                //number strips/
                //
                var strips = new FunctionGroup(a32Regular.ToFunctionGroupId("ChanTileBayFunctions.Strips"));
                stripsGlobalFilled.AddFunctionGroup(strips);
                for (int s = 1; s <= 12; s++)
                {
                    // Strips are numbered across bays, so twelve per bay: bay 1 gets 1 to 12, bay
                    // 2 gets 13 to 24, bay 3 gets 25 to 36. Changing the strip count here means
                    // changing both the loop bound and the multiplier.
                    int index = s + (a32Regular.Regular - 1) * 12;
                    // Each strip gets its own group with a global index under
                    // AssignerRegularity.Standard. Per-strip functions are added in panel order:
                    // the two flip functions, then the panel label adaptors, then the fader
                    // encoder adaptors.
                    var strip = new FunctionGroup("ChanTileBayFunctions.Strip", AssignerRegularity.Standard, index);
                    strips.AddFunctionGroup(strip);
                    strip.AddFunction($"{nameof(FlipAndFollowGroupAssigner)}.{nameof(FlipAndFollowGroupAssigner.FlipToFader)}");
                    strip.AddFunction($"{nameof(FlipAndFollowGroupAssigner)}.QueryShowFadersFunc");
                    // Label adaptor functions are placed at TileLabel and not the Config default,
                    // because the name prefix only builds the function name.
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.Title", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.TopLeftSwitch", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.TopLeftLabel", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.Encoder", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.EncoderPress", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.Encoder.Touch", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomLeftSwitch", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomLeftLabel", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomRightSwitch", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_functionPanelLabelAdaptorPrefix}FPAdaptor.BottomRightLabel", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_faderFunctionPanelLabelAdaptorPrefix}FPAdaptor.Encoder", location: AssignerFunctionLocation.TileLabel);
                    AddFunction(strip, $"{s_faderFunctionPanelLabelAdaptorPrefix}FPAdaptor.Encoder.Touch", location: AssignerFunctionLocation.TileLabel);
                }
            }
        }
    }
}
