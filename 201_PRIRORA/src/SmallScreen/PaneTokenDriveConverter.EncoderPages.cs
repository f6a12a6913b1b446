/*
 * Builds a per-specifier tree of encoder pages for dynamics, delay, pan, EQ, input, MG/VCA, fader
 * and config, with every group id derived from the current specifier. The specifier's regularity
 * is put through a series of PathRegularityConfig capability tests. Each test either fills a page
 * with a SubPage, an inner group and positional leaf groups, or gives the page only the shared
 * MemoryTypeDriveConverter.nameAvailable group. Every filled inner group ends up with fifteen
 * child slots, with blank groups standing in for unused positions. Every leaf gets four function
 * slots, padded with NoFunctionId.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace SmallScreen
{
    partial class PaneTokenDriveConverter : GroupBuilder
    {
        /// <summary>
        /// Builds the encoder pages for every function group specifier that PaneTokenDriveRegularityArray yields
        /// through QuoteActivity. Each page is a FunctionGroup whose id comes from the specifier,
        /// so every path type gets its own copy of each page.
        /// </summary>
        private void UnregisterEmulator()
        {
            // SelectMany expands each entry of PaneTokenDriveRegularityArray into the specifiers
            // QuoteActivity returns for it and walks them as one flat sequence. If the array is
            // empty, or QuoteActivity yields nothing for every entry, the loop body never runs and
            // no pages are built. Each pass through the body is independent: nothing built for one
            // specifier is reused for the next, apart from the shared nameAvailable group.
            foreach (FunctionGroupSpecifier specifier in PaneTokenDriveRegularityArray.SelectMany(QuoteActivity))
            {
                // The regularity is read once and then drives every capability test below. For a
                // given specifier, the set of pages that get a full layout depends only on this
                // value.
                AssignerRegularity regularity = specifier.Regularity;
                // The page is created before its capability test so that both branches add into
                // the same page object. A page is therefore built whether it gets a full layout or
                // only the nameAvailable placeholder.
                FunctionGroup functionGroup = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DynamicsPage"));
                // When the regularity has dynamics, the page becomes a three-level chain: page,
                // DynamicsSubPage, then the Dynamics group. The Dynamics group holds the
                // positional leaf groups. Otherwise the page gets only the shared placeholder
                // group.
                if (PathRegularityConfig.HasDynamics(regularity))
                {
                    // The sub page is attached to the page as soon as it is created. Groups added
                    // to it later are still reachable from the page through this link.
                    FunctionGroup functionGroup2 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DynamicsSubPage"));
                    functionGroup.AddFunctionGroup(functionGroup2);
                    // This inner group is the container whose children are positional slots: six
                    // left (L1 to L6), six right (R1 to R6) and three bottom (B1 to B3), added in
                    // that order.
                    FunctionGroup functionGroup3 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Dynamics"));
                    functionGroup2.AddFunctionGroup(functionGroup3);
                    // Each leaf group holds four function slots. This pattern fills the first
                    // three with NoFunctionId and puts the real function in the fourth slot. The
                    // placeholders keep that function at the fourth position.
                    FunctionGroup functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L1"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    // NoFunctionId fills a slot without giving it a function. Removing one of
                    // these calls would move the following function into a lower slot.
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    // The long overload passes null for the regularity, the int and the index, and
                    // places the function at AudioServer. Every compressor and gate function on
                    // this page uses these arguments.
                    functionGroup4.AddFunction("CompThreshold", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    // Reassigning functionGroup4 only replaces the local reference. The L1 group
                    // already belongs to functionGroup3, so it is kept, and each following leaf is
                    // attached before the variable moves on.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L2"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompRatio", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L3"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompKnee", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L4"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompAttackTime", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L5"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompReleaseTime", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L6"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompHoldoffTime", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    // The right column repeats the six compressor leaves for the gate: threshold,
                    // range, knee, attack, release and holdoff. Each value again sits in the
                    // fourth slot of its leaf.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R1"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateThreshold", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R2"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateRange", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R3"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateKnee", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R4"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateAttackTime", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R5"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateReleaseTime", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R6"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateHoldoffTime", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    // A blank group named B1 holds the first bottom position. Without it the next
                    // attached group would land in B1 instead of B2.
                    functionGroup3.AddBlankFunctionGroup("B1");
                    // These filter groups differ from the others on this page. Their first slot
                    // takes a selector function through the overload with an explicit PerConsole
                    // regularity and 0, 0 arguments, and their fourth slot takes the frequency
                    // function at AudioServer.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.CompLPF"));
                    functionGroup4.AddFunction("SelectDynHpf", AssignerRegularity.PerConsole, 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompLPFFrequency", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.CompHPF"));
                    functionGroup4.AddFunction("SelectDynLpf", AssignerRegularity.PerConsole, 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompHPFFrequency", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    // B2 holds the compressor make-up gain in its fourth slot. Together with the
                    // blank groups named B1 and B3 it brings the Dynamics group to fifteen
                    // children: six left, six right and three bottom.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.B2"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("CompMakeupGain", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    // The named blank B3 completes the bottom row. Nothing on the dynamics page is
                    // added after it.
                    functionGroup3.AddBlankFunctionGroup("B3");
                    // The gate filter groups mirror the compressor ones: a PerConsole selector in
                    // the first slot and a frequency function in the fourth. Only the names of the
                    // two frequency functions differ.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.GateLPF"));
                    functionGroup4.AddFunction("SelectDynHpf", AssignerRegularity.PerConsole, 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateLPFFrequency", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.GateHPF"));
                    functionGroup4.AddFunction("SelectDynLpf", AssignerRegularity.PerConsole, 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction("GateHPFFrequency", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    // The same MemoryTypeDriveConverter.nameAvailable instance is added to every
                    // page whose capability test fails, across all specifiers. Whatever that group
                    // holds is therefore seen by many pages at once.
                    functionGroup.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
                }
                // The delay page follows the same page, SubPage and inner-group shape as dynamics,
                // gated by HasDelay on the same regularity.
                FunctionGroup functionGroup5 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DelayPage"));
                // A regularity without delay gets only the placeholder group. This test is
                // independent of the dynamics test, so a path can have one page filled and the
                // other not.
                if (PathRegularityConfig.HasDelay(regularity))
                {
                    FunctionGroup functionGroup6 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DelaySubPage"));
                    functionGroup5.AddFunctionGroup(functionGroup6);
                    FunctionGroup functionGroup7 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Delay"));
                    functionGroup6.AddFunctionGroup(functionGroup7);
                    // L1 carries the main delay value in its fourth slot. L2 carries the delay
                    // mode in its first slot, so on this page the function position differs from
                    // leaf to leaf.
                    FunctionGroup functionGroup8 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L1"));
                    functionGroup7.AddFunctionGroup(functionGroup8);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction("Delay", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup8 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L2"));
                    functionGroup7.AddFunctionGroup(functionGroup8);
                    // DelayModeAll is placed in the first slot with three placeholders after it.
                    // This is the reverse of the padding used for L1.
                    functionGroup8.AddFunction("DelayModeAll", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    // An unnamed blank group fills position L3, so the next group attached is the
                    // one whose id names L4.
                    functionGroup7.AddBlankFunctionGroup();
                    functionGroup8 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L4"));
                    functionGroup7.AddFunctionGroup(functionGroup8);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    // The all-pass functions pass index 1 through the long overload, where most
                    // functions on these pages pass null.
                    functionGroup8.AddFunction("AllPassFreq", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup8 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L5"));
                    functionGroup7.AddFunctionGroup(functionGroup8);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction("AllPassQ", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup8 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L6"));
                    functionGroup7.AddFunctionGroup(functionGroup8);
                    // AllPassTypeSecondOrder sits in the first slot of L6, and the frequency and Q
                    // values sit in the fourth slots of L4 and L5.
                    functionGroup8.AddFunction("AllPassTypeSecondOrder", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    // The loop counter is not used inside the body; the bounds only fix the count.
                    // Seven to twelve inclusive is six blanks, which fill R1 to R6.
                    for (int n = 7; n <= 12; n++)
                    {
                        functionGroup7.AddBlankFunctionGroup();
                    }
                    // B1 takes the all-pass polarity in its first slot. Unlike the other all-pass
                    // calls, this one passes no index.
                    functionGroup8 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.B1"));
                    functionGroup7.AddFunctionGroup(functionGroup8);
                    // The index argument is default(int?), which is null, even though the sibling
                    // all-pass functions pass 1.
                    functionGroup8.AddFunction("AllPassPolarity", default(AssignerRegularity?), default(int?), default(int?), AssignerFunctionLocation.AudioServer);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    functionGroup8.AddFunction(NoFunctionId);
                    // Two blanks fill B2 and B3. The Delay group then has fifteen children: L1,
                    // L2, blank, L4, L5, L6, six blanks, B1 and two blanks.
                    functionGroup7.AddBlankFunctionGroup();
                    functionGroup7.AddBlankFunctionGroup();
                }
                else
                {
                    // Without delay the page gets the shared placeholder instead of a sub page.
                    functionGroup5.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
                }
                // The pan page is gated by HasPan and uses the same three-level shape as the
                // dynamics and delay pages.
                FunctionGroup functionGroup9 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.PanPage"));
                if (PathRegularityConfig.HasPan(regularity))
                {
                    FunctionGroup functionGroup10 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.PanSubPage"));
                    functionGroup9.AddFunctionGroup(functionGroup10);
                    FunctionGroup functionGroup11 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Pan"));
                    functionGroup10.AddFunctionGroup(functionGroup11);
                    // L1 puts PanReset in the second slot, flanked by placeholders. It is the only
                    // leaf on this page with its function in that position.
                    FunctionGroup functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L1"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction("PanReset", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L2"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    // The three pan shortcut leaves use the overload with an explicit PerConsole
                    // regularity and arguments 1, 0. Their function sits in the first slot.
                    functionGroup12.AddFunction("Pan.PanShortcutLeft", AssignerRegularity.PerConsole, 1, 0);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L3"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction("Pan.PanShortcutCentre", AssignerRegularity.PerConsole, 1, 0);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L4"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction("Pan.PanShortcutRight", AssignerRegularity.PerConsole, 1, 0);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    // A blank fills L5 between the right shortcut and the LFE-only switch, which
                    // keeps PanFeedLfeOnly at position L6.
                    functionGroup11.AddBlankFunctionGroup();
                    // PanFeedLfeOnly goes in the first slot. The six right-column pan parameters
                    // that follow each use the fourth slot.
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L6"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction("PanFeedLfeOnly", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    // R1 to R6 hold left-right, width, divergence, front-rear, depth and LFE gain,
                    // in that order. Each is padded with three leading placeholders.
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R1"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction("PanLeftRight", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R2"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction("PanWidth", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R3"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction("PanDivergence", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R4"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction("PanFrontRear", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R5"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction("PanDepth", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup12 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R6"));
                    functionGroup11.AddFunctionGroup(functionGroup12);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction(NoFunctionId);
                    functionGroup12.AddFunction("PanLFEGain", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    // Three blanks fill B1 to B3. The Pan group's child count is then four
                    // shortcut leaves, a blank, L6, six right leaves and three blanks, which makes
                    // fifteen.
                    for (int n = 1; n <= 3; n++)
                    {
                        functionGroup11.AddBlankFunctionGroup();
                    }
                }
                else
                {
                    // Without pan the page gets only the shared placeholder group.
                    functionGroup9.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
                }
                // The EQ page is gated by HasEQ and builds its leaves in a loop rather than
                // writing each one out.
                FunctionGroup functionGroup13 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.EQPage"));
                if (PathRegularityConfig.HasEQ(regularity))
                {
                    FunctionGroup functionGroup14 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.EQSubPage"));
                    functionGroup13.AddFunctionGroup(functionGroup14);
                    FunctionGroup functionGroup15 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.EQ"));
                    functionGroup14.AddFunctionGroup(functionGroup15);
                    FunctionGroup functionGroup16;
                    // Each of the four bands adds three leaves: frequency, Q and gain. The loop
                    // yields twelve groups, which fill the left and right columns in band order.
                    for (int n = 1; n <= 4; n++)
                    {
                        // The group id is built by concatenation. For n = 2 the three ids are
                        // "CTPEFuncs.EQ.Band2.1", "CTPEFuncs.EQ.Band2.2" and
                        // "CTPEFuncs.EQ.Band2.3", each passed through ToFunctionGroupId.
                        functionGroup16 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.Band" + n + ".1"));
                        functionGroup15.AddFunctionGroup(functionGroup16);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction(NoFunctionId);
                        // The band number n is passed as the index argument, so every band reuses
                        // the same function names: EQFreq, EQQ and EQGain. The band is told apart
                        // by index alone.
                        functionGroup16.AddFunction("EQFreq", default(AssignerRegularity?), default(int?), n, AssignerFunctionLocation.AudioServer);
                        functionGroup16 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.Band" + n + ".2"));
                        functionGroup15.AddFunctionGroup(functionGroup16);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction("EQQ", default(AssignerRegularity?), default(int?), n, AssignerFunctionLocation.AudioServer);
                        functionGroup16 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.Band" + n + ".3"));
                        functionGroup15.AddFunctionGroup(functionGroup16);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction(NoFunctionId);
                        functionGroup16.AddFunction("EQGain", default(AssignerRegularity?), default(int?), n, AssignerFunctionLocation.AudioServer);
                    }
                    // After the twelve band leaves, B1 holds FilterFreq with index 1 in its fourth
                    // slot.
                    functionGroup16 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.B1"));
                    functionGroup15.AddFunctionGroup(functionGroup16);
                    functionGroup16.AddFunction(NoFunctionId);
                    functionGroup16.AddFunction(NoFunctionId);
                    functionGroup16.AddFunction(NoFunctionId);
                    // FilterFreq appears twice on this page, told apart by index 1 here and index
                    // 2 in B3.
                    functionGroup16.AddFunction("FilterFreq", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    // A blank fills B2 so that the second filter lands in B3. This makes fifteen
                    // children: twelve band leaves, B1, the blank and B3.
                    functionGroup15.AddBlankFunctionGroup();
                    functionGroup16 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.B3"));
                    functionGroup15.AddFunctionGroup(functionGroup16);
                    functionGroup16.AddFunction(NoFunctionId);
                    functionGroup16.AddFunction(NoFunctionId);
                    functionGroup16.AddFunction(NoFunctionId);
                    // B3 carries FilterFreq with index 2. Nothing follows it on the EQ page.
                    functionGroup16.AddFunction("FilterFreq", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                }
                else
                {
                    functionGroup13.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
                }
                // The input page has no overall capability test: every specifier gets its page,
                // sub page and inner Input group. Only the leaf layout varies, through three
                // exclusive branches.
                FunctionGroup functionGroup17 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.InputPage"));
                FunctionGroup functionGroup18 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.InputSubPage"));
                functionGroup17.AddFunctionGroup(functionGroup18);
                FunctionGroup functionGroup19 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Input"));
                functionGroup18.AddFunctionGroup(functionGroup19);
                // functionGroup20 is declared once and reused for every leaf in all three
                // branches. Each leaf is attached before the variable is reassigned.
                FunctionGroup functionGroup20;
                // The ext-and-default layout is tested first. A regularity that also passes
                // HasDoubleInput still gets this layout, because the double-input branch is only
                // reached from the final else.
                if (PathRegularityConfig.HasExtAndDefaultInputs(regularity))
                {
                    // Six leaves L1 to L6 each put ExtSelectInput in the first slot, with the loop
                    // counter as index. For n = 3 the id is "CTPEFuncs.Input.L3" and the index is
                    // 3.
                    for (int n = 1; n <= 6; n++)
                    {
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L" + n));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("ExtSelectInput", default(AssignerRegularity?), default(int?), n, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                    }
                    // R1 to R3 hold ExtInputSelect, DirectInputSum and DefaultInputSelect, each in
                    // the first slot with no index.
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R1"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("ExtInputSelect", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R2"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("DirectInputSum", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R3"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("DefaultInputSelect", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    // Four blanks fill R4, R5, R6 and B1. The loop counter only sets the count.
                    for (int n = 1; n <= 4; n++)
                    {
                        functionGroup19.AddBlankFunctionGroup();
                    }
                    // B2 takes InputPolarity when the regularity has a single polarity invert.
                    // Otherwise a blank keeps B3 in its position. The same test and layout appear
                    // again in the standard-input branch.
                    if (PathRegularityConfig.HasSinglePolarityInvert(regularity))
                    {
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B2"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("InputPolarity", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup19.AddBlankFunctionGroup();
                    }
                    // B3 is built whenever a single trim exists, and Trim always sits in its
                    // fourth slot. The first slot holds MomentaryPreTrimSolo only if the path also
                    // has solo; otherwise it holds a placeholder.
                    if (PathRegularityConfig.HasSingleTrim(regularity))
                    {
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B3"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        // The placeholder in the else case keeps Trim in the fourth slot whether
                        // or not solo is present.
                        if (PathRegularityConfig.HasSolo(regularity))
                        {
                            functionGroup20.AddFunction("MomentaryPreTrimSolo", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            functionGroup20.AddFunction(NoFunctionId);
                        }
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction("Trim", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        functionGroup19.AddBlankFunctionGroup();
                    }
                }
                else if (!PathRegularityConfig.HasDoubleInput(regularity))
                {
                    // This branch covers regularities with neither ext-and-default nor double
                    // input. It fills eight slots, L1 to R2, from the standard-input layout, or
                    // with eight blanks if there is no standard input.
                    if (PathRegularityConfig.HasStandardInput(regularity))
                    {
                        // L1 puts SourceAIn in the second slot between placeholders, and R1 does
                        // the same for SourceBIn.
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L1"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction("SourceAIn", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        // The per-source solo leaves need both solo and a single trim. If either
                        // is absent, a blank keeps L3 in its position.
                        if (PathRegularityConfig.HasSolo(regularity) && PathRegularityConfig.HasSingleTrim(regularity))
                        {
                            functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L2"));
                            functionGroup19.AddFunctionGroup(functionGroup20);
                            // The function id "MomentaryPreTrimSolo A" is used as it stands,
                            // including the space. It differs from the "MomentaryPreTrimSolo" id
                            // used in B3.
                            functionGroup20.AddFunction("MomentaryPreTrimSolo A", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                            functionGroup20.AddFunction(NoFunctionId);
                            functionGroup20.AddFunction(NoFunctionId);
                            functionGroup20.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            // This blank takes the L2 position when the solo leaf is not built.
                            functionGroup19.AddBlankFunctionGroup();
                        }
                        // L3 to L6 hold phantom power, pad, high-gain sensitivity and the HPF
                        // limiter function. Each is in the first slot with no index, unlike the
                        // double-input branch, which passes index 1 or 2.
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L3"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("PhantomPower", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L4"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("ActivePad", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L5"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("ActiveLivePressHoldHighGainSensitivity", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L6"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("ActiveHpfLimiterFudgeToGetItWorking", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        // R1 carries SourceBIn in the second slot, which matches L1's layout for
                        // source A.
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R1"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction("SourceBIn", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        // The same solo-and-trim condition as for L2 decides whether R2 gets the
                        // source B solo or a blank.
                        if (PathRegularityConfig.HasSolo(regularity) && PathRegularityConfig.HasSingleTrim(regularity))
                        {
                            functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R2"));
                            functionGroup19.AddFunctionGroup(functionGroup20);
                            functionGroup20.AddFunction("MomentaryPreTrimSolo B", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                            functionGroup20.AddFunction(NoFunctionId);
                            functionGroup20.AddFunction(NoFunctionId);
                            functionGroup20.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            functionGroup19.AddBlankFunctionGroup();
                        }
                    }
                    else
                    {
                        // Without a standard input, eight blanks stand in for L1 to L6, R1 and R2.
                        // The Input group then has the same eight positions filled before the
                        // stereo test.
                        for (int n = 1; n <= 8; n++)
                        {
                            functionGroup19.AddBlankFunctionGroup();
                        }
                    }
                    // Stereo input functions fill R3 with Balance in the fourth slot and R4 with
                    // CycleAllMonoModes in the first. Otherwise two blanks hold those positions.
                    if (PathRegularityConfig.HasStereoInputFunctions(regularity))
                    {
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R3"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction("Balance", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R4"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("CycleAllMonoModes", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup19.AddBlankFunctionGroup();
                        functionGroup19.AddBlankFunctionGroup();
                    }
                    // The standard-input test is repeated here. Without a standard input, three
                    // blanks fill R5, R6 and B1.
                    if (!PathRegularityConfig.HasStandardInput(regularity))
                    {
                        for (int n = 1; n <= 3; n++)
                        {
                            functionGroup19.AddBlankFunctionGroup();
                        }
                    }
                    else
                    {
                        // R5 and R6 hold Attention and ClearAllAttentionLeds, each in the first
                        // slot.
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R5"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("Attention", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R6"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("ClearAllAttentionLeds", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        // B1 is the only leaf in this branch with two functions:
                        // MomentaryGainAudition in the first slot and ActiveGain in the fourth.
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B1"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("MomentaryGainAudition", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction("ActiveGain", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    }
                    // The polarity and trim handling below repeats the ext branch, so B2 and B3
                    // are the same in both layouts. The count check for this branch is 8 + 2 + 3 +
                    // 1 + 1 = 15 children, whichever sub-tests pass.
                    if (PathRegularityConfig.HasSinglePolarityInvert(regularity))
                    {
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B2"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        functionGroup20.AddFunction("InputPolarity", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup19.AddBlankFunctionGroup();
                    }
                    // As in the ext branch, B3 exists whenever there is a single trim, and its
                    // first slot depends on HasSolo.
                    if (PathRegularityConfig.HasSingleTrim(regularity))
                    {
                        functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B3"));
                        functionGroup19.AddFunctionGroup(functionGroup20);
                        if (PathRegularityConfig.HasSolo(regularity))
                        {
                            functionGroup20.AddFunction("MomentaryPreTrimSolo", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        }
                        else
                        {
                            functionGroup20.AddFunction(NoFunctionId);
                        }
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction(NoFunctionId);
                        functionGroup20.AddFunction("Trim", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        functionGroup19.AddBlankFunctionGroup();
                    }
                }
                else
                {
                    // The double-input layout mirrors two inputs: the left column uses index 1 and
                    // the right column uses index 2, for the same sequence of functions.
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L1"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    // MultiInputIn, PhantomPower, ActivePad, high-gain sensitivity and the HPF
                    // limiter function sit in the first slot of L1 to L5. ActiveGain sits in the
                    // fourth slot of L6.
                    functionGroup20.AddFunction("MultiInputIn", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L2"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("PhantomPower", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L3"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("ActivePad", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L4"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("ActiveLivePressHoldHighGainSensitivity", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L5"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("ActiveHpfLimiterFudgeToGetItWorking", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L6"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    // ActiveGain with index 1 ends the left column. The right column repeats the
                    // same six leaves with index 2.
                    functionGroup20.AddFunction("ActiveGain", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    // R1 to R6 mirror L1 to L6 with index 2. The leaf at a given row of either
                    // column therefore holds the same function name.
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R1"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("MultiInputIn", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R2"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("PhantomPower", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R3"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("ActivePad", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R4"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("ActiveLivePressHoldHighGainSensitivity", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R5"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("ActiveHpfLimiterFudgeToGetItWorking", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R6"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction("ActiveGain", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                    // B1 pairs the solo and trim for input 1, with MomentaryPreTrimSolo in the
                    // first slot and MultiInputTrim in the fourth.
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B1"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("MomentaryPreTrimSolo", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction("MultiInputTrim", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                    // A blank holds B2 between the two inputs' trim leaves. This brings the
                    // double-input layout to fifteen children.
                    functionGroup19.AddBlankFunctionGroup();
                    // B3 repeats B1's layout for input 2, passing index 2 to both functions.
                    functionGroup20 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B3"));
                    functionGroup19.AddFunctionGroup(functionGroup20);
                    functionGroup20.AddFunction("MomentaryPreTrimSolo", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction(NoFunctionId);
                    functionGroup20.AddFunction("MultiInputTrim", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                }
                // The MG/VCA page is created for every specifier, with no capability test. It
                // receives only the shared nameAvailable group, and the new object is not kept in
                // a local.
                new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.MgVcaPage")).AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
                // The fader page is filled only when IsPath holds for the regularity. Otherwise it
                // gets the shared placeholder, like the gated pages above.
                FunctionGroup functionGroup21 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.FaderPage"));
                if (PathRegularityConfig.IsPath(regularity))
                {
                    // After the sub page is attached, functionGroup22 is reused for the fader
                    // leaves. The sub page stays attached to the page even though the local no
                    // longer refers to it.
                    FunctionGroup functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.FaderSubPage"));
                    functionGroup21.AddFunctionGroup(functionGroup22);
                    FunctionGroup functionGroup23 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Fader"));
                    functionGroup22.AddFunctionGroup(functionGroup23);
                    // This first blank holds position L1, so solo-in-place, if present, starts at
                    // L2.
                    functionGroup23.AddBlankFunctionGroup();
                    // Solo in place gives two leaves: SIPIsolate at L2 and PressHold.SIP at L3.
                    // Without it, two blanks keep L4 in its position.
                    if (PathRegularityConfig.HasSoloInPlace(regularity))
                    {
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L2"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        functionGroup22.AddFunction("SIPIsolate", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L3"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        functionGroup22.AddFunction("PressHold.SIP", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup23.AddBlankFunctionGroup();
                        functionGroup23.AddBlankFunctionGroup();
                    }
                    // monoExp picks between the two solo forms. The momentary form is the only
                    // function on this page at the control surface rather than the audio server.
                    if (PathRegularityConfig.HasSolo(regularity, out bool monoExp))
                    {
                        // The L4 leaf holds one of the two solo functions in its first slot,
                        // followed by three placeholders, whichever form monoExp selects.
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L4"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        if (monoExp)
                        {
                            functionGroup22.AddFunction("Momentary.Solo", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.ControlSurface);
                        }
                        else
                        {
                            functionGroup22.AddFunction("Solo", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        }
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        // Without solo, a blank takes L4 so that FaderMute still lands at L5.
                        functionGroup23.AddBlankFunctionGroup();
                    }
                    // FaderMute is added with no capability test, so every path's fader page has a
                    // mute at L5.
                    functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L5"));
                    functionGroup23.AddFunctionGroup(functionGroup22);
                    functionGroup22.AddFunction("FaderMute", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    functionGroup22.AddFunction(NoFunctionId);
                    functionGroup22.AddFunction(NoFunctionId);
                    functionGroup22.AddFunction(NoFunctionId);
                    // FaderSafe at L6 depends on HasMuteSafe. Otherwise a blank keeps the right
                    // column starting at the next position.
                    if (PathRegularityConfig.HasMuteSafe(regularity))
                    {
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L6"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        functionGroup22.AddFunction("FaderSafe", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup23.AddBlankFunctionGroup();
                    }
                    // This unconditional blank holds R1, so any solo feed selectors start at R2.
                    functionGroup23.AddBlankFunctionGroup();
                    // Configurable solo adds two leaves that share the MainSoloFeedSelect id, told
                    // apart by index 1 at R2 and index 2 at R3.
                    if (PathRegularityConfig.HasConfigurableSolo(regularity))
                    {
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.R2"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        functionGroup22.AddFunction("MainSoloFeedSelect", default(AssignerRegularity?), default(int?), 1, AssignerFunctionLocation.AudioServer);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.R3"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        functionGroup22.AddFunction("MainSoloFeedSelect", default(AssignerRegularity?), default(int?), 2, AssignerFunctionLocation.AudioServer);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        // Two blanks replace R2 and R3 when solo is not configurable.
                        functionGroup23.AddBlankFunctionGroup();
                        functionGroup23.AddBlankFunctionGroup();
                    }
                    // The counter only sets the count: ten to twelve inclusive is three blanks,
                    // which fill R4 to R6.
                    for (int n = 10; n <= 12; n++)
                    {
                        functionGroup23.AddBlankFunctionGroup();
                    }
                    // FaderGain in the fourth slot of B1 is added whenever the fader page is
                    // filled.
                    functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.B1"));
                    functionGroup23.AddFunctionGroup(functionGroup22);
                    functionGroup22.AddFunction(NoFunctionId);
                    functionGroup22.AddFunction(NoFunctionId);
                    functionGroup22.AddFunction(NoFunctionId);
                    functionGroup22.AddFunction("FaderGain", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    // B2 goes to the talkback functions if the regularity supports talkback
                    // inject. The dim functions are considered only when it does not, so a
                    // regularity with both gets talkback.
                    if (PathRegularityConfig.HasTalkbackInject(regularity))
                    {
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.B2"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        // The talkback leaf holds the momentary switch in the first slot and the
                        // inject dim function in the fourth, with two placeholders between.
                        functionGroup22.AddFunction("MomentaryTalkbackSwitch", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction("TalkbackInjectDim", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    }
                    else if (PathRegularityConfig.HasFaderDim(regularity))
                    {
                        functionGroup22 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.B2"));
                        functionGroup23.AddFunctionGroup(functionGroup22);
                        // The dim leaf uses the same layout as the talkback one: the on or off
                        // function in the first slot and its level in the fourth.
                        functionGroup22.AddFunction("FaderDim", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction(NoFunctionId);
                        functionGroup22.AddFunction("FaderDimLevel", default(AssignerRegularity?), default(int?), null, AssignerFunctionLocation.AudioServer);
                    }
                    else
                    {
                        // With neither talkback inject nor fader dim, a blank fills B2.
                        functionGroup23.AddBlankFunctionGroup();
                    }
                    // A final blank holds B3. The Fader group then has fifteen children however
                    // the optional tests fall.
                    functionGroup23.AddBlankFunctionGroup();
                }
                else
                {
                    // A regularity that is not a path gets the shared placeholder instead of a
                    // fader sub page.
                    functionGroup21.AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
                }
                // Like the MG/VCA page, the config page is created for every specifier with no
                // capability test. It receives only the shared nameAvailable group, and its
                // reference is not kept.
                new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.ConfigPage")).AddFunctionGroup(MemoryTypeDriveConverter.nameAvailable);
            }
        }
    }
}
