using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.SmallScreen.AssignerConfig;

namespace SmallScreen
{
    // Written from its callers (no file held this step): the insert pages that the insert selector
    // (CloseDeployment) swaps into each path's insert page, and the page, band and view selectors of
    // EffectsGroupSharedFunctions swap within.
    partial class PaneTokenDriveConverter : GroupBuilder
    {
        /// <summary>
        /// Builds the insert pages. On each path the insert page holds the blank page at the
        /// "EffectGroup" point, which the insert selector swaps for the page of the effect in the
        /// focused insert's rack slot. Per rack slot, one page per effect type: fifteen slots, four
        /// entries each; paged effects hold their first page at the point their selector swaps.
        /// </summary>
        private void BatchBuildDrive()
        {
            foreach (FunctionGroupSpecifier specifier in PaneTokenDriveRegularityArray.SelectMany(QuoteActivity))
            {
                FunctionGroup insertPage = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.InsertPage"));
                // Only paths with two inserts get the selector's swap point; the others show the
                // not-available page, as the other pages do.
                if (PathRegularityConfig.HasTwoInserts(specifier.Regularity))
                    insertPage.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable, "EffectGroup");
                else
                    insertPage.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
            }

            foreach (FunctionGroupSpecifier specifier in QuoteActivity(AssignerRegularity.PerRackSlot))
            {
                foreach (string page in InsertPages)
                    InsertPage(specifier, page);

                PagedInsertPage(specifier, "GEQ", "GEQPage", EffectsGroupSharedFunctions.NumGraphicEqPages);
                foreach (int bands in EffectsGroupSharedFunctions.MEqTypes.Keys)
                    PagedInsertPage(specifier, "MEQ" + bands, "MEQPage", EffectsGroupSharedFunctions.NumMEqPages);
                PagedInsertPage(specifier, "DrawEQ", "DrawEQPage", EffectsGroupSharedFunctions.NumDrawEqPages);
                PagedInsertPage(specifier, "ParametricEQ", "PEQPage", EffectsGroupSharedFunctions.NumParametricEqPages);
                PagedInsertPage(specifier, "MultiBandComp", "MBCompPage", EffectsGroupSharedFunctions.NumMultiBandCompBands);
                // Two taps a page, four channels a page: one page needs no selector.
                foreach (var delay in EffectsGroupSharedFunctions.MultiTapDelayTypes)
                    PagedInsertPage(specifier, delay.Value.ToString(), "MTDelayPage", delay.Key / 2);
                foreach (var autoMix in EffectsGroupSharedFunctions.AutoMixTypes)
                    PagedInsertPage(specifier, autoMix.Value.ToString(), "AutoGainPage", autoMix.Key / 4);
                foreach (var dynamicEq in EffectsGroupSharedFunctions.DynamicEqTypes)
                {
                    string name = "ControlTilePathEncodersFunctions.Ins." + dynamicEq.Value;
                    if (dynamicEq.Key == 1)
                    {
                        InsertPage(specifier, dynamicEq.Value.ToString());
                        continue;
                    }
                    FunctionGroup bandPage = new FunctionGroup(specifier.ToFunctionGroupId(name));
                    bandPage.AddFunctionGroup(specifier.ToFunctionGroupId(name + ".Band1"), "Band");
                    for (int band = 1; band <= dynamicEq.Key; band++)
                        ExtractVector(new FunctionGroup(specifier.ToFunctionGroupId(name + ".Band" + band)));
                }

                // The transfer function analyser: its view selector swaps L1, the impulse
                // response's visibility fills L6, R6, B1 and B2.
                FunctionGroup tfAnalyser = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Ins.TfAnalyser"));
                FunctionGroup tfContent = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Ins.TfAnalyser.Content"));
                tfAnalyser.AddFunctionGroup(tfContent);
                tfContent.AddFunctionGroup(InsertRow(specifier, "CTPEFuncs.Ins.TfAnalyser.L1.Main", null, null), "L1");
                InsertRow(specifier, "CTPEFuncs.Ins.TfAnalyser.L1.Alt", null, null);
                for (int slot = 2; slot <= NumberOfPaneTokenDriveParamDials; slot++)
                {
                    string slotName = SlotName(slot);
                    if (slotName == "L6" || slotName == "R6" || slotName == "B1" || slotName == "B2")
                    {
                        tfContent.AddBlankFunctionGroup(slotName);
                        InsertRow(specifier, "CTPEFuncs.Ins.TfAnalyser." + slotName, null, null);
                    }
                    else
                        tfContent.AddBlankFunctionGroup();
                }

                // The FFT analyser: its page selector swaps L1, L6 and B3 between the line page
                // (show max at L6) and the spectrogram page.
                FunctionGroup fftAnalyser = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Ins.FPPO"));
                FunctionGroup fftContent = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Ins.FPPO.Content"));
                fftAnalyser.AddFunctionGroup(fftContent);
                InsertRow(specifier, "CTPEFuncs.Ins.FPPO.Content.L1.SpecgramClear", null, null);
                InsertRow(specifier, "CTPEFuncs.Ins.FPPO.Content.L6.SpecgramWipe", "FFTAnalyserSpecgramWipe", null);
                InsertRow(specifier, "CTPEFuncs.Ins.FPPO.Content.B3.UserTime", null, "FFTAnalyserUserTime");
                for (int slot = 1; slot <= NumberOfPaneTokenDriveParamDials; slot++)
                {
                    string slotName = SlotName(slot);
                    if (slotName == "L6")
                        fftContent.AddFunctionGroup(InsertRow(specifier, "CTPEFuncs.Ins.FPPO.Content.L6.ShowMax", "FFTAnalyserShowMax", null), slotName);
                    else if (slotName == "L1" || slotName == "B3")
                        fftContent.AddBlankFunctionGroup(slotName);
                    else
                        fftContent.AddBlankFunctionGroup();
                }
            }
        }

