using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    internal partial class FXFPFunctionsGroups : DetailsFPFunctionsGroupBuilder
    {
        /// <summary>
        /// The effects bay's function panel groups, per rack slot: "BayFPFunctions.FX" with its
        /// "FXSection" swap point (blank until the slot swapper swaps in the loaded effect's
        /// section), the sections that swapper names, and in them the pages and strips that
        /// FXGroupSharedFunctions' selectors swap in. Each page shows the effect's title.
        /// </summary>
        private void BuildFXFunctionPanelBayFunctionGroups()
        {
            foreach (FunctionGroupSpecifier c in GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot))
            {
                FunctionGroup fgBayFunctions = new FunctionGroup(c.ToFunctionGroupId("BayFPFunctions.FX"));
                fgBayFunctions.AddFunctionGroup(BayBlankFPSectionFunctionGroup.Id, "FXSection");

                var sections = new Dictionary<string, FunctionGroup>();
                FunctionGroup Section(string name)
                {
                    FunctionGroup section;
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new FunctionGroup(c.ToFunctionGroupId("FXBayFPSection." + name));
                        sections.Add(name, section);
                    }
                    return section;
                }
                // The pages of a section: the first goes in at the selector's swap point (none when
                // another page is the one shown first).
                void Pages(string name, string title, string pagesSwapPoint, IEnumerable<string> pageNames)
                {
                    bool first = true;
                    foreach (var pageName in pageNames)
                    {
                        var page = CreateStripTitleOnlyFunctionGroup(c.ToFunctionGroupId("FXBayFPPage." + name + "." + pageName), title);
                        if (first && pagesSwapPoint != null)
                        {
                            Section(name).AddFunctionGroup(page, pagesSwapPoint);
                            first = false;
                        }
                    }
                }
                // A page of twelve strips, whose swapped strips (strip number to the groups a
                // selector swaps in there, the first shown) go in at "Strip{n}".
                FunctionGroup StripPage(string pageId, string title, Dictionary<int, string[]> swappedStrips)
                {
                    var page = new FunctionGroup(c.ToFunctionGroupId(pageId));
                    for (int strip = 1; strip <= 12; strip++)
                    {
                        string[] stripIds;
                        if (swappedStrips.TryGetValue(strip, out stripIds))
                        {
                            var stripGroups = stripIds.Select(stripId => stripId == FunctionGroup.BlankFunctionGroupId.Name
                                                                        ? null
                                                                        : CreateStripTitleOnlyFunctionGroup(c.ToFunctionGroupId(stripId), title)).ToArray();
                            if (stripGroups[0] != null)
                            {
                                page.AddFunctionGroup(stripGroups[0], "Strip" + strip);
                            }
                            else
                            {
                                page.AddBlankFunctionGroup("Strip" + strip);
                            }
                        }
                        else if (strip == 1)
                        {
                            page.AddFunctionGroup(CreateStripTitleOnlyFunctionGroup(c.ToFunctionGroupId(pageId + ".1"), title), null);
                        }
                        else
                        {
                            page.AddBlankFunctionGroup(null);
                        }
                    }
                    return page;
                }

                // The sections the slot swapper swaps in, each with its title page.
                foreach (var name in new[]
                         {
                             "NoEffect", "GraphicEQ", "MEQ8", "MEQ16", "MEQ24", "DrawEQ", "ParametricEQ", "Parametric6EQ",
                             "LeVerb", "SimpleDelay", "ShortSimpleDelay", "Multi2TapDelay", "Multi4TapDelay", "MultiTapDelay",
                             "MultiBandComp", "BusComp", "DeEsser", "DynamicEQ", "DynamicEQ1", "DynamicEQ2", "FuncGen",
                             "ReverbHall", "ReverbHallRecordingRoom", "ReverbHallStadium", "ReverbHallCathedral",
                             "ReverbHallTight", "ReverbHallAmbient", "AutoGain4", "AutoGain8", "AutoGain12", "AutoGain16",
                             "AutoGain24", "ChorusVocal", "ChorusStereo", "ChorusGuitar", "ChorusBandSplit", "PhaserClassic",
                             "FlangerClassic", "FlangerEnvelope", "FlangerBandSplit", "FlangerPanning", "TShaper",
                             "FftAnalyser", "ReverbGated", "ReverbPlate", "FenledexMeter", "RackGate", "ReverbDegen",
                             "LissajousPhaseScope", "JellyfishPhaseScope", "AmpCab", "BassAmp", "TapeEcho", "PingPongDelay",
                             "PitchShifter", "Vhd", "Enhancer", "DeNoiser", "ListenMicComp", "StereoMonitoring",
                             "MultiFormatMonitoring", "AutoBPM", "SubSynth", "AutoPan", "TfAnalyser", "SignalDetector",
                             "Blitzer", "PSE",
                         })
                {
                    Section(name);
                }

                // The pages FXGroupSharedFunctions' selectors swap into the sections.
                Pages("GraphicEQ", "Graphic EQ", "GEQPage", Enumerable.Range(1, NumGraphicEQPages).Select(p => p.ToString()));
                foreach (var curMEQEffectsRackType in FxGroups.MEQEffectsRackTypes)
                {
                    var curMEQTypeName = FxGroups.GetMEQTypeName(curMEQEffectsRackType);
                    Pages(curMEQTypeName, curMEQTypeName, "MEQPage", Enumerable.Range(1, NumMEQPages).Select(p => p.ToString()));
                }
                Pages("DrawEQ", "Draw EQ", "DrawEQPage", Enumerable.Range(1, NumDrawEQPages).Select(p => p.ToString()));
                foreach (var curMultiTapDelayEffectsRackType in FxGroups.MultiTapDelayEffectsRackTypes)
                {
                    var curMTDNamePrefix = FxGroups.GetMultiTapDelayTypeName(curMultiTapDelayEffectsRackType);
                    Pages(curMTDNamePrefix, curMTDNamePrefix, "MTDelayPage",
                          Enumerable.Range(1, FxGroups.GetMultiTapDelayNumTaps(curMultiTapDelayEffectsRackType)).Select(p => p.ToString()));
                }
                foreach (var curParametricEQEffectsRackType in FxGroups.ParametricEQEffectsRackTypes)
                {
                    var curPEQNamePrefix = FxGroups.GetParametricEQTypeName(curParametricEQEffectsRackType);
                    Pages(curPEQNamePrefix, curPEQNamePrefix, "PEQPage",
                          Enumerable.Range(1, FxGroups.GetParametricEQNumBands(curParametricEQEffectsRackType)).Select(p => p.ToString()).Concat(new[] { "FFTOverlay" }));
                }
                foreach (var curDynamicEQEffectsRackType in FxGroups.DynamicEQEffectsRackTypes)
                {
                    var n = FxGroups.GetDynamicEQNumBands(curDynamicEQEffectsRackType);
                    if (n >= 2)
                    {
                        var typeName = FxGroups.GetDynamicEQTypeName(curDynamicEQEffectsRackType);
                        var swappedStrips = (n == 2 ? new[] { 3, 4, 5, 6, 7, 8, 9, 10, 12 } : new[] { 1, 3, 4, 5, 6, 7, 8, 9, 10, 12 })
                                            .ToDictionary(s => s, s => Enumerable.Range(1, n).Select(band => $"FXBayFPPage.{typeName}.Band.{s}.Band{band}").ToArray());
                        Section(typeName).AddFunctionGroup(StripPage($"FXBayFPPage.{typeName}.Band", typeName, swappedStrips), "Page");
                        Pages(typeName, typeName, null, new[] { "Threshold", "Range", "Gain" });
                    }
                }
                Pages("MultiBandComp", "Multiband Comp", "MBCompPage", new[] { "1", "2", "3" });
                foreach (var curReverbHallEffectsRackType in FxGroups.ReverbHallEffectsRackTypes)
                {
                    Pages(FxGroups.GetReverbHallTypeName(curReverbHallEffectsRackType), GetReverbHallFunctionPanelTitle(curReverbHallEffectsRackType),
                          "VerbERPage", new[] { "Verb", "ER" });
                }
                Pages("MultiFormatMonitoring", "Multi Format", "Page", new[] { "Main", "Bass" });
                Pages("SubSynth", "SubSynth", "Page", new[] { "Gains" });
                StripPage("FXBayFPPage.SubSynth.Freq", "SubSynth",
                    new Dictionary<int, string[]>
                    {
                        { 5, Enumerable.Range(1, 4).Select(band => $"FXBayFPPage.SubSynth.Freq.5.CentreFreqBand{band}").ToArray() },
                        { 6, Enumerable.Range(1, 4).Select(band => $"FXBayFPPage.SubSynth.Freq.6.BandwidthBand{band}").ToArray() },
                        { 7, Enumerable.Range(1, 4).Select(band => $"FXBayFPPage.SubSynth.Freq.7.GainBand{band}").ToArray() },
                    });
                Section("TfAnalyser").AddFunctionGroup(StripPage("FXBayFPPage.TfAnalyser.Graphs", "TfAnalyser",
                    new[] { 3, 4, 5 }.ToDictionary(s => s, s => new[] { $"FXBayFPPage.TfAnalyser.Graphs.{s}.Main", $"FXBayFPPage.TfAnalyser.Graphs.{s}.Alt" })), "Page");
                Pages("TfAnalyser", "TfAnalyser", null, new[] { "Settings" });
                foreach (var curAutoMixEffectsRackType in FxGroups.AutoGainEffectsRackTypes)
                {
                    if (curAutoMixEffectsRackType != EffectsRackType.Automix &&
                        curAutoMixEffectsRackType != EffectsRackType.AutomixExpander)
                    {
                        var curAutoMixTypeName = FxGroups.GetAutoGainTypeName(curAutoMixEffectsRackType);
                        Pages(curAutoMixTypeName, curAutoMixTypeName, "AutoMixPage",
                              Enumerable.Range(1, FxGroups.GetAutoGainPages(curAutoMixEffectsRackType)).Select(p => p.ToString()));
                    }
                }
                Section("FftAnalyser").AddFunctionGroup(StripPage("FXBayFPPage.FftAnalyser", "FFT Analyser",
                    new Dictionary<int, string[]>
                    {
                        { 9, new[] { "FXBayFPStrip.FftAnalyser.9.ShowMax", "FXBayFPStrip.FftAnalyser.9.SpecgramWipe" } },
                        { 12, new[] { FunctionGroup.BlankFunctionGroupId.Name, "FXBayFPStrip.FftAnalyser.12.UserTime" } },
                    }), null);
                Pages("Blitzer", "Blitzer", "Page", new[] { "Main", "Sidechain" });
            }
        }
    }
}
