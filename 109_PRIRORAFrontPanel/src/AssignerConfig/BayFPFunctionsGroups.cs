/*
 * Builds the bay function-panel layout for each function-group specifier of every path regularity.
 * For each specifier it assembles a tree of FunctionGroup sections and pages, and every page it
 * builds holds exactly twelve strip slots. Each slot is a switch, an encoder, a combined
 * switch-and-encoder, or a blank. PathRegularityConfig queries on the specifier's regularity
 * decide which slots get a real function and which stay blank, so strip positions do not shift
 * between regularities. BuildHelperFunctions creates one paging function per bus regularity and
 * stores it in m_pagingFunctions. The Aux, Stem and Master bays built later read those entries, so
 * the helper step must run first or the dictionary lookup throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.FrontPanel.AssignerConfig;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.Utils;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Derives from DetailsFPFunctionsGroupBuilder and contributes through three overrides. It adds
    /// no control groups of its own. It adds the bay function groups on top of the base groups, and
    /// it builds the bus paging functions as helper functions.
    /// </summary>
    class BayFPFunctionsGroups : DetailsFPFunctionsGroupBuilder
    {
        public BayFPFunctionsGroups()
            : base()
        {
        }
        /// <summary>
        /// Bus regularities that get a full bay of route, gain and pan slots. The same array drives
        /// both BuildBusPagingFunctions and the bus bay loop, so any regularity added here needs a
        /// matching paging function, or the bay loop's dictionary lookup fails. Array order also
        /// sets the order in which the bus bays are built.
        /// </summary>
        private static readonly AssignerRegularity[] s_fullBusRegularities = { AssignerRegularity.PerAux, AssignerRegularity.PerStem, AssignerRegularity.PerMaster };
        
        /// <summary>
        /// Holds one paging function per bus regularity. BuildBusPagingFunctions writes it, and the
        /// bus bay loop only reads it. A regularity that BuildBusPagingFunctions skips has no entry
        /// here, and indexing it throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, PagingFunction> m_pagingFunctions = new Dictionary<AssignerRegularity, PagingFunction>();
        
        /// <summary>
        /// The body is empty and base.BuildControlGroups is not called, so this builder adds no
        /// control groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
        }

        protected override void BuildFunctionGroups()
        {
            // The base function groups are built first, and the per-specifier bay layouts are
            // added after them.
            base.BuildFunctionGroups();
            BuildPathFunctionPanelBayFunctionGroups();
        }

        protected override void BuildHelperFunctions()
        {
            // Only the bus paging functions are built here, because base.BuildHelperFunctions is
            // not called. The bus bays in BuildPathFunctionPanelBayFunctionGroups look up the
            // entries this stores in m_pagingFunctions.
            BuildBusPagingFunctions();
        }

        /// <summary>
        /// Builds the bay sections for each specifier in a fixed order: fader, all-pass/delay, EQ,
        /// dynamics, panner, inserts A and B, input, mute-group/VCA, config, external control, then
        /// aux, stem and master buses. Every id comes from c.ToFunctionGroupId with a relative
        /// name, so the same relative names repeat for each specifier and are told apart through c.
        /// Strip ids end in the slot number on most pages, so "BayFPStrip.Fader.9" is slot 9 of the
        /// fader page.
        /// </summary>
        private void BuildPathFunctionPanelBayFunctionGroups()
        {
            // SelectMany flattens the specifier lists of all path regularities into one sequence.
            // A regularity that yields no specifiers gets no bays at all.
            foreach (FunctionGroupSpecifier c in PathRegularityConfig.AllPathRegularities.SelectMany(curRegularity => GroupBuilder.GetFunctionGroupSpecifiers(curRegularity)))
            {
                // e is the same value as c.Regularity, and the code below uses both forms
                // interchangeably.
                AssignerRegularity e = c.Regularity;
                FunctionGroup fgBayFunctions = new FunctionGroup(c.ToFunctionGroupId("BayFPFunctions.Path"));
                // The path's top group gets the shared blank section, referenced by its Id and
                // labelled "Section". Null is passed wherever no label is wanted.
                fgBayFunctions.AddFunctionGroup(BayBlankFPSectionFunctionGroup.Id, "Section");

                #region Faders Bay
                {
                    FunctionGroup fgBaySectionFader = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.Fader"));
                    FunctionGroup fgBayPageFader = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.Fader"));
                    // The fader section holds a single page, and that page is added without a
                    // label.
                    fgBaySectionFader.AddFunctionGroup(fgBayPageFader, null);
                    
                    // Slots 1 and 2 of the fader page are blank.
                    fgBayPageFader.AddBlankFunctionGroup(null);
                    fgBayPageFader.AddBlankFunctionGroup(null);

                    #region Solo
                    // Slots 3 and 4 hold the solo-in-place isolate and press-hold switches.
                    // Without solo-in-place they become two blanks, so that mute still lands on
                    // slot 6.
                    if (PathRegularityConfig.HasSoloInPlace(c.Regularity))
                    {
                        fgBayPageFader.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.3"), "Fader", "SIPIsolate"), null);
                        fgBayPageFader.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.4"), "Fader", "PressHold.SIP"), null);
                    }
                    else
                    {
                        fgBayPageFader.AddBlankFunctionGroup(null);
                        fgBayPageFader.AddBlankFunctionGroup(null);
                    }
                    AssignerFunctionLocation soloFunctionLocation;
                    // Slot 5. HasSolo also reports through isMomentary whether solo is momentary.
                    // A momentary solo uses "Momentary.Solo" at AssignerFunctionLocation.Here;
                    // otherwise "Solo" at AudioServer is used. The assignment inside the argument
                    // list both stores the location in soloFunctionLocation and passes it on.
                    // Without solo the slot is blank.
                    if (PathRegularityConfig.HasSolo(c.Regularity, out bool isMomentary))
                    {
                        fgBayPageFader.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.5"),
                            "Fader",
                            (isMomentary ? "Momentary.Solo" : "Solo"),
                            null,
                            null,
                            null,
                            soloFunctionLocation = isMomentary ? AssignerFunctionLocation.Here : AssignerFunctionLocation.AudioServer), null);
                    }
                    else
                    {
                        fgBayPageFader.AddBlankFunctionGroup(null);
                    }
                    #endregion
                    #region Mute
                    // Slot 6 (mute switch) and slot 7 (gain encoder) are added for every
                    // specifier, with no regularity check.
                    fgBayPageFader.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.6"), "Fader", "FaderMute"), null);
                    #endregion
                    #region Gain
                    fgBayPageFader.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.7"), "Fader", "FaderGain"), null);
                    #endregion
                    // Slot 8 is blank.
                    fgBayPageFader.AddBlankFunctionGroup(null);
                    #region TB & DIM/ATTEN
                    // Slots 9 and 10 hold the talkback inject dim encoder and momentary talkback
                    // switch when the regularity has talkback inject. Otherwise they hold the
                    // fader dim level and dim switch, or two blanks. Talkback takes precedence
                    // when both features exist. Both branches reuse the ids Fader.9 and Fader.10.
                    if (PathRegularityConfig.HasTalkbackInject(c.Regularity))
                    {
                        fgBayPageFader.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.9"), "TB", "TalkbackInjectDim"), null);
                        fgBayPageFader.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.10"), "TB", "MomentaryTalkbackSwitch"), null);
                    }
                    else if(PathRegularityConfig.HasFaderDim(c.Regularity))
                    {
                        fgBayPageFader.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.9"), "Fader", "FaderDimLevel"), null);
                        fgBayPageFader.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.10"), "Fader", "FaderDim"), null);
                    }
                    else
                    {
                        fgBayPageFader.AddBlankFunctionGroup(null);
                        fgBayPageFader.AddBlankFunctionGroup(null);
                    }
                    #endregion
                    #region SoloBusReactiveDim
                    // Slot 11 is the auto fader dim switch, which uses switch function index 2, or
                    // a blank. The blank added next becomes slot 12 and completes the twelve.
                    if (PathRegularityConfig.HasFaderAutoSoloDim(c.Regularity))
                    {
                        fgBayPageFader.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Fader.11"), "Fader", "SoloBusActiveAutoFaderDim", switchFunctionIndex: 2), null);
                    }
                    else
                    {
                        fgBayPageFader.AddBlankFunctionGroup(null);
                    }
                    #endregion
                    fgBayPageFader.AddBlankFunctionGroup(null);
                }
                #endregion

                #region All Pass & Delay Bay
                // The all-pass/delay section gets a real page when either feature exists. A
                // regularity with only one of the two features still gets the page, with the
                // missing feature's slots blanked.
                FunctionGroup fgBaySectionAllPassDelay = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.AllPassDelay"));
                {
                    if (PathRegularityConfig.HasAllPass(c.Regularity) || PathRegularityConfig.HasDelay(c.Regularity))
                    {
                        FunctionGroup fgBayPageAllPassDelay = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.AllPassDelay"));
                        fgBaySectionAllPassDelay.AddFunctionGroup(fgBayPageAllPassDelay, null);
                        #region Time, Dist, Dec, Inc
                        // Slots 1 to 5 hold the delay time mode, distance mode, decrement and
                        // increment switches, followed by the delay encoder. The loop in the else
                        // branch only counts out five blanks, and its index is not used.
                        if (PathRegularityConfig.HasDelay(c.Regularity))
                        {
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.1"), "Delay", "DelayModeTime"), null);
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.2"), "Delay", "DelayModeDistance"), null);
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.3"), "Delay", "DelayDec"), null);
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.4"), "Delay", "DelayInc"), null);
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.5"), "Delay", "Delay"), null);                        
                        }
                        else
                        {
                            for (int i = 1; i <= 5; i++)
                                fgBayPageAllPassDelay.AddBlankFunctionGroup(null);
                        }
                        // Slot 6 is a blank that separates the delay controls from the all-pass
                        // controls.
                        fgBayPageAllPassDelay.AddBlankFunctionGroup(null);
                        #endregion
                        #region AP Type, AP Freq, AP Q
                        // Slots 7 to 9 hold the all-pass type switch and the frequency and Q
                        // encoders, all with function index 1. The fallback loop runs i from 7 to
                        // 9 only to produce three blanks.
                        if (PathRegularityConfig.HasAllPass(c.Regularity))
                        {
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.7"), "All Pass", "AllPassTypeSecondOrder", switchFunctionIndex: 1), null);
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.8"), "All Pass", "AllPassFreq", encoderFunctionIndex: 1), null);
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.9"), "All Pass", "AllPassQ", encoderFunctionIndex: 1), null);
                        }
                        else
                        {
                            for (int i = 7; i <= 9; i++)
                                fgBayPageAllPassDelay.AddBlankFunctionGroup(null);
                        }
                        // Slot 10 is blank.
                        fgBayPageAllPassDelay.AddBlankFunctionGroup(null);
                        #endregion
                        #region Input Switch, Phase Switch
                        // Slot 11 is the delay-in switch and slot 12 is the all-pass-in switch.
                        // Each slot is blanked on its own, depending on which feature the
                        // regularity has.
                        if (PathRegularityConfig.HasDelay(c.Regularity))
                        {
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.11"), "Delay", "DelayIn"), null);
                        }
                        else
                        {
                            fgBayPageAllPassDelay.AddBlankFunctionGroup(null);
                        }
                        if (PathRegularityConfig.HasAllPass(c.Regularity))
                        {
                            fgBayPageAllPassDelay.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.AllPassDelay.12"), "All Pass", "AllPassIn"), null);
                        }
                        else
                        {
                            fgBayPageAllPassDelay.AddBlankFunctionGroup(null);
                        }
                        #endregion
                    }
                    else
                    {
                        // When the regularity has neither feature, the section takes the shared
                        // blank page instead of a page of twelve blanks.
                        fgBaySectionAllPassDelay.AddFunctionGroup(BayBlankFPPageFunctionGroup, null);
                    }
                }
                #endregion

                #region Equalization Bay
                FunctionGroup fgBaySectionEQ = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.EQ"));
                {
                    // Without EQ, the section gets the shared blank page (the else branch). With
                    // EQ, it gets a front page, two filter pages and four band pages, all of which
                    // share some slot instances.
                    if (PathRegularityConfig.HasEQ(c.Regularity))
                    {
                        // Whatever the variable names suggest, these four per-strip, locally
                        // handled switches select the band 1 to 4 pages. Each is created once per
                        // specifier, and the same instance fills slots 2 to 5 of the front page,
                        // both filter pages and all four band pages.
                        FunctionGroup fgBayPageEQ_FrequencyAndEqIn = CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.AllPages.2"), "", "SelectBayFunctionPanelEQBand1Page", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here);
                        FunctionGroup fgBayPageEQ_QAndFftIn = CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.AllPages.3"), "", "SelectBayFunctionPanelEQBand2Page", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here);
                        FunctionGroup fgBayPageEQ_GainAndHpfIn = CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.AllPages.4"), "", "SelectBayFunctionPanelEQBand3Page", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here);
                        FunctionGroup fgBayPageEQ_ResetAndLpfIn = CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.AllPages.5"), "", "SelectBayFunctionPanelEQBand4Page", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here);
                        // The filters-in and EQ-in switches are also created once and reused as
                        // slots 11 and 12 of every EQ page.
                        FunctionGroup fgBayPageEQ_FilterPageHpfIn = CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.AllPages.11"), "Filters", "FilterIn");
                        FunctionGroup fgBayPageEQ_EQPageEQIn = CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.AllPages.12"), "EQ", "EQIn");

                        // The front page has the filter-page select in slot 1 and the band selects
                        // in slots 2 to 5. Slot 8 is the FFT overlay offset encoder. Slots 6, 7, 9
                        // and 10 are blank.
                        FunctionGroup fgBayPageEQ_Frontpage = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.EQ.FFT"));
                        fgBayPageEQ_Frontpage.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.AllPages.1"), "", "SelectBayFunctionPanelEQFiltersPage.LpfOrHpf", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here), null);
                        fgBayPageEQ_Frontpage.AddFunctionGroup(fgBayPageEQ_FrequencyAndEqIn, null);
                        fgBayPageEQ_Frontpage.AddFunctionGroup(fgBayPageEQ_QAndFftIn, null);
                        fgBayPageEQ_Frontpage.AddFunctionGroup(fgBayPageEQ_GainAndHpfIn, null);
                        fgBayPageEQ_Frontpage.AddFunctionGroup(fgBayPageEQ_ResetAndLpfIn, null);
                        fgBayPageEQ_Frontpage.AddBlankFunctionGroup(null);
                        fgBayPageEQ_Frontpage.AddBlankFunctionGroup(null);
                        fgBayPageEQ_Frontpage.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.FFTOfst.8"), "FFT", "FFTOverlayOffset"), null);
                        fgBayPageEQ_Frontpage.AddBlankFunctionGroup(null);
                        fgBayPageEQ_Frontpage.AddBlankFunctionGroup(null);
                        fgBayPageEQ_Frontpage.AddFunctionGroup(fgBayPageEQ_FilterPageHpfIn, null);
                        fgBayPageEQ_Frontpage.AddFunctionGroup(fgBayPageEQ_EQPageEQIn, null);

                        // Builds two filter pages that differ only in slot 1. Both pages carry the
                        // frequency encoder labelled "HPF" with function index 1 in slot 7, and
                        // the one labelled "LPF" with index 2 in slot 9, whichever page is being
                        // built.
                        foreach (string filterPage in new string[] { "HPF", "LPF" })
                        {
                            FunctionGroup fgBayPageEQ_Filter = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.EQ." + filterPage));
                            // Only the HPF page is added to the EQ section, under the "Page"
                            // label. Its slot 1 uses the LpfOrHpf select function, while the LPF
                            // page's slot 1 uses HpfOrLpf.
                            if (filterPage == "HPF")
                            {
                                fgBaySectionEQ.AddFunctionGroup(fgBayPageEQ_Filter, "Page");

                                fgBayPageEQ_Filter.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ." + filterPage + ".1"), "", "SelectBayFunctionPanelEQFiltersPage.LpfOrHpf", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here), null);
                            }
                            else
                            {
                                fgBayPageEQ_Filter.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ." + filterPage + ".1"), "", "SelectBayFunctionPanelEQFiltersPage.HpfOrLpf", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here), null);
                            }
                            fgBayPageEQ_Filter.AddFunctionGroup(fgBayPageEQ_FrequencyAndEqIn, null);
                            fgBayPageEQ_Filter.AddFunctionGroup(fgBayPageEQ_QAndFftIn, null);
                            fgBayPageEQ_Filter.AddFunctionGroup(fgBayPageEQ_GainAndHpfIn, null);
                            fgBayPageEQ_Filter.AddFunctionGroup(fgBayPageEQ_ResetAndLpfIn, null);
                            fgBayPageEQ_Filter.AddBlankFunctionGroup(null);
                            fgBayPageEQ_Filter.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ." + filterPage + ".7"), "HPF", "FilterFreq", encoderFunctionIndex: 1), null);
                            fgBayPageEQ_Filter.AddBlankFunctionGroup(null);
                            fgBayPageEQ_Filter.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ." + filterPage + ".9"), "LPF", "FilterFreq", encoderFunctionIndex: 2), null);
                            fgBayPageEQ_Filter.AddBlankFunctionGroup(null);
                            fgBayPageEQ_Filter.AddFunctionGroup(fgBayPageEQ_FilterPageHpfIn, null);
                            fgBayPageEQ_Filter.AddFunctionGroup(fgBayPageEQ_EQPageEQIn, null);
                        }
                        // A single HpfOrLpf select switch is created here and shared as slot 1 of
                        // all four band pages. It is distinct from the slot 1 switches of the
                        // front and filter pages.
                        var lpfOrHpf = CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.FFT.1"), "", "SelectBayFunctionPanelEQFiltersPage.HpfOrLpf", AssignerRegularity.PerStrip, 0, 0, AssignerFunctionLocation.Here);

                        // eqBand feeds into the ids, the label and the encoder function index. For
                        // band 3 this gives ids BayFPStrip.EQ.Band3.7 to .9, the label "EQ 3", and
                        // index 3 for the frequency, Q and gain encoders in slots 7 to 9. Slots 6
                        // and 10 are blank.
                        for (int eqBand = 1; eqBand <= 4; eqBand++)
                        {
                            FunctionGroup fgBayPageEQ_EQBand = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.EQ.Band" + eqBand));

                            fgBayPageEQ_EQBand.AddFunctionGroup(lpfOrHpf, null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(fgBayPageEQ_FrequencyAndEqIn, null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(fgBayPageEQ_QAndFftIn, null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(fgBayPageEQ_GainAndHpfIn, null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(fgBayPageEQ_ResetAndLpfIn, null);
                            fgBayPageEQ_EQBand.AddBlankFunctionGroup(null);

                            fgBayPageEQ_EQBand.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.Band" + eqBand + ".7"), "EQ " + eqBand, "EQFreq", encoderFunctionIndex: eqBand), null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.Band" + eqBand + ".8"), "EQ " + eqBand, "EQQ", encoderFunctionIndex: eqBand), null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.EQ.Band" + eqBand + ".9"), "EQ " + eqBand, "EQGain", encoderFunctionIndex: eqBand), null);

                            fgBayPageEQ_EQBand.AddBlankFunctionGroup(null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(fgBayPageEQ_FilterPageHpfIn, null);
                            fgBayPageEQ_EQBand.AddFunctionGroup(fgBayPageEQ_EQPageEQIn, null);
                        }
                    }
                    else
                    {
                        // A regularity without EQ gets the shared blank page in the EQ section.
                        fgBaySectionEQ.AddFunctionGroup(BayBlankFPPageFunctionGroup, null);
                    }
                }
                #endregion

                #region Dynamics Bay
                FunctionGroup fgBaySectionDynamics = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.Dynamics"));
                {
                    if (PathRegularityConfig.HasDynamics(e))
                    {
                        // These two page-select ids serve as encoder-press actions. Every comp
                        // slot's press selects the gate page, and every gate slot's press selects
                        // the comp page, so pressing any encoder switches to the other page. Both
                        // ids are per-strip, use indices 0 and 0, and are handled Here.
                        NetworkFunctionId NFIDynGatePage = new NetworkFunctionId(
                            "SelectBayFunctionPanelDynGatePage",
                            AssignerRegularity.PerStrip,
                            0,
                            0,
                            AssignerFunctionLocation.Here);
                        NetworkFunctionId NFIDynCompPage = new NetworkFunctionId(
                            "SelectBayFunctionPanelDynCompPage",
                            AssignerRegularity.PerStrip,
                            0,
                            0,
                            AssignerFunctionLocation.Here);

                        #region Comp
                        FunctionGroup fgBayPageDynamics_Comp = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.Dynamics.Comp"));
                        // The comp page is added to the dynamics section under the "Page" label.
                        // Its twelve slots run Comp.1 to Comp.12 in order.
                        fgBaySectionDynamics.AddFunctionGroup(fgBayPageDynamics_Comp, "Page");
                        // Slots 1, 11 and 12 are combined switch-and-encoder groups for key solo,
                        // filter in and comp in. Each passes null as the fourth argument, and all
                        // the other slots are plain encoders.
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripTopSwitchAndEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.1"), "Comp", "CompMomentaryKeySolo", null, encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.2"), "Comp HPF", "CompHPFFrequency", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.3"), "Comp LPF", "CompLPFFrequency", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.4"), "Comp", "CompThreshold", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.5"), "Comp", "CompRatio", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.6"), "Comp", "CompKnee", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.7"), "Comp", "CompMakeupGain", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.8"), "Comp", "CompAttackTime", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.9"), "Comp", "CompReleaseTime", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.10"), "Comp", "CompHoldoffTime", encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripTopSwitchAndEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.11"), "Comp Filters", "CompFiltIn", null, encoderPressFunctionId: NFIDynGatePage), null);
                        fgBayPageDynamics_Comp.AddFunctionGroup(CreateStripTopSwitchAndEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Comp.12"), "Comp", "CompIn", null, encoderPressFunctionId: NFIDynGatePage), null);
                        #endregion
                        #region Gate
                        // The gate page mirrors the comp layout slot for slot, with range in slot
                        // 5 where the comp page has ratio. Its press action targets the comp page.
                        FunctionGroup fgBayPageDynamics_Gate = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.Dynamics.Gate"));
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripTopSwitchAndEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.1"), "Gate", "GateMomentaryKeySolo", null, encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.2"), "Gate HPF", "GateHPFFrequency", encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.3"), "Gate LPF", "GateLPFFrequency", encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.4"), "Gate", "GateThreshold", encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.5"), "Gate", "GateRange", encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.6"), "Gate", "GateKnee", encoderPressFunctionId: NFIDynCompPage), null);
                        // Slot 7, the gate counterpart of the comp makeup gain, is an encoder with
                        // an empty label and a null function name, located Here. It still carries
                        // the press action back to the comp page.
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.7"), "", null, null, null, null, AssignerFunctionLocation.Here, encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.8"), "Gate", "GateAttackTime", encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.9"), "Gate", "GateReleaseTime", encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.10"), "Gate", "GateHoldoffTime", encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripTopSwitchAndEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.11"), "Gate Filters", "GateFiltIn", null, encoderPressFunctionId: NFIDynCompPage), null);
                        fgBayPageDynamics_Gate.AddFunctionGroup(CreateStripTopSwitchAndEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Dynamics.Gate.12"), "Gate", "GateIn", null, encoderPressFunctionId: NFIDynCompPage), null);
                        #endregion
                    }
                    else
                    {
                        fgBaySectionDynamics.AddFunctionGroup(BayBlankFPPageFunctionGroup, null);
                    }
                }
                #endregion

                #region Panner Bay
                FunctionGroup fgBaySectionPanner = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.Panner"));
                {
                    FunctionGroup panner = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.Panner.Panner"));
                    // The panner section has one unlabelled page.
                    fgBaySectionPanner.AddFunctionGroup(panner, null);
                    {
                        if (PathRegularityConfig.HasPan(e))
                        {
                            // With pan, slots 1 to 4 are blank, slots 5 to 10 hold six encoders
                            // (left/right, width, divergence, front/rear, depth and LFE gain), and
                            // slots 11 and 12 are blank.
                            for (int i = 1; i <= 4; i++)
                            {
                                panner.AddBlankFunctionGroup(null);
                            }
                            // ENCODER | PANL/R
                            panner.AddFunctionGroup(
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip.Panner.Panner.5"),
                                    "Panner",
                                    "PanLeftRight"
                                    ), null);
                            // ENCODER | PANWIDTH
                            panner.AddFunctionGroup(
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip.Panner.Panner.6"),
                                    "Panner",
                                    "PanWidth"
                                    ), null);
                            // ENCODER | PANDIVERGENCE
                            panner.AddFunctionGroup(
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip.Panner.Panner.7"),
                                    "Panner",
                                    "PanDivergence"
                                    ), null);
                            // ENCODER | FRONT/REAR
                            panner.AddFunctionGroup(
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip.Panner.Panner.8"),
                                    "Panner",
                                    "PanFrontRear"
                                    ), null);
                            // ENCODER | PAN DEPTH
                            panner.AddFunctionGroup(
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip.Panner.Panner.9"),
                                    "Panner",
                                    "PanDepth"
                                    ), null);
                            // ENCODER | PAN LFE LEVEL
                            panner.AddFunctionGroup(
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip.Panner.Panner.10"),
                                    "Panner",
                                    "PanLFEGain"
                                    ), null);
                            panner.AddBlankFunctionGroup(null);
                            panner.AddBlankFunctionGroup(null);
                        }
                        else
                        {
                            // Without pan, the page is twelve blanks rather than the shared blank
                            // page.
                            for (int i = 1; i <= 12; i++)
                            {
                                panner.AddBlankFunctionGroup(null);
                            }
                        }
                    }
                }
                #endregion

                #region Insert A & B Bay
                // Each insert, A and B, gets its own section with one page of twelve blank slots.
                // The letter appears twice in the page id, as in BayFPPage.InsertA.InsertA.
                foreach (string insert in new string [] {"A", "B"  })
                {
                    FunctionGroup fgBaySectionInsert = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.Insert" + insert));
                    {
                        FunctionGroup fgBayPageInsert = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.Insert" + insert + ".Insert" + insert));
                        fgBaySectionInsert.AddFunctionGroup(fgBayPageInsert, null);
                        for (int i = 1; i <= 12; i++)
                        {
                            fgBayPageInsert.AddBlankFunctionGroup(null);
                        }
                    }
                }
                #endregion

                #region Input Bay
                FunctionGroup fgBaySectionInput = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.Input"));
                {
                    // The input section has one page, and its slots 1 to 3 are always blank.
                    FunctionGroup fgBayPageInput = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.Input.Input"));
                    fgBaySectionInput.AddFunctionGroup(fgBayPageInput, null);
                    fgBayPageInput.AddBlankFunctionGroup(null);
                    fgBayPageInput.AddBlankFunctionGroup(null);
                    fgBayPageInput.AddBlankFunctionGroup(null);

                    // A double-input path takes a different layout from slot 4 onward. A
                    // single-input path takes the else branch, where each slot is chosen by a
                    // separate query.
                    if (PathRegularityConfig.HasDoubleInput(c.Regularity))
                    {
                        // 4
                        string topRow = (e == AssignerRegularity.PerTalkbackChan
                                || e == AssignerRegularity.PerTalkbackChan)
                                ? "TB" : "";
                        // Input A fills slots 4 to 7 and input B fills slots 8 to 11. Each input
                        // gets a MultiInputIn switch, an ActiveGain encoder and a MultiInputTrim
                        // encoder, all with function index whichInput, followed by a blank. The
                        // ternaries map input 1 to ids 4, 5, 6 and input 2 to ids 8, 9, 10.
                        for (int whichInput = 1; whichInput <= 2; whichInput++)
                        {
                            string label = topRow + " Input " + (whichInput == 1 ? "A" : "B");
                            fgBayPageInput.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Input.Input." + (whichInput == 1 ? "4" : "8")), label, "MultiInputIn", switchFunctionIndex: whichInput), null);
                            fgBayPageInput.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Input.Input." + (whichInput == 1 ? "5" : "9")), label, "ActiveGain", encoderFunctionIndex: whichInput), null);
                            fgBayPageInput.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Input.Input." + (whichInput == 1 ? "6" : "10")), label, "MultiInputTrim", encoderFunctionIndex: whichInput), null);
                            fgBayPageInput.AddBlankFunctionGroup(null);
                        }
                        // Slot 12 is the output-on switch. Its label ends with topRow, which gives
                        // "Input TB" or "Input " with a trailing space.
                        fgBayPageInput.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPStrip.Input.Input.12"), "Input " + topRow, "OutputOn"), null);
                    }
                    else
                    {
                        // 4
                        fgBayPageInput.AddBlankFunctionGroup(null);
                        // 5
                        if (PathRegularityConfig.HasStandardInput(e))
                        {
                            // Slot 5 is the single ActiveGain encoder, added only for regularities
                            // with a standard input; otherwise it is blank.
                            fgBayPageInput.AddFunctionGroup(
                            CreateStripEncoderFunctionGroup(
                                c.ToFunctionGroupId("BayFPStrip.Input.Input.5"),
                                "Input",
                                "ActiveGain"), null);
                        }
                        else
                        {
                            fgBayPageInput.AddBlankFunctionGroup(null);
                        }
                        // 6
                        if (!PathRegularityConfig.HasExtAndDefaultInputs(e) && PathRegularityConfig.HasSingleTrim(e))
                        {
                            // The single trim encoder goes in slot 6 when the path lacks external
                            // and default inputs, or in slot 10 when the path has them. Both
                            // placements also require HasSingleTrim, so at most one trim encoder
                            // appears on the page.
                            fgBayPageInput.AddFunctionGroup(
                            CreateStripEncoderFunctionGroup(
                                c.ToFunctionGroupId("BayFPStrip.Input.Input.6"),
                                "Input",
                                "Trim"), null);
                        }
                        else
                        {
                            fgBayPageInput.AddBlankFunctionGroup(null);
                        }
                        // 7
                        fgBayPageInput.AddBlankFunctionGroup(null);
                        // 8
                        if (PathRegularityConfig.HasStereoInputFunctions(e))
                        {
                            // Slots 8 and 9 on stereo-capable paths hold a balance encoder and a
                            // switch that cycles through all mono modes. Otherwise they are two
                            // blanks.
                            fgBayPageInput.AddFunctionGroup(
                            CreateStripEncoderFunctionGroup(
                                c.ToFunctionGroupId("BayFPStrip.Input.Input.8"),
                                "Input",
                                "Balance"), null);
                            fgBayPageInput.AddFunctionGroup(
                            CreateStripTopSwitchFunctionGroup(
                                c.ToFunctionGroupId("BayFPStrip.Input.Input.9"),
                                "Input",
                                "CycleAllMonoModes"), null);
                        }
                        else
                        {
                            fgBayPageInput.AddBlankFunctionGroup(null);
                            fgBayPageInput.AddBlankFunctionGroup(null);
                        }
                        // 10
                        if (PathRegularityConfig.HasExtAndDefaultInputs(e) && PathRegularityConfig.HasSingleTrim(e))
                        {
                            // This is the slot 10 placement of the trim encoder, with id Input.10.
                            // It is the counterpart of the slot 6 check above.
                            fgBayPageInput.AddFunctionGroup(
                            CreateStripEncoderFunctionGroup(
                                c.ToFunctionGroupId("BayFPStrip.Input.Input.10"),
                                "Input",
                                "Trim"), null);
                        }
                        else
                        {
                            fgBayPageInput.AddBlankFunctionGroup(null);
                        }
                        // 11 & 12
                        for (int i = 11; i <= 12; i++)
                        {
                            // Slots 11 and 12 are blank in the single-input layout.
                            fgBayPageInput.AddBlankFunctionGroup(null);
                        }
                    }
                }
                #endregion

                #region Mono-Stereo Bay
                FunctionGroup fgBaySectionMGVCA = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.MGVCA"));
                {
                    // Builds two pages from the same slot logic: the normal mute-group/VCA page
                    // (false) and the safe page (true). Only the normal page is added to the
                    // section, labelled "SafeMG". The ids switch between the MGVCA and SafeVCA
                    // prefixes.
                    foreach (bool safeVCAPage in new bool[] { false, true })
                    {
                        FunctionGroup fgBayPageMGVCA = new FunctionGroup(c.ToFunctionGroupId(safeVCAPage ? "BayFPPage.MGVCA.SafeVCA" : "BayFPPage.MGVCA.MGVCA"));
                        if (!safeVCAPage)
                        {
                            fgBaySectionMGVCA.AddFunctionGroup(fgBayPageMGVCA, "SafeMG");
                        }
                        
                        string strRelPrefix = safeVCAPage ? "BayFPStrip.MGVCA.SafeVCA" : "BayFPStrip.MGVCA.MGVCA";

                        for (int i = 1; i <= 12; i++)
                        {
                            // Slot 3 for paths controlled by mute groups. The safe page gets a
                            // FaderSafe switch. The normal page gets a MuteGrouping switch
                            // labelled by a per-mute-group "MuteGroupIndexFormat" id, with switch
                            // index -1, paged by the shared single mute-group paging function.
                            if (i == 3 && PathRegularityConfig.ControlledByMuteGroups(e))
                            {
                                fgBayPageMGVCA.AddFunctionGroup(
                                    safeVCAPage
                                     ? CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId(strRelPrefix + ".3"), "Safe", "FaderSafe")
                                     : CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId(strRelPrefix + ".3"),
                                        new NetworkFunctionId(
                                            "MuteGroupIndexFormat",
                                            AssignerRegularity.PerMuteGroup,
                                            0,
                                            -1,
                                            AssignerFunctionLocation.Here),
                                            "MuteGrouping",
                                            switchFunctionIndex: -1,
                                            pagingFunction: GroupSharedFunctions.MuteGroupSinglePagingFunction), null);

                            }
                            else if (i == 7 && PathRegularityConfig.ControlledByVcas(e))
                            {
                                // Slot 7 for paths controlled by VCAs, on both pages. It is a
                                // FaderGrouping switch labelled by the path label from the audio
                                // server, with switch index -1, paged by the shared single VCA
                                // paging function.
                                fgBayPageMGVCA.AddFunctionGroup(
                                    CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId(strRelPrefix + ".7"),
                                        new NetworkFunctionId(
                                            "PathLabel",
                                            AssignerRegularity.NotSet,
                                            -1,
                                            0,
                                            AssignerFunctionLocation.AudioServer),
                                            "FaderGrouping",
                                            switchFunctionIndex: -1,
                                            pagingFunction: GroupSharedFunctions.VcaSinglePagingFunction), null);
                            }
                            else
                            {
                                // Every other slot is blank. The loop runs exactly twelve times,
                                // so each page has twelve slots whichever features apply.
                                fgBayPageMGVCA.AddBlankFunctionGroup(null);
                            }
                        }
                    }
                }
                #endregion
                #region Config Bay
                FunctionGroup fgBaySectionConfig = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.Config"));
                {
                    FunctionGroup fgBayPageConfig = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.Config.Config"));
                    // The config section's single page gets twelve blank slots; the loop's index
                    // only counts.
                    fgBaySectionConfig.AddFunctionGroup(fgBayPageConfig, null);
                    for (int i = 0; i < 12; i++)
                    {
                        fgBayPageConfig.AddBlankFunctionGroup(null);
                    }
                }
                #endregion
                #region External Control
                {
                    var externalControlFaderGroup = new FunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl"));
                    // Only regularities with an OSC processing block get external-control pages.
                    // The section then receives a blank entry labelled "Page", and five pages,
                    // each twelve slots wide, are built below. Other regularities get the shared
                    // blank page instead.
                    if(PathRegularityConfig.HasOscProcessingBlock(e))
                    {
                        externalControlFaderGroup.AddBlankFunctionGroup("Page");
                        FunctionGroup noneFaderGroup = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.ExternalControl.None"));
                        // The first page is twelve blanks.
                        for (int i = 0; i < 12; i++)
                        {
                            noneFaderGroup.AddBlankFunctionGroup(null);
                        }
                           
                        string externalControlLabel = "External Control";
                        FunctionGroup lisaFaderGroup = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.ExternalControl.Lisa"));
                        // With dedicated controls, slot 1 is an encoder with function index 10 and
                        // slot 2 is blank. The loop then fills slots 3 to 12 with index i from 0
                        // to 9. i = 0 (slot 3) and i = 5 (slot 8) use the left and right pan range
                        // converter functions, and the rest use RealOscFunction with their own
                        // index.
                        if(PathRegularityConfig.HasDedicatedLisaOscControls(e))
                        {
                            lisaFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Lisa" + 10), externalControlLabel, "RealOscFunction", encoderFunctionIndex: 10), null);
                            lisaFaderGroup.AddBlankFunctionGroup(null);
                            for (int i = 0; i < 10; i++)
                            {
                                if (i == 0)
                                {
                                    lisaFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Lisa" + i), externalControlLabel, "LeftLisaPanRangeConverter", encoderFunctionIndex: i), null);
                                }
                                else if (i == 5)
                                {
                                    lisaFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Lisa" + i), externalControlLabel, "RightLisaPanRangeConverter", encoderFunctionIndex: i), null);
                                }
                                else
                                {
                                    lisaFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Lisa" + i), externalControlLabel, "RealOscFunction", encoderFunctionIndex: i), null);
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < 12; i++)
                            {
                                lisaFaderGroup.AddBlankFunctionGroup(null);
                            }
                        }
                        FunctionGroup spaceMapFaderGroup = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.ExternalControl.Spacemap"));
                        // With dedicated controls, slots 1 to 3 are blank, and encoder indices 0
                        // and 1 sit in slots 4 and 5. Slot 6 is blank, index 2 is in slot 7, and
                        // the spread converter with index 3 is in slot 8. Slots 9 and 10 hold the
                        // play and stop switches, and the rate converter with index 4 is in slot
                        // 11. Slot 12 is blank. The id suffixes 0 to 6 count only the non-blank
                        // slots.
                        if(PathRegularityConfig.HasDedicatedSpacemapOscControls(e))
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                spaceMapFaderGroup.AddBlankFunctionGroup(null);
                            }
                            spaceMapFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Spacemap" + 0), externalControlLabel, "RealOscFunction", encoderFunctionIndex: 0), null);
                            spaceMapFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Spacemap" + 1), externalControlLabel, "RealOscFunction", encoderFunctionIndex: 1), null);
                            spaceMapFaderGroup.AddBlankFunctionGroup(null);
                            spaceMapFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Spacemap" + 2), externalControlLabel, "RealOscFunction", encoderFunctionIndex: 2), null);
                            spaceMapFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Spacemap" + 3), externalControlLabel, "SpacemapSpreadConverter", encoderFunctionIndex: 3), null);
                            spaceMapFaderGroup.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Spacemap" + 4), externalControlLabel, "SpacemapTrajectoryManager.Play"),null);
                            spaceMapFaderGroup.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Spacemap" + 5), externalControlLabel, "SpacemapTrajectoryManager.Stop"), null);
                            spaceMapFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.Spacemap" + 6), externalControlLabel, "SpacemapRateConverter", encoderFunctionIndex: 4), null);
                            spaceMapFaderGroup.AddBlankFunctionGroup(null);
                        }
                        else
                        {
                            for (int i = 0; i < 12; i++)
                            {
                                spaceMapFaderGroup.AddBlankFunctionGroup(null);
                            }
                        }
                        FunctionGroup genericOscFaderGroup = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.ExternalControl.GenericOsc"));
                        // With dedicated controls, slots 3 to 10 hold eight combined
                        // switch-and-encoder groups. Each pairs SwitchOscFunction and
                        // RealOscFunction under one functionIndex i from 0 to 7, with two blanks
                        // on each side.
                        if(PathRegularityConfig.HasDedictatedGenericOscControls(e))
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                genericOscFaderGroup.AddBlankFunctionGroup(null);
                            }
                            for(int i = 0; i < 8; i++)
                            {
                                genericOscFaderGroup.AddFunctionGroup(CreateStripTopSwitchAndEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.GenericOsc" + i), externalControlLabel, "SwitchOscFunction", "RealOscFunction", functionIndex: i), null);
                            }
                            for (int i = 0; i < 2; i++)
                            {
                                genericOscFaderGroup.AddBlankFunctionGroup(null);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < 12; i++)
                            {
                                genericOscFaderGroup.AddBlankFunctionGroup(null);
                            }
                        }
                        FunctionGroup dbSoundscapeFaderGroup = new FunctionGroup(c.ToFunctionGroupId("BayFPPage.ExternalControl.DbSoundscape"));
                        // With dedicated controls, slots 4 to 8 hold the X and Y position routers
                        // (both encoder index 0), the spread converter (index 8), the send
                        // converter (index 9) and a delay-mode cycle switch (index 0). Slots 1 to
                        // 3 and 9 to 12 are blank. Here the id suffixes 3 to 7 are zero-based slot
                        // positions.
                        if(PathRegularityConfig.HasDedicatedDbSoundscapeOscControls(e))
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                dbSoundscapeFaderGroup.AddBlankFunctionGroup(null);
                            }
                            dbSoundscapeFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.DbSoundscape" + 3), externalControlLabel, "DbSoundscapeObjectXPositionRouter", encoderFunctionIndex: 0), null);
                            dbSoundscapeFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.DbSoundscape" + 4), externalControlLabel, "DbSoundscapeObjectYPositionRouter", encoderFunctionIndex: 0), null);
                            dbSoundscapeFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.DbSoundscape" + 5), externalControlLabel, "DbSoundscapeObjectSpreadRangeConverter", encoderFunctionIndex: 8), null);
                            dbSoundscapeFaderGroup.AddFunctionGroup(CreateStripEncoderFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.DbSoundscape" + 6), externalControlLabel, "DbSoundscapeObjectEnspaceSendRangeConverter", encoderFunctionIndex: 9), null);
                            dbSoundscapeFaderGroup.AddFunctionGroup(CreateStripTopSwitchFunctionGroup(c.ToFunctionGroupId("BayFPSection.ExternalControl.DbSoundscape" + 7), externalControlLabel, "DbSoundscapeDelayModeCycle", switchFunctionIndex: 0), null);
                            for (int i = 0; i < 4; i++)
                            {
                                dbSoundscapeFaderGroup.AddBlankFunctionGroup(null);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < 12; i++)
                            {
                                dbSoundscapeFaderGroup.AddBlankFunctionGroup(null);
                            }
                        }
                    }
                    else
                    {
                        // Without an OSC processing block, the external-control section holds just
                        // the shared blank page.
                        externalControlFaderGroup.AddFunctionGroup(DetailsFPFunctionsGroupBuilder.BayBlankFPPageFunctionGroup, null);
                    }
                }
                #endregion
                #region Stem, Master, AUX Bay
                // One bay per bus regularity, built in the order aux, stem, master. busRegStr is
                // the enum member's name, so the aux bay gets ids such as BayFPSection.PerAux and
                // BayFPStrip.PerAux.3.
                foreach (AssignerRegularity busReg in s_fullBusRegularities)
                {
                    string busRegStr = busReg.ToString();
                    // These flags decide which slots are real. Routing to the bus gives the
                    // route-in switch in slot 3, crosspoint gain gives the route gain encoder in
                    // slot 4, and crosspoint pan gives six pan encoders in slots 5 to 10.
                    bool hasOutputGain = PathRegularityConfig.RoutesToBusRegularity(e, busReg);
                    bool hasCrosspointGain = PathRegularityConfig.HasCrosspointGainControlToBusRegularity(e, busReg);
                    bool hasCrosspointPan = PathRegularityConfig.HasCrosspointPanControlToBusRegularity(e, busReg);
                    // The lookup key is AssignerRegularityHelper.FromDry(busReg), which must match
                    // a key stored by BuildBusPagingFunctions. If it does not, the indexer throws
                    // KeyNotFoundException, which is why the helper functions must be built before
                    // these bays.
                    PagingFunction busPagingFunction = m_pagingFunctions[AssignerRegularityHelper.FromDry(busReg)];
                    
                    FunctionGroup fgBaySectionBus = new FunctionGroup(c.ToFunctionGroupId("BayFPSection." + busRegStr));
                    {
                        FunctionGroup fgBayPageBus = new FunctionGroup(c.ToFunctionGroupId("BayFPPage." + busRegStr));
                        fgBaySectionBus.AddFunctionGroup(fgBayPageBus, null);

                        // Every real bus slot is labelled by the path label from the audio server.
                        // Each one uses function index -2 together with the bus paging function,
                        // in place of the fixed indices used on the strip pages.
                        NetworkFunctionId pathLabel = new NetworkFunctionId(
                                    "PathLabel",
                                    AssignerRegularity.NotSet,
                                    -1,
                                    0,
                                    AssignerFunctionLocation.AudioServer);

                        // Slots 1 and 2 of each bus page are blank.
                        fgBayPageBus.AddBlankFunctionGroup(null);
                        fgBayPageBus.AddBlankFunctionGroup(null);

                        // BusReg In
                        if(hasOutputGain)
                        {
                            fgBayPageBus.AddFunctionGroup(
                                CreateStripTopSwitchFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".3"),
                                    pathLabel,
                                    "RouteIn",
                                    switchFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                        }
                        else
                        {
                            fgBayPageBus.AddBlankFunctionGroup(null);
                        }

                        // BusReg Gain
                        if(hasCrosspointGain)
                        {
                            fgBayPageBus.AddFunctionGroup(
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".4"),
                                    pathLabel,
                                    "RouteGain",
                                    encoderFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                        }
                        else
                        {
                            fgBayPageBus.AddBlankFunctionGroup(null);
                        }

                        // BusReg  PAN
                        if(hasCrosspointPan)
                        {
                            // The six pan encoders mirror the panner page's functions and order.
                            // Here they are paged per bus rather than bound to the strip.
                            fgBayPageBus.AddFunctionGroup
                                (
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".5"),
                                    pathLabel,
                                    "PanLeftRight",
                                    encoderFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                            fgBayPageBus.AddFunctionGroup
                                (
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".6"),
                                    pathLabel,
                                    "PanWidth",
                                    encoderFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                            fgBayPageBus.AddFunctionGroup
                                (
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".7"),
                                    pathLabel,
                                    "PanDivergence",
                                    encoderFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                            fgBayPageBus.AddFunctionGroup
                                (
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".8"),
                                    pathLabel,
                                    "PanFrontRear",
                                    encoderFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                            fgBayPageBus.AddFunctionGroup
                                (
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".9"),
                                    pathLabel,
                                    "PanDepth",
                                    encoderFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                            fgBayPageBus.AddFunctionGroup
                                (
                                CreateStripEncoderFunctionGroup(
                                    c.ToFunctionGroupId("BayFPStrip." + busRegStr + ".10"),
                                    pathLabel,
                                    "PanLFEGain",
                                    encoderFunctionIndex: -2,
                                    pagingFunction: busPagingFunction), null);
                        }
                        else
                        {
                            // The fallback loop only counts six blanks for slots 5 to 10, and its
                            // index is unused.
                            for (int i = 5; i <= 10; i++)
                                fgBayPageBus.AddBlankFunctionGroup(null);
                        }
                        // Slots 11 and 12 are blank, completing the twelve.
                        fgBayPageBus.AddBlankFunctionGroup(null);
                        fgBayPageBus.AddBlankFunctionGroup(null);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Creates one paging function per bus regularity and registers it with the select function
        /// for that bus type. A regularity that PathRegularityConfig classes as none of aux, stem
        /// or master is skipped by continue and gets no dictionary entry.
        /// </summary>
        private void BuildBusPagingFunctions()
        {
            foreach (AssignerRegularity r in s_fullBusRegularities)
            {
                string busType = null;
                BusSelectFunction selFunc = null;
                // The checks run aux, then stem, then master, and the first match decides both the
                // type string and the shared select function.
                if (PathRegularityConfig.IsAux(r))
                {
                    busType = "Aux";
                    selFunc = GroupSharedFunctions.AuxBusSelectFunction;
                }
                else if (PathRegularityConfig.IsStem(r))
                {
                    busType = "Stem";
                    selFunc = GroupSharedFunctions.StemBusSelectFunction;
                }
                else if (PathRegularityConfig.IsMaster(r))
                {
                    busType = "Master";
                    selFunc = GroupSharedFunctions.MasterBusSelectFunction;
                }
                else
                {
                    continue;
                }


                // The name and the range name both derive from the enum name, for example
                // "BayFunctionPanelPaging.PerStem" and "BayFunctionPanelPaging.PerStem.Range". The
                // constructor also receives PerMuteGroup with indices 0 and 0, the type string,
                // the bus regularity r itself, a default LED colour and 1.
                PagingFunction pf = new PagingFunction(
                    "BayFunctionPanelPaging." + r.ToString(),
                    AssignerRegularity.PerMuteGroup,
                    0,
                    0,
                    busType,
                    r,
                    "BayFunctionPanelPaging." + r.ToString() + ".Range",
                    default(LedColourType),
                    1);
                // The paging function is registered with its select function and then stored for
                // the bay loop. The indexer assignment would replace an earlier entry for the same
                // regularity, but s_fullBusRegularities holds no duplicates.
                selFunc.RegisterPagingFunction(pf);
                m_pagingFunctions[r] = pf;
            }
        }
    }
}