        /// <summary>
        /// The one-page insert pages the insert selector names that no selector pages.
        /// </summary>
        private static readonly string[] InsertPages = new[]
        {
            "NoEffect", "RackGate", "DegenerativeReverb", "FuncGen", "ReverbHall", "ReverbHallRecordingRoom",
            "ReverbHallStadium", "ReverbHallCathedral", "ReverbHallTight", "ReverbHallAmbient", "GatedReverb", "LeVerb",
            "PlateVerb", "Parametric6EQ", "SimpleDelay", "ShortSimpleDelay", "BusComp", "TShaper", "DeEsser", "BSChorus",
            "GuitarChorus", "StereoChorus", "VocalChorus", "BSFlanger", "ClassicFlanger", "EnvelopeFlanger",
            "PanningFlanger", "ClassicPhaser", "DeNoiser", "PitchShifter", "VHD", "Enhancer", "LMC", "FenledexMeter",
            "LissajousPhaseScope", "JellyfishPhaseScope", "AmpCab", "BassAmp", "TapeEcho", "PingPongDelay",
            "StereoMonitoring", "MultiFormatMonitoring", "AutoBpm", "SubSynth", "AutoPan", "SignalDetector", "Blitzer",
            "PSE",
        };

        /// <summary>
        /// A one-page insert page: the rows of the functions FreeGroup adds for its rack type
        /// (the switch first, the value it acts on last), then blanks up to fifteen slots.
        /// </summary>
        private FunctionGroup InsertPage(FunctionGroupSpecifier specifier, string page)
        {
            FunctionGroup insertPage = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Ins." + page));
            FunctionGroup slots = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Ins." + page + ".Content"));
            insertPage.AddFunctionGroup(slots);
            string[][] rows;
            if (!InsertPageRows.TryGetValue(page, out rows))
            {
                ExtractVector(slots);
                return insertPage;
            }
            for (int row = 0; row < rows.Length; row++)
                slots.AddFunctionGroup(InsertRow(specifier, "CTPEFuncs.Ins." + page + "." + SlotName(row + 1), rows[row][0], rows[row][1], rows[row].Length > 2 ? int.Parse(rows[row][2]) : 0));
            for (int slot = rows.Length + 1; slot <= NumberOfPaneTokenDriveParamDials; slot++)
                slots.AddBlankFunctionGroup();
            return insertPage;
        }

