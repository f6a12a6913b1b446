/*
 * Builds a tree of function groups for every function-group specifier produced from the
 * regularities in previousSyncObject. For each specifier it creates Dynamics, Delay, Pan, EQ,
 * Input, MgVca, Fader and Config page groups, each keyed by an id that the specifier derives from
 * a fixed string. A page whose feature the specifier's regularity lacks, according to the static
 * PathRegularityConfig queries, gets the shared ToolbarResolverActivityQueue.colorID group instead
 * of content. Otherwise the page holds a sub-page, the sub-page holds a content group, and the
 * content group is filled with fifteen positioned slots, L1 to L6, R1 to R6 and B1 to B3.
 * Positions with nothing to offer get blank groups, so every later slot keeps its place.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using System.Linq;
using UIConfig = PRIRORA.UIConfig;
namespace SmallScreen
{
    internal partial class StubOptionsActivityQueue : PRIRORA.AssignerGroups.GroupBuilder
    {
        /// <summary>
        /// Creates every group with new on each run and reuses nothing from an earlier pass. The
        /// shape of each tree depends only on the specifier's regularity, as judged by the
        /// PathRegularityConfig queries. The ids depend on the specifier through ToFunctionGroupId.
        /// Inside a page, slots are positional: the order of the AddFunctionGroup and
        /// AddBlankFunctionGroup calls on a content group decides which position each slot takes.
        /// The order of the AddFunction calls on a slot decides which of its four entries each
        /// function fills.
        /// </summary>
        private void DeleteProcess()
        {
            // SelectMany flattens the per-regularity results. Each AssignerRegularity in
            // previousSyncObject is passed to ChangeVector, and every FunctionGroupSpecifier it
            // yields is visited in turn, so one regularity may give zero, one or several
            // specifiers. An empty previousSyncObject, or ChangeVector returning only empty
            // sequences, leaves the loop body unrun. A null previousSyncObject makes SelectMany
            // throw ArgumentNullException before any group is built.
            foreach (FunctionGroupSpecifier specifier in previousSyncObject.SelectMany<AssignerRegularity, FunctionGroupSpecifier>(ChangeVector))
            {
                // The regularity comes from the specifier, not from the outer sequence element,
                // and every feature test below is made against this value. Two specifiers with the
                // same regularity therefore get trees of the same shape and differ only in the ids
                // that ToFunctionGroupId produces.
                AssignerRegularity regularity = specifier.Regularity;
                // Declared once for the whole loop body and reassigned just before each call that
                // passes a parameter number. Its value at a call always comes from the nearest
                // assignment above that call. Calls that need no parameter number pass a literal
                // null and never read this variable, so a stale value from an earlier slot cannot
                // leak into them.
                int? parameterId;
                // Every page uses the same pattern: a top group keyed by a
                // ControlTilePathEncodersFunctions page string, and then either the shared
                // placeholder or a SubPage group. The SubPage group in turn holds the content
                // group that receives the positioned slots.
                FunctionGroup functionGroup = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DynamicsPage"));
                // Without dynamics the page still exists but holds only
                // ToolbarResolverActivityQueue.colorID, the same static member that every
                // absent-feature page in this method receives. Content is built only in the else
                // branch.
                if (!PRIRORA.UIConfig.PathRegularityConfig.HasDynamics(regularity))
                {
                    functionGroup.AddFunctionGroup(ToolbarResolverActivityQueue.colorID);
                }
                else
                {
                    // Three nesting levels follow: the page holds the sub-page, the sub-page holds
                    // the content group, and the content group (functionGroup3) holds the slots.
                    // Slot order matters only among the calls made on the content group itself.
                    FunctionGroup functionGroup2 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DynamicsSubPage"));
                    functionGroup.AddFunctionGroup(functionGroup2);
                    FunctionGroup functionGroup3 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Dynamics"));
                    functionGroup2.AddFunctionGroup(functionGroup3);
                    // L1 is the first of fifteen positions filled in the order L1 to L6, R1 to R6,
                    // B1 to B3. Each slot gets four AddFunction entries. Here three NoFunctionId
                    // fillers come first, so CompThreshold lands in the fourth entry. Every L and
                    // R slot on this page uses the same fillers-then-function order.
                    FunctionGroup functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L1"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    // The temporaries (functionGroup5, functionName, value, deviceInstance) only
                    // alias the slot and hold null values. The call is the same as passing the
                    // slot's name argument, null regularity, null device instance, null parameter
                    // and TopPanelOnly directly.
                    FunctionGroup functionGroup5 = functionGroup4;
                    string functionName = "CompThreshold";
                    AssignerRegularity? value = null;
                    int? deviceInstance = null;
                    functionGroup5.AddFunction(functionName, value, deviceInstance, null, AssignerFunctionLocation.TopPanelOnly);
                    // functionGroup4 is rebound to each new slot right after the previous slot is
                    // filled. Every AddFunction call up to the next rebinding therefore goes into
                    // the slot just attached. L2 holds CompRatio in its fourth entry.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L2"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup6 = functionGroup4;
                    string functionName2 = "CompRatio";
                    AssignerRegularity? value2 = null;
                    int? deviceInstance2 = null;
                    functionGroup6.AddFunction(functionName2, value2, deviceInstance2, null, AssignerFunctionLocation.TopPanelOnly);
                    // L3 holds CompKnee. L4 to L6 repeat the pattern for CompAttackTime,
                    // CompReleaseTime and CompHoldoffTime, so positions 1 to 6 carry the six Comp
                    // functions, each behind three fillers.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L3"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup7 = functionGroup4;
                    string functionName3 = "CompKnee";
                    AssignerRegularity? value3 = null;
                    int? deviceInstance3 = null;
                    functionGroup7.AddFunction(functionName3, value3, deviceInstance3, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L4"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup8 = functionGroup4;
                    string functionName4 = "CompAttackTime";
                    AssignerRegularity? value4 = null;
                    int? deviceInstance4 = null;
                    functionGroup8.AddFunction(functionName4, value4, deviceInstance4, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L5"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup9 = functionGroup4;
                    string functionName5 = "CompReleaseTime";
                    AssignerRegularity? value5 = null;
                    int? deviceInstance5 = null;
                    functionGroup9.AddFunction(functionName5, value5, deviceInstance5, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.L6"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup10 = functionGroup4;
                    string functionName6 = "CompHoldoffTime";
                    AssignerRegularity? value6 = null;
                    int? deviceInstance6 = null;
                    functionGroup10.AddFunction(functionName6, value6, deviceInstance6, null, AssignerFunctionLocation.TopPanelOnly);
                    // The right column starts here. R1 to R6 fill positions 7 to 12 with the six
                    // Gate functions in the same order as the Comp functions on the left:
                    // threshold, then range where the left column has ratio, then knee, attack,
                    // release and holdoff.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R1"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup11 = functionGroup4;
                    string functionName7 = "GateThreshold";
                    AssignerRegularity? value7 = null;
                    int? deviceInstance7 = null;
                    functionGroup11.AddFunction(functionName7, value7, deviceInstance7, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R2"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup12 = functionGroup4;
                    string functionName8 = "GateRange";
                    AssignerRegularity? value8 = null;
                    int? deviceInstance8 = null;
                    functionGroup12.AddFunction(functionName8, value8, deviceInstance8, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R3"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup13 = functionGroup4;
                    string functionName9 = "GateKnee";
                    AssignerRegularity? value9 = null;
                    int? deviceInstance9 = null;
                    functionGroup13.AddFunction(functionName9, value9, deviceInstance9, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R4"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup14 = functionGroup4;
                    string functionName10 = "GateAttackTime";
                    AssignerRegularity? value10 = null;
                    int? deviceInstance10 = null;
                    functionGroup14.AddFunction(functionName10, value10, deviceInstance10, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R5"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup15 = functionGroup4;
                    string functionName11 = "GateReleaseTime";
                    AssignerRegularity? value11 = null;
                    int? deviceInstance11 = null;
                    functionGroup15.AddFunction(functionName11, value11, deviceInstance11, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.R6"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup16 = functionGroup4;
                    string functionName12 = "GateHoldoffTime";
                    AssignerRegularity? value12 = null;
                    int? deviceInstance12 = null;
                    functionGroup16.AddFunction(functionName12, value12, deviceInstance12, null, AssignerFunctionLocation.TopPanelOnly);
                    // Position 13 is a blank group that carries the label "B1". Most other blanks
                    // in this method pass null instead. It keeps CompMakeupGain at position 14.
                    functionGroup3.AddBlankFunctionGroup("B1");
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.CompLPF"));
                    functionGroup4.AddFunction("SelectDynHpf", new AssignerRegularity?(AssignerRegularity.ComponentEffects), 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup17 = functionGroup4;
                    string functionName13 = "CompLPFFrequency";
                    AssignerRegularity? value13 = null;
                    int? deviceInstance13 = null;
                    functionGroup17.AddFunction(functionName13, value13, deviceInstance13, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.CompHPF"));
                    functionGroup4.AddFunction("SelectDynLpf", new AssignerRegularity?(AssignerRegularity.ComponentEffects), 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup18 = functionGroup4;
                    string functionName14 = "CompHPFFrequency";
                    AssignerRegularity? value14 = null;
                    int? deviceInstance14 = null;
                    functionGroup18.AddFunction(functionName14, value14, deviceInstance14, null, AssignerFunctionLocation.TopPanelOnly);
                    // Position 14, named B2, holds CompMakeupGain in its fourth entry. With the
                    // blanks at positions 13 and 15, the content group ends with 6 + 6 + 3 = 15
                    // children.
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.B2"));
                    functionGroup3.AddFunctionGroup(functionGroup4);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup19 = functionGroup4;
                    string functionName15 = "CompMakeupGain";
                    AssignerRegularity? value15 = null;
                    int? deviceInstance15 = null;
                    functionGroup19.AddFunction(functionName15, value15, deviceInstance15, null, AssignerFunctionLocation.TopPanelOnly);
                    // Position 15 closes the Dynamics content with another labelled blank.
                    functionGroup3.AddBlankFunctionGroup("B3");
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.GateLPF"));
                    functionGroup4.AddFunction("SelectDynHpf", new AssignerRegularity?(AssignerRegularity.ComponentEffects), 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup20 = functionGroup4;
                    string functionName16 = "GateLPFFrequency";
                    AssignerRegularity? value16 = null;
                    int? deviceInstance16 = null;
                    functionGroup20.AddFunction(functionName16, value16, deviceInstance16, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup4 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Dynamics.GateHPF"));
                    functionGroup4.AddFunction("SelectDynLpf", new AssignerRegularity?(AssignerRegularity.ComponentEffects), 0, 0);
                    functionGroup4.AddFunction(NoFunctionId);
                    functionGroup4.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup21 = functionGroup4;
                    string functionName17 = "GateHPFFrequency";
                    AssignerRegularity? value17 = null;
                    int? deviceInstance17 = null;
                    functionGroup21.AddFunction(functionName17, value17, deviceInstance17, null, AssignerFunctionLocation.TopPanelOnly);
                }
                // The Delay page uses the same page, sub-page and content nesting, gated by
                // HasDelay. Without it, the page receives only the placeholder.
                FunctionGroup functionGroup23 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DelayPage"));
                if (!PRIRORA.UIConfig.PathRegularityConfig.HasDelay(regularity))
                {
                    functionGroup23.AddFunctionGroup(ToolbarResolverActivityQueue.colorID);
                }
                else
                {
                    FunctionGroup functionGroup24 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.DelaySubPage"));
                    functionGroup23.AddFunctionGroup(functionGroup24);
                    FunctionGroup functionGroup25 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Delay"));
                    functionGroup24.AddFunctionGroup(functionGroup25);
                    // L1 puts Delay in its fourth entry, while L2 puts DelayModeAll in its first.
                    // Within a slot, the order of the AddFunction calls decides which of the four
                    // entries a function occupies.
                    FunctionGroup functionGroup26 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L1"));
                    functionGroup25.AddFunctionGroup(functionGroup26);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup27 = functionGroup26;
                    string functionName19 = "Delay";
                    AssignerRegularity? value19 = null;
                    int? deviceInstance19 = null;
                    functionGroup27.AddFunction(functionName19, value19, deviceInstance19, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup26 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L2"));
                    functionGroup25.AddFunctionGroup(functionGroup26);
                    FunctionGroup functionGroup28 = functionGroup26;
                    string functionName20 = "DelayModeAll";
                    AssignerRegularity? value20 = null;
                    int? deviceInstance20 = null;
                    functionGroup28.AddFunction(functionName20, value20, deviceInstance20, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    // Position 3 stays blank so the all-pass slots that follow land at L4, L5 and
                    // L6. Removing this blank would shift every later slot one position earlier
                    // and leave the page one short of fifteen.
                    functionGroup25.AddBlankFunctionGroup(null);
                    functionGroup26 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L4"));
                    functionGroup25.AddFunctionGroup(functionGroup26);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup29 = functionGroup26;
                    string functionName21 = "AllPassFreq";
                    AssignerRegularity? value21 = null;
                    int? deviceInstance21 = null;
                    // AllPassFreq, AllPassQ and AllPassTypeSecondOrder each receive parameter
                    // number 1, assigned just above each call. AllPassFreq and AllPassQ sit in the
                    // fourth entry of L4 and L5, and AllPassTypeSecondOrder sits in the first
                    // entry of L6.
                    parameterId = 1;
                    functionGroup29.AddFunction(functionName21, value21, deviceInstance21, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup26 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L5"));
                    functionGroup25.AddFunctionGroup(functionGroup26);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup30 = functionGroup26;
                    string functionName22 = "AllPassQ";
                    AssignerRegularity? value22 = null;
                    int? deviceInstance22 = null;
                    parameterId = 1;
                    functionGroup30.AddFunction(functionName22, value22, deviceInstance22, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup26 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.L6"));
                    functionGroup25.AddFunctionGroup(functionGroup26);
                    FunctionGroup functionGroup31 = functionGroup26;
                    string functionName23 = "AllPassTypeSecondOrder";
                    AssignerRegularity? value23 = null;
                    int? deviceInstance23 = null;
                    parameterId = 1;
                    functionGroup31.AddFunction(functionName23, value23, deviceInstance23, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    // Six blanks fill positions 7 to 12, the whole right column. The counter runs
                    // from 7 to 12 inclusive, which gives 12 - 7 + 1 = 6 iterations, and it is
                    // never read inside the loop.
                    for (int i = 7; i <= 12; i++)
                    {
                        functionGroup25.AddBlankFunctionGroup(null);
                    }
                    // B1 takes AllPassPolarity in its first entry and passes a null parameter,
                    // unlike the other all-pass functions. The two blanks after it fill B2 and B3,
                    // bringing the page to fifteen positions.
                    functionGroup26 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Delay.B1"));
                    functionGroup25.AddFunctionGroup(functionGroup26);
                    FunctionGroup functionGroup32 = functionGroup26;
                    string functionName24 = "AllPassPolarity";
                    AssignerRegularity? value24 = null;
                    int? deviceInstance24 = null;
                    functionGroup32.AddFunction(functionName24, value24, deviceInstance24, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup26.AddFunction(NoFunctionId);
                    functionGroup25.AddBlankFunctionGroup(null);
                    functionGroup25.AddBlankFunctionGroup(null);
                }
                // The Pan page is gated by HasPan and follows the same nesting as the pages before
                // it.
                FunctionGroup functionGroup33 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.PanPage"));
                if (!PRIRORA.UIConfig.PathRegularityConfig.HasPan(regularity))
                {
                    functionGroup33.AddFunctionGroup(ToolbarResolverActivityQueue.colorID);
                }
                else
                {
                    FunctionGroup functionGroup34 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.PanSubPage"));
                    functionGroup33.AddFunctionGroup(functionGroup34);
                    FunctionGroup functionGroup35 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Pan"));
                    functionGroup34.AddFunctionGroup(functionGroup35);
                    // L1 holds PanReset in its second entry, with one filler before it and two
                    // after.
                    FunctionGroup functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L1"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup37 = functionGroup36;
                    string functionName25 = "PanReset";
                    AssignerRegularity? value25 = null;
                    int? deviceInstance25 = null;
                    functionGroup37.AddFunction(functionName25, value25, deviceInstance25, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L2"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    // The three shortcut slots, L2 to L4, use the shorter AddFunction overload. It
                    // names AssignerRegularity.Pan explicitly with two numeric arguments, instead
                    // of the null regularity and device instance given to the other pan functions.
                    // Each shortcut sits in the first entry of its slot.
                    functionGroup36.AddFunction("Pan.PanShortcutLeft", new AssignerRegularity?(AssignerRegularity.Pan), new int?(1), 0);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L3"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction("Pan.PanShortcutCentre", new AssignerRegularity?(AssignerRegularity.Pan), new int?(1), 0);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L4"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction("Pan.PanShortcutRight", new AssignerRegularity?(AssignerRegularity.Pan), new int?(1), 0);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    // Position 5 is blank so that PanFeedLfeOnly stays at L6, in its slot's first
                    // entry.
                    functionGroup35.AddBlankFunctionGroup(null);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.L6"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    FunctionGroup functionGroup38 = functionGroup36;
                    string functionName26 = "PanFeedLfeOnly";
                    AssignerRegularity? value26 = null;
                    int? deviceInstance26 = null;
                    functionGroup38.AddFunction(functionName26, value26, deviceInstance26, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    // R1 to R6 hold the six pan controls PanLeftRight, PanWidth, PanDivergence,
                    // PanFrontRear, PanDepth and PanLFEGain, each in the fourth entry after three
                    // fillers.
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R1"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup39 = functionGroup36;
                    string functionName27 = "PanLeftRight";
                    AssignerRegularity? value27 = null;
                    int? deviceInstance27 = null;
                    functionGroup39.AddFunction(functionName27, value27, deviceInstance27, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R2"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup40 = functionGroup36;
                    string functionName28 = "PanWidth";
                    AssignerRegularity? value28 = null;
                    int? deviceInstance28 = null;
                    functionGroup40.AddFunction(functionName28, value28, deviceInstance28, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R3"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup41 = functionGroup36;
                    string functionName29 = "PanDivergence";
                    AssignerRegularity? value29 = null;
                    int? deviceInstance29 = null;
                    functionGroup41.AddFunction(functionName29, value29, deviceInstance29, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R4"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup42 = functionGroup36;
                    string functionName30 = "PanFrontRear";
                    AssignerRegularity? value30 = null;
                    int? deviceInstance30 = null;
                    functionGroup42.AddFunction(functionName30, value30, deviceInstance30, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R5"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup43 = functionGroup36;
                    string functionName31 = "PanDepth";
                    AssignerRegularity? value31 = null;
                    int? deviceInstance31 = null;
                    functionGroup43.AddFunction(functionName31, value31, deviceInstance31, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup36 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Pan.R6"));
                    functionGroup35.AddFunctionGroup(functionGroup36);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    functionGroup36.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup44 = functionGroup36;
                    string functionName32 = "PanLFEGain";
                    AssignerRegularity? value32 = null;
                    int? deviceInstance32 = null;
                    functionGroup44.AddFunction(functionName32, value32, deviceInstance32, null, AssignerFunctionLocation.TopPanelOnly);
                    // Three blanks fill B1 to B3. The counter runs from 1 to 3 and is not read, so
                    // the Pan content again totals 6 + 6 + 3 = 15 positions.
                    for (int j = 1; j <= 3; j++)
                    {
                        functionGroup35.AddBlankFunctionGroup(null);
                    }
                }
                // The EQ page is gated by HasEQ. Without EQ it gets the placeholder only.
                FunctionGroup functionGroup45 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.EQPage"));
                if (!PRIRORA.UIConfig.PathRegularityConfig.HasEQ(regularity))
                {
                    functionGroup45.AddFunctionGroup(ToolbarResolverActivityQueue.colorID);
                }
                else
                {
                    FunctionGroup functionGroup46 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.EQSubPage"));
                    functionGroup45.AddFunctionGroup(functionGroup46);
                    FunctionGroup functionGroup47 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.EQ"));
                    functionGroup46.AddFunctionGroup(functionGroup47);
                    FunctionGroup functionGroup48;
                    // Each pass adds three consecutive slots for one band, so four passes fill
                    // positions 1 to 12: band 1 takes positions 1 to 3, band 2 positions 4 to 6,
                    // band 3 positions 7 to 9 and band 4 positions 10 to 12. The slot ids are
                    // built by string concatenation, so for k = 2 they are CTPEFuncs.EQ.Band2.1,
                    // CTPEFuncs.EQ.Band2.2 and CTPEFuncs.EQ.Band2.3.
                    for (int k = 1; k <= 4; k++)
                    {
                        functionGroup48 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.Band" + k.ToString() + ".1"));
                        functionGroup47.AddFunctionGroup(functionGroup48);
                        functionGroup48.AddFunction(NoFunctionId);
                        functionGroup48.AddFunction(NoFunctionId);
                        functionGroup48.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup49 = functionGroup48;
                        string functionName33 = "EQFreq";
                        AssignerRegularity? value33 = null;
                        int? deviceInstance33 = null;
                        // parameterId is set from the loop counter before each of the three calls.
                        // EQFreq, EQQ and EQGain in one band therefore all carry that band's
                        // number, from 1 to 4. Each function sits in the fourth entry behind three
                        // fillers.
                        parameterId = new int?(k);
                        functionGroup49.AddFunction(functionName33, value33, deviceInstance33, parameterId, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup48 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.Band" + k.ToString() + ".2"));
                        functionGroup47.AddFunctionGroup(functionGroup48);
                        functionGroup48.AddFunction(NoFunctionId);
                        functionGroup48.AddFunction(NoFunctionId);
                        functionGroup48.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup50 = functionGroup48;
                        string functionName34 = "EQQ";
                        AssignerRegularity? value34 = null;
                        int? deviceInstance34 = null;
                        parameterId = new int?(k);
                        functionGroup50.AddFunction(functionName34, value34, deviceInstance34, parameterId, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup48 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.Band" + k.ToString() + ".3"));
                        functionGroup47.AddFunctionGroup(functionGroup48);
                        functionGroup48.AddFunction(NoFunctionId);
                        functionGroup48.AddFunction(NoFunctionId);
                        functionGroup48.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup51 = functionGroup48;
                        string functionName35 = "EQGain";
                        AssignerRegularity? value35 = null;
                        int? deviceInstance35 = null;
                        parameterId = new int?(k);
                        functionGroup51.AddFunction(functionName35, value35, deviceInstance35, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    }
                    // After the bands, position 13 (B1) holds FilterFreq with parameter 1,
                    // position 14 is blank, and position 15 (B3) holds FilterFreq with parameter
                    // 2. The two uses of the same function name differ only by that number.
                    functionGroup48 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.B1"));
                    functionGroup47.AddFunctionGroup(functionGroup48);
                    functionGroup48.AddFunction(NoFunctionId);
                    functionGroup48.AddFunction(NoFunctionId);
                    functionGroup48.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup52 = functionGroup48;
                    string functionName36 = "FilterFreq";
                    AssignerRegularity? value36 = null;
                    int? deviceInstance36 = null;
                    parameterId = 1;
                    functionGroup52.AddFunction(functionName36, value36, deviceInstance36, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup47.AddBlankFunctionGroup(null);
                    functionGroup48 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.EQ.B3"));
                    functionGroup47.AddFunctionGroup(functionGroup48);
                    functionGroup48.AddFunction(NoFunctionId);
                    functionGroup48.AddFunction(NoFunctionId);
                    functionGroup48.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup53 = functionGroup48;
                    string functionName37 = "FilterFreq";
                    AssignerRegularity? value37 = null;
                    int? deviceInstance37 = null;
                    parameterId = 2;
                    functionGroup53.AddFunction(functionName37, value37, deviceInstance37, parameterId, AssignerFunctionLocation.TopPanelOnly);
                }
                // The Input page has no feature test of its own, so it always gets a sub-page and
                // a content group. When no input kind applies, the content starts with eight
                // blanks, and the later stereo, polarity and trim tests can still add slots after
                // them.
                FunctionGroup functionGroup54 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.InputPage"));
                FunctionGroup functionGroup55 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.InputSubPage"));
                functionGroup54.AddFunctionGroup(functionGroup55);
                FunctionGroup functionGroup56 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Input"));
                functionGroup55.AddFunctionGroup(functionGroup56);
                // Three mutually exclusive layouts are tried in order: external and default inputs
                // first, then a single-input layout when HasDoubleInput is false, and otherwise
                // the two-input layout. A regularity that passes both HasExtAndDefaultInputs and
                // HasDoubleInput gets only the first layout, because the else-if is never reached.
                if (PRIRORA.UIConfig.PathRegularityConfig.HasExtAndDefaultInputs(regularity))
                {
                    FunctionGroup functionGroup57;
                    // Builds six slots, L1 to L6, each with ExtSelectInput in its first entry and
                    // the loop counter as its parameter number. For l = 4 the slot id key is
                    // CTPEFuncs.Input.L4 and the parameter is 4.
                    for (int l = 1; l <= 6; l++)
                    {
                        functionGroup57 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L" + l.ToString()));
                        functionGroup56.AddFunctionGroup(functionGroup57);
                        FunctionGroup functionGroup58 = functionGroup57;
                        string functionName38 = "ExtSelectInput";
                        AssignerRegularity? value38 = null;
                        int? deviceInstance38 = null;
                        parameterId = new int?(l);
                        functionGroup58.AddFunction(functionName38, value38, deviceInstance38, parameterId, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup57.AddFunction(NoFunctionId);
                        functionGroup57.AddFunction(NoFunctionId);
                        functionGroup57.AddFunction(NoFunctionId);
                    }
                    // R1 to R3 hold ExtInputSelect, DirectInputSum and DefaultInputSelect, each in
                    // the first entry with a null parameter.
                    functionGroup57 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R1"));
                    functionGroup56.AddFunctionGroup(functionGroup57);
                    FunctionGroup functionGroup59 = functionGroup57;
                    string functionName39 = "ExtInputSelect";
                    AssignerRegularity? value39 = null;
                    int? deviceInstance39 = null;
                    functionGroup59.AddFunction(functionName39, value39, deviceInstance39, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R2"));
                    functionGroup56.AddFunctionGroup(functionGroup57);
                    FunctionGroup functionGroup60 = functionGroup57;
                    string functionName40 = "DirectInputSum";
                    AssignerRegularity? value40 = null;
                    int? deviceInstance40 = null;
                    functionGroup60.AddFunction(functionName40, value40, deviceInstance40, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R3"));
                    functionGroup56.AddFunctionGroup(functionGroup57);
                    FunctionGroup functionGroup61 = functionGroup57;
                    string functionName41 = "DefaultInputSelect";
                    AssignerRegularity? value41 = null;
                    int? deviceInstance41 = null;
                    functionGroup61.AddFunction(functionName41, value41, deviceInstance41, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57.AddFunction(NoFunctionId);
                    functionGroup57.AddFunction(NoFunctionId);
                    // Four blanks take positions 10 to 13, that is R4, R5, R6 and B1. The optional
                    // polarity and trim slots that follow therefore land on B2 and B3.
                    for (int m = 1; m <= 4; m++)
                    {
                        functionGroup56.AddBlankFunctionGroup(null);
                    }
                    // Either the polarity slot or a blank is added, so position 14 is filled
                    // whichever way the test goes.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasSinglePolarityInvert(regularity))
                    {
                        functionGroup57 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B2"));
                        functionGroup56.AddFunctionGroup(functionGroup57);
                        FunctionGroup functionGroup62 = functionGroup57;
                        string functionName42 = "InputPolarity";
                        AssignerRegularity? value42 = null;
                        int? deviceInstance42 = null;
                        functionGroup62.AddFunction(functionName42, value42, deviceInstance42, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup57.AddFunction(NoFunctionId);
                        functionGroup57.AddFunction(NoFunctionId);
                        functionGroup57.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup56.AddBlankFunctionGroup(null);
                    }

                    // Position 15 is a blank when the regularity has no single trim, and the B3
                    // slot otherwise. Inside the slot, the first entry is MomentaryPreTrimSolo
                    // when HasSolo is true and a filler when it is not, so Trim stays in the
                    // fourth entry in both cases.
                    if (!PRIRORA.UIConfig.PathRegularityConfig.HasSingleTrim(regularity))
                    {
                        functionGroup56.AddBlankFunctionGroup(null);
                    }
                    else
                    {
                        functionGroup57 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B3"));
                        functionGroup56.AddFunctionGroup(functionGroup57);
                        if (PRIRORA.UIConfig.PathRegularityConfig.HasSolo(regularity))
                        {
                            FunctionGroup functionGroup63 = functionGroup57;
                            string functionName43 = "MomentaryPreTrimSolo";
                            AssignerRegularity? value43 = null;
                            int? deviceInstance43 = null;
                            functionGroup63.AddFunction(functionName43, value43, deviceInstance43, null, AssignerFunctionLocation.TopPanelOnly);
                        }
                        else
                        {
                            functionGroup57.AddFunction(NoFunctionId);
                        }
                        functionGroup57.AddFunction(NoFunctionId);
                        functionGroup57.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup64 = functionGroup57;
                        string functionName44 = "Trim";
                        AssignerRegularity? value44 = null;
                        int? deviceInstance44 = null;
                        functionGroup64.AddFunction(functionName44, value44, deviceInstance44, null, AssignerFunctionLocation.TopPanelOnly);
                    }
                }
                else if (!PRIRORA.UIConfig.PathRegularityConfig.HasDoubleInput(regularity))
                {
                    // This is the single-input layout. Without a standard input, eight blanks take
                    // positions 1 to 8. With one, those eight positions are L1 to L6, R1 and R2,
                    // and L2 and R2 are blank unless both HasSolo and HasSingleTrim hold. Either
                    // way exactly eight children are added here, so the shared tail that follows
                    // starts at position 9.
                    if (!PRIRORA.UIConfig.PathRegularityConfig.HasStandardInput(regularity))
                    {
                        for (int n = 1; n <= 8; n++)
                        {
                            functionGroup56.AddBlankFunctionGroup(null);
                        }
                    }
                    else
                    {
                        // L1 holds SourceAIn in its second entry, with one filler before it and
                        // two after. R1 later mirrors this with SourceBIn.
                        FunctionGroup functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L1"));
                        functionGroup56.AddFunctionGroup(functionGroup63);
                        functionGroup63.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup64 = functionGroup63;
                        string functionName43 = "SourceAIn";
                        AssignerRegularity? value43 = null;
                        int? deviceInstance43 = null;
                        functionGroup64.AddFunction(functionName43, value43, deviceInstance43, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        // The per-source solo slot needs both solo and a single trim; otherwise
                        // position 2 is a blank. The same two-part condition is tested again for
                        // R2 at the end of this branch.
                        if (PRIRORA.UIConfig.PathRegularityConfig.HasSolo(regularity) && PRIRORA.UIConfig.PathRegularityConfig.HasSingleTrim(regularity))
                        {
                            functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L2"));
                            functionGroup56.AddFunctionGroup(functionGroup63);
                            FunctionGroup functionGroup65 = functionGroup63;
                            // The name is used exactly as written, including the space and the
                            // trailing letter. The R2 slot uses the variant ending in B.
                            string functionName44 = "MomentaryPreTrimSolo A";
                            AssignerRegularity? value44 = null;
                            int? deviceInstance44 = null;
                            functionGroup65.AddFunction(functionName44, value44, deviceInstance44, null, AssignerFunctionLocation.TopPanelOnly);
                            functionGroup63.AddFunction(NoFunctionId);
                            functionGroup63.AddFunction(NoFunctionId);
                            functionGroup63.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            functionGroup56.AddBlankFunctionGroup(null);
                        }
                        // L3 to L6 are added whenever the input is standard: PhantomPower,
                        // ActivePad, ActiveLivePressHoldHighGainSensitivity and
                        // ActiveHpfLimiterFudgeToGetItWorking, each in the first entry of its
                        // slot.
                        functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L3"));
                        functionGroup56.AddFunctionGroup(functionGroup63);
                        FunctionGroup functionGroup66 = functionGroup63;
                        string functionName45 = "PhantomPower";
                        AssignerRegularity? value45 = null;
                        int? deviceInstance45 = null;
                        functionGroup66.AddFunction(functionName45, value45, deviceInstance45, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L4"));
                        functionGroup56.AddFunctionGroup(functionGroup63);
                        FunctionGroup functionGroup67 = functionGroup63;
                        string functionName46 = "ActivePad";
                        AssignerRegularity? value46 = null;
                        int? deviceInstance46 = null;
                        functionGroup67.AddFunction(functionName46, value46, deviceInstance46, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L5"));
                        functionGroup56.AddFunctionGroup(functionGroup63);
                        FunctionGroup functionGroup68 = functionGroup63;
                        string functionName47 = "ActiveLivePressHoldHighGainSensitivity";
                        AssignerRegularity? value47 = null;
                        int? deviceInstance47 = null;
                        functionGroup68.AddFunction(functionName47, value47, deviceInstance47, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L6"));
                        functionGroup56.AddFunctionGroup(functionGroup63);
                        FunctionGroup functionGroup69 = functionGroup63;
                        string functionName48 = "ActiveHpfLimiterFudgeToGetItWorking";
                        AssignerRegularity? value48 = null;
                        int? deviceInstance48 = null;
                        functionGroup69.AddFunction(functionName48, value48, deviceInstance48, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R1"));
                        functionGroup56.AddFunctionGroup(functionGroup63);
                        functionGroup63.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup70 = functionGroup63;
                        string functionName49 = "SourceBIn";
                        AssignerRegularity? value49 = null;
                        int? deviceInstance49 = null;
                        functionGroup70.AddFunction(functionName49, value49, deviceInstance49, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup63.AddFunction(NoFunctionId);
                        functionGroup63.AddFunction(NoFunctionId);
                        if (PRIRORA.UIConfig.PathRegularityConfig.HasSolo(regularity) && PRIRORA.UIConfig.PathRegularityConfig.HasSingleTrim(regularity))
                        {
                            functionGroup63 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R2"));
                            functionGroup56.AddFunctionGroup(functionGroup63);
                            FunctionGroup functionGroup71 = functionGroup63;
                            string functionName50 = "MomentaryPreTrimSolo B";
                            AssignerRegularity? value50 = null;
                            int? deviceInstance50 = null;
                            functionGroup71.AddFunction(functionName50, value50, deviceInstance50, null, AssignerFunctionLocation.TopPanelOnly);
                            functionGroup63.AddFunction(NoFunctionId);
                            functionGroup63.AddFunction(NoFunctionId);
                            functionGroup63.AddFunction(NoFunctionId);
                        }
                        else
                        {
                            functionGroup56.AddBlankFunctionGroup(null);
                        }
                    }
                    // Positions 9 and 10 (R3 and R4) hold Balance in the fourth entry of R3 and
                    // CycleAllMonoModes in the first entry of R4, or two blanks when
                    // HasStereoInputFunctions is false. This test does not depend on
                    // HasStandardInput, so these slots can follow the eight leading blanks.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasStereoInputFunctions(regularity))
                    {
                        FunctionGroup functionGroup72 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R3"));
                        functionGroup56.AddFunctionGroup(functionGroup72);
                        functionGroup72.AddFunction(NoFunctionId);
                        functionGroup72.AddFunction(NoFunctionId);
                        functionGroup72.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup73 = functionGroup72;
                        string functionName51 = "Balance";
                        AssignerRegularity? value51 = null;
                        int? deviceInstance51 = null;
                        functionGroup73.AddFunction(functionName51, value51, deviceInstance51, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup72 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R4"));
                        functionGroup56.AddFunctionGroup(functionGroup72);
                        FunctionGroup functionGroup74 = functionGroup72;
                        string functionName52 = "CycleAllMonoModes";
                        AssignerRegularity? value52 = null;
                        int? deviceInstance52 = null;
                        functionGroup74.AddFunction(functionName52, value52, deviceInstance52, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup72.AddFunction(NoFunctionId);
                        functionGroup72.AddFunction(NoFunctionId);
                        functionGroup72.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup56.AddBlankFunctionGroup(null);
                        functionGroup56.AddBlankFunctionGroup(null);
                    }

                    // Positions 11 to 13 are R5, R6 and B1. HasStandardInput is asked a second
                    // time here. The three-iteration blank loop matches the three slots built in
                    // the else branch, so the position count comes out the same either way.
                    if (!PRIRORA.UIConfig.PathRegularityConfig.HasStandardInput(regularity))
                    {
                        for (int index = 1; index <= 3; index++)
                        {
                            functionGroup56.AddBlankFunctionGroup(null);
                        }
                    }
                    else
                    {
                        // R5 holds Attention and R6 holds ClearAllAttentionLeds, each in the first
                        // entry with three fillers after it.
                        FunctionGroup functionGroup75 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R5"));
                        functionGroup56.AddFunctionGroup(functionGroup75);
                        FunctionGroup functionGroup76 = functionGroup75;
                        string functionName53 = "Attention";
                        AssignerRegularity? value53 = null;
                        int? deviceInstance53 = null;
                        functionGroup76.AddFunction(functionName53, value53, deviceInstance53, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup75.AddFunction(NoFunctionId);
                        functionGroup75.AddFunction(NoFunctionId);
                        functionGroup75.AddFunction(NoFunctionId);
                        functionGroup75 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R6"));
                        functionGroup56.AddFunctionGroup(functionGroup75);
                        FunctionGroup functionGroup77 = functionGroup75;
                        string functionName54 = "ClearAllAttentionLeds";
                        AssignerRegularity? value54 = null;
                        int? deviceInstance54 = null;
                        functionGroup77.AddFunction(functionName54, value54, deviceInstance54, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup75.AddFunction(NoFunctionId);
                        functionGroup75.AddFunction(NoFunctionId);
                        functionGroup75.AddFunction(NoFunctionId);
                        // B1 carries two functions: MomentaryGainAudition in the first entry and
                        // ActiveGain in the fourth, with two fillers between them.
                        functionGroup75 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B1"));
                        functionGroup56.AddFunctionGroup(functionGroup75);
                        FunctionGroup functionGroup78 = functionGroup75;
                        string functionName55 = "MomentaryGainAudition";
                        AssignerRegularity? value55 = null;
                        int? deviceInstance55 = null;
                        functionGroup78.AddFunction(functionName55, value55, deviceInstance55, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup75.AddFunction(NoFunctionId);
                        functionGroup75.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup79 = functionGroup75;
                        string functionName56 = "ActiveGain";
                        AssignerRegularity? value56 = null;
                        int? deviceInstance56 = null;
                        functionGroup79.AddFunction(functionName56, value56, deviceInstance56, null, AssignerFunctionLocation.TopPanelOnly);
                    }
                    // Applies the same polarity-or-blank rule as the external-input layout, again
                    // filling position 14.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasSinglePolarityInvert(regularity))
                    {
                        FunctionGroup functionGroup80 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B2"));
                        functionGroup56.AddFunctionGroup(functionGroup80);
                        FunctionGroup functionGroup81 = functionGroup80;
                        string functionName57 = "InputPolarity";
                        AssignerRegularity? value57 = null;
                        int? deviceInstance57 = null;
                        functionGroup81.AddFunction(functionName57, value57, deviceInstance57, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup80.AddFunction(NoFunctionId);
                        functionGroup80.AddFunction(NoFunctionId);
                        functionGroup80.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup56.AddBlankFunctionGroup(null);
                    }

                    // Applies the same trim-or-blank rule as the external-input layout, filling
                    // position 15 and ending the page at fifteen positions.
                    if (!PRIRORA.UIConfig.PathRegularityConfig.HasSingleTrim(regularity))
                    {
                        functionGroup56.AddBlankFunctionGroup(null);
                    }
                    else
                    {
                        FunctionGroup functionGroup82 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B3"));
                        functionGroup56.AddFunctionGroup(functionGroup82);
                        if (PRIRORA.UIConfig.PathRegularityConfig.HasSolo(regularity))
                        {
                            FunctionGroup functionGroup83 = functionGroup82;
                            string functionName58 = "MomentaryPreTrimSolo";
                            AssignerRegularity? value58 = null;
                            int? deviceInstance58 = null;
                            functionGroup83.AddFunction(functionName58, value58, deviceInstance58, null, AssignerFunctionLocation.TopPanelOnly);
                        }
                        else
                        {
                            functionGroup82.AddFunction(NoFunctionId);
                        }
                        functionGroup82.AddFunction(NoFunctionId);
                        functionGroup82.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup84 = functionGroup82;
                        string functionName59 = "Trim";
                        AssignerRegularity? value59 = null;
                        int? deviceInstance59 = null;
                        functionGroup84.AddFunction(functionName59, value59, deviceInstance59, null, AssignerFunctionLocation.TopPanelOnly);
                    }
                }
                else
                {
                    // This is the two-input layout. The left column serves input 1 and the right
                    // column serves input 2: the same six functions appear in L1 to L6 and in R1
                    // to R6, told apart only by parameter number 1 or 2. The first five slots on
                    // each side hold their function in the first entry, while ActiveGain at L6 and
                    // R6 sits in the fourth.
                    FunctionGroup functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L1"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup86 = functionGroup85;
                    string functionName60 = "MultiInputIn";
                    parameterId = new int?(1);
                    functionGroup86.AddFunction(functionName60, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L2"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup87 = functionGroup85;
                    string functionName61 = "PhantomPower";
                    parameterId = new int?(1);
                    functionGroup87.AddFunction(functionName61, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L3"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup88 = functionGroup85;
                    string functionName62 = "ActivePad";
                    parameterId = new int?(1);
                    functionGroup88.AddFunction(functionName62, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L4"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup89 = functionGroup85;
                    string functionName63 = "ActiveLivePressHoldHighGainSensitivity";
                    parameterId = new int?(1);
                    functionGroup89.AddFunction(functionName63, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L5"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup90 = functionGroup85;
                    string functionName64 = "ActiveHpfLimiterFudgeToGetItWorking";
                    // Only this call passes the regularity and device instance through named null
                    // locals. The result is the same as the literal nulls passed by the calls
                    // around it.
                    AssignerRegularity? value60 = null;
                    int? deviceInstance60 = null;
                    parameterId = new int?(1);
                    functionGroup90.AddFunction(functionName64, value60, deviceInstance60, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.L6"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup91 = functionGroup85;
                    string functionName65 = "ActiveGain";
                    parameterId = new int?(1);
                    functionGroup91.AddFunction(functionName65, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R1"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup92 = functionGroup85;
                    string functionName66 = "MultiInputIn";
                    parameterId = new int?(2);
                    functionGroup92.AddFunction(functionName66, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R2"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup93 = functionGroup85;
                    string functionName67 = "PhantomPower";
                    parameterId = new int?(2);
                    functionGroup93.AddFunction(functionName67, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R3"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup94 = functionGroup85;
                    string functionName68 = "ActivePad";
                    parameterId = new int?(2);
                    functionGroup94.AddFunction(functionName68, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R4"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup95 = functionGroup85;
                    string functionName69 = "ActiveLivePressHoldHighGainSensitivity";
                    parameterId = new int?(2);
                    functionGroup95.AddFunction(functionName69, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R5"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup96 = functionGroup85;
                    string functionName70 = "ActiveHpfLimiterFudgeToGetItWorking";
                    parameterId = new int?(2);
                    functionGroup96.AddFunction(functionName70, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.R6"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup97 = functionGroup85;
                    string functionName71 = "ActiveGain";
                    parameterId = new int?(2);
                    functionGroup97.AddFunction(functionName71, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    // B1 and B3 hold the solo and trim pair for input 1 and input 2, with
                    // MomentaryPreTrimSolo in the first entry and MultiInputTrim in the fourth.
                    // The blank between them keeps B2 empty, so the layout still ends at fifteen
                    // positions.
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B1"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup98 = functionGroup85;
                    string functionName72 = "MomentaryPreTrimSolo";
                    parameterId = new int?(1);
                    functionGroup98.AddFunction(functionName72, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup99 = functionGroup85;
                    string functionName73 = "MultiInputTrim";
                    parameterId = new int?(1);
                    functionGroup99.AddFunction(functionName73, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup56.AddBlankFunctionGroup(null);
                    functionGroup85 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Input.B3"));
                    functionGroup56.AddFunctionGroup(functionGroup85);
                    FunctionGroup functionGroup100 = functionGroup85;
                    string functionName74 = "MomentaryPreTrimSolo";
                    parameterId = new int?(2);
                    functionGroup100.AddFunction(functionName74, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup85.AddFunction(NoFunctionId);
                    functionGroup85.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup101 = functionGroup85;
                    string functionName75 = "MultiInputTrim";
                    parameterId = new int?(2);
                    functionGroup101.AddFunction(functionName75, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                }
                // The MgVca page never gets content. It always receives the placeholder, whatever
                // the regularity.
                FunctionGroup functionGroup102 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.MgVcaPage"));
                functionGroup102.AddFunctionGroup(ToolbarResolverActivityQueue.colorID);
                FunctionGroup functionGroup104 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.FaderPage"));
                // The Fader page is built only when IsPath holds. Otherwise it gets the
                // placeholder, like the other absent-feature pages.
                if (!PRIRORA.UIConfig.PathRegularityConfig.IsPath(regularity))
                {
                    functionGroup104.AddFunctionGroup(ToolbarResolverActivityQueue.colorID);
                }
                else
                {
                    FunctionGroup functionGroup105 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.FaderSubPage"));
                    functionGroup104.AddFunctionGroup(functionGroup105);
                    FunctionGroup functionGroup106 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.Fader"));
                    functionGroup105.AddFunctionGroup(functionGroup106);
                    // Position 1 (L1) is always blank on this page.
                    functionGroup106.AddBlankFunctionGroup(null);
                    FunctionGroup functionGroup103;
                    // Positions 2 and 3 hold the solo-in-place pair, SIPIsolate and PressHold.SIP,
                    // each in the first entry, or two blanks when HasSoloInPlace is false.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasSoloInPlace(regularity))
                    {
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L2"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        FunctionGroup functionGroup107 = functionGroup103;
                        string functionName76 = "SIPIsolate";
                        AssignerRegularity? value61 = null;
                        int? deviceInstance61 = null;
                        functionGroup107.AddFunction(functionName76, value61, deviceInstance61, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L3"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        FunctionGroup functionGroup108 = functionGroup103;
                        string functionName77 = "PressHold.SIP";
                        AssignerRegularity? value62 = null;
                        int? deviceInstance62 = null;
                        functionGroup108.AddFunction(functionName77, value62, deviceInstance62, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup106.AddBlankFunctionGroup(null);
                        functionGroup106.AddBlankFunctionGroup(null);
                    }
                    // isMomentarySolo is set by the HasSolo overload through its out parameter and
                    // is read only when that call returns true. location is assigned in both inner
                    // branches before it is used.
                    bool isMomentarySolo;
                    AssignerFunctionLocation location;
                    // Position 4 (L4) holds a solo function. With momentary solo, Momentary.Solo
                    // is added with FaderButtonDownOnly; this is the only call in the method that
                    // passes a location other than TopPanelOnly. Otherwise Solo is added with
                    // TopPanelOnly. Either function takes the first entry, and both cases share
                    // the three fillers that follow. Without solo, the position is blank.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasSolo(regularity, out isMomentarySolo))
                    {
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L4"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        if (isMomentarySolo)
                        {
                            FunctionGroup functionGroup109 = functionGroup103;
                            string functionName78 = "Momentary.Solo";
                            AssignerRegularity? value63 = null;
                            int? deviceInstance63 = null;
                            // The chain of copies (functionGroup110, functionName79, value64,
                            // deviceInstance64) only passes the same values along. The call
                            // receives the slot, Momentary.Solo, two nulls, a null parameter and
                            // the chosen location.
                            FunctionGroup functionGroup110 = functionGroup109;
                            string functionName79 = functionName78;
                            AssignerRegularity? value64 = value63;
                            int? deviceInstance64 = deviceInstance63;
                            location = AssignerFunctionLocation.FaderButtonDownOnly;
                            functionGroup110.AddFunction(functionName79, value64, deviceInstance64, null, location);
                        }
                        else
                        {
                            FunctionGroup functionGroup111 = functionGroup103;
                            string functionName80 = "Solo";
                            AssignerRegularity? value65 = null;
                            int? deviceInstance65 = null;
                            FunctionGroup functionGroup112 = functionGroup111;
                            string functionName81 = functionName80;
                            AssignerRegularity? value66 = value65;
                            int? deviceInstance66 = deviceInstance65;
                            location = AssignerFunctionLocation.TopPanelOnly;
                            functionGroup112.AddFunction(functionName81, value66, deviceInstance66, null, location);
                        }
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup106.AddBlankFunctionGroup(null);
                    }
                    // Position 5 (L5) holds FaderMute for every path, with no feature test.
                    functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L5"));
                    functionGroup106.AddFunctionGroup(functionGroup103);
                    FunctionGroup functionGroup113 = functionGroup103;
                    string functionName82 = "FaderMute";
                    AssignerRegularity? value67 = null;
                    int? deviceInstance67 = null;
                    functionGroup113.AddFunction(functionName82, value67, deviceInstance67, null, AssignerFunctionLocation.TopPanelOnly);
                    functionGroup103.AddFunction(NoFunctionId);
                    functionGroup103.AddFunction(NoFunctionId);
                    functionGroup103.AddFunction(NoFunctionId);
                    // Position 6 holds FaderSafe in its first entry when HasMuteSafe holds, and a
                    // blank otherwise.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasMuteSafe(regularity))
                    {
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.L6"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        FunctionGroup functionGroup114 = functionGroup103;
                        string functionName83 = "FaderSafe";
                        AssignerRegularity? value68 = null;
                        int? deviceInstance68 = null;
                        functionGroup114.AddFunction(functionName83, value68, deviceInstance68, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup106.AddBlankFunctionGroup(null);
                    }
                    // Position 7 (R1) is always blank.
                    functionGroup106.AddBlankFunctionGroup(null);
                    // Positions 8 and 9 hold MainSoloFeedSelect twice, with parameter 1 at R2 and
                    // parameter 2 at R3, or two blanks when solo is not configurable.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasConfigurableSolo(regularity))
                    {
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.R2"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        FunctionGroup functionGroup115 = functionGroup103;
                        string functionName84 = "MainSoloFeedSelect";
                        parameterId = new int?(1);
                        functionGroup115.AddFunction(functionName84, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.R3"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        FunctionGroup functionGroup116 = functionGroup103;
                        string functionName85 = "MainSoloFeedSelect";
                        parameterId = new int?(2);
                        functionGroup116.AddFunction(functionName85, null, null, parameterId, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                    }
                    else
                    {
                        functionGroup106.AddBlankFunctionGroup(null);
                        functionGroup106.AddBlankFunctionGroup(null);
                    }
                    // Three blanks fill positions 10 to 12 (R4 to R6). The counter's range of 10
                    // to 12 mirrors those positions and gives 3 iterations; its value is not read.
                    for (int i = 10; i <= 12; i++)
                    {
                        functionGroup106.AddBlankFunctionGroup(null);
                    }
                    // Position 13 (B1) holds FaderGain in its fourth entry, behind three fillers.
                    functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.B1"));
                    functionGroup106.AddFunctionGroup(functionGroup103);
                    functionGroup103.AddFunction(NoFunctionId);
                    functionGroup103.AddFunction(NoFunctionId);
                    functionGroup103.AddFunction(NoFunctionId);
                    FunctionGroup functionGroup117 = functionGroup103;
                    string functionName86 = "FaderGain";
                    AssignerRegularity? value69 = null;
                    int? deviceInstance69 = null;
                    functionGroup117.AddFunction(functionName86, value69, deviceInstance69, null, AssignerFunctionLocation.TopPanelOnly);
                    // Position 14 (B2) tests talkback first. A regularity that has both talkback
                    // inject and fader dim gets the talkback pair (MomentaryTalkbackSwitch first,
                    // TalkbackInjectDim fourth) and never the dim pair. With neither feature, the
                    // position is blank.
                    if (PRIRORA.UIConfig.PathRegularityConfig.HasTalkbackInject(regularity))
                    {
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.B2"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        FunctionGroup functionGroup118 = functionGroup103;
                        string functionName87 = "MomentaryTalkbackSwitch";
                        AssignerRegularity? value70 = null;
                        int? deviceInstance70 = null;
                        functionGroup118.AddFunction(functionName87, value70, deviceInstance70, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup119 = functionGroup103;
                        string functionName88 = "TalkbackInjectDim";
                        AssignerRegularity? value71 = null;
                        int? deviceInstance71 = null;
                        functionGroup119.AddFunction(functionName88, value71, deviceInstance71, null, AssignerFunctionLocation.TopPanelOnly);
                    }
                    else if (PRIRORA.UIConfig.PathRegularityConfig.HasFaderDim(regularity))
                    {
                        // FaderDim takes the first entry and FaderDimLevel the fourth, matching
                        // the two-function layout of the talkback pair.
                        functionGroup103 = new FunctionGroup(specifier.ToFunctionGroupId("CTPEFuncs.Fader.B2"));
                        functionGroup106.AddFunctionGroup(functionGroup103);
                        FunctionGroup functionGroup120 = functionGroup103;
                        string functionName89 = "FaderDim";
                        AssignerRegularity? value72 = null;
                        int? deviceInstance72 = null;
                        functionGroup120.AddFunction(functionName89, value72, deviceInstance72, null, AssignerFunctionLocation.TopPanelOnly);
                        functionGroup103.AddFunction(NoFunctionId);
                        functionGroup103.AddFunction(NoFunctionId);
                        FunctionGroup functionGroup121 = functionGroup103;
                        string functionName90 = "FaderDimLevel";
                        AssignerRegularity? value73 = null;
                        int? deviceInstance73 = null;
                        functionGroup121.AddFunction(functionName90, value73, deviceInstance73, null, AssignerFunctionLocation.TopPanelOnly);
                    }
                    else
                    {
                        functionGroup106.AddBlankFunctionGroup(null);
                    }
                    // Position 15 (B3) is always blank, bringing the fader content to fifteen
                    // positions.
                    functionGroup106.AddBlankFunctionGroup(null);
                }
                // The Config page, like the MgVca page, always receives only the placeholder.
                FunctionGroup functionGroup122 = new FunctionGroup(specifier.ToFunctionGroupId("ControlTilePathEncodersFunctions.ConfigPage"));
                functionGroup122.AddFunctionGroup(ToolbarResolverActivityQueue.colorID);
            }
        }
    }
}