        /// <summary>
        /// The switch (first entry) and value (fourth entry) of each row, by page, from the
        /// functions FreeGroup makes for the rack type; a third item is the function index.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string[][]> InsertPageRows = new System.Collections.Generic.Dictionary<string, string[][]>
        {
            { "SimpleDelay", new[] { new[] { "TapTempoFunction.SimpleDelayDelayTime", "SimpleDelayDelayTime" } } },
            { "ShortSimpleDelay", new[] { new[] { "TapTempoFunction.ShortSimpleDelayDelayTime", "ShortSimpleDelayDelayTime" } } },
            { "ReverbHall", new[] { new[] { "ReverbHallERTypeCycle", "ReverbHallERType" } } },
            { "PingPongDelay", new[] { new[] { "TapTempoFunction.PingPongDelayDelayTime", "PingPongDelayDelayTime" } } },
            { "Multi2TapDelay", new[] { new[] { "TapTempoFunction.Multi2TapDelayDelayTime", "Multi2TapDelayDelayTime", "1" }, new[] { "TapTempoFunction.Multi2TapDelayDelayTime", "Multi2TapDelayDelayTime", "2" } } },
            { "TapeEcho", new[] { new[] { "TapTempoFunction.TapeEchoTime", "TapeEchoTime" } } },
            { "BusComp", new[] { new[] { "BusCompCycleAttack", "BusCompAttack" }, new[] { "BusCompCycleRelease", "BusCompRelease" }, new[] { "BusCompCycleRatio", "BusCompRatio" } } },
            { "StereoMonitoring", new[] { new[] { "Momentary.StereoMonitoringInvertLeft", null } } },
            { "MultiFormatMonitoring", new[] { new[] { "Momentary.MultiFormatMonitoringInvertLeft", null } } },
            { "AutoPan", new[] { new[] { "TapTempoFunction.AutoPanDelayTime", "AutoPanDelayTime" } } },
        };

        /// <summary>
        /// A page in pages: the first page at the selector's swap point, each page fifteen slots;
        /// a single page is a one-page insert page.
        /// </summary>
        private void PagedInsertPage(FunctionGroupSpecifier specifier, string page, string swapPoint, int pages)
        {
            if (pages <= 1)
            {
                InsertPage(specifier, page);
                return;
            }
            string name = "ControlTilePathEncodersFunctions.Ins." + page;
            FunctionGroup pagedGroup = new FunctionGroup(specifier.ToFunctionGroupId(name));
            pagedGroup.AddFunctionGroup(specifier.ToFunctionGroupId(name + ".1"), swapPoint);
            for (int number = 1; number <= pages; number++)
            {
                FunctionGroup pageGroup = new FunctionGroup(specifier.ToFunctionGroupId(name + "." + number));
                // The multi-tap delays' pages hold their two taps' tap tempo rows.
                if (page.EndsWith("TapDelay"))
                {
                    for (int tap = number * 2 - 1; tap <= number * 2; tap++)
                        pageGroup.AddFunctionGroup(InsertRow(specifier, "CTPEFuncs.Ins." + page + "." + number + "." + SlotName(tap - number * 2 + 2), "TapTempoFunction." + page + "DelayTime", page + "DelayTime", tap));
                    for (int slot = 3; slot <= NumberOfPaneTokenDriveParamDials; slot++)
                        pageGroup.AddBlankFunctionGroup();
                }
                else
                    ExtractVector(pageGroup);
            }
        }

        /// <summary>
        /// One slot row of four entries: a switch first, a value last, NoFunctionId between.
        /// </summary>
        private FunctionGroup InsertRow(FunctionGroupSpecifier specifier, string name, string switchFunction, string valueFunction, int index = 0)
        {
            FunctionGroup row = new FunctionGroup(specifier.ToFunctionGroupId(name));
            if (switchFunction == null)
                row.AddFunction(NoFunctionId);
            else
                row.AddFunction(switchFunction, default(AssignerRegularity?), default(int?), index, AssignerFunctionLocation.Here);
            row.AddFunction(NoFunctionId);
            row.AddFunction(NoFunctionId);
            if (valueFunction == null)
                row.AddFunction(NoFunctionId);
            else
                row.AddFunction(valueFunction, default(AssignerRegularity?), default(int?), index, AssignerFunctionLocation.Here);
            return row;
        }

        /// <summary>
        /// Slots 1 to 6 are L1 to L6, 7 to 12 R1 to R6, 13 to 15 B1 to B3.
        /// </summary>
        private static string SlotName(int slot)
        {
            return slot <= 6 ? "L" + slot : slot <= 12 ? "R" + (slot - 6) : "B" + (slot - 12);
        }
    }
}
