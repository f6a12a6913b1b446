/*
 * Registers the overview screen's assigner layout with its SelectionQueue base. BuildControlGroups
 * creates one pane per bank for each list that ConnectView returns, adding twenty named controls
 * to each pane, and then a bay group that holds every bank's group-name control.
 * BuildFunctionGroups fills a blank set and one set per designer with twenty entries each, in a
 * fixed order. For each slot it chooses a real function or a placeholder from capability checks on
 * the designer's regularity. The bank-count constant drives the bank loop and both bay loops, so
 * the forty-one bay controls and the forty-one bay functions stay in step.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using AssignerGroups;

namespace OverviewScreen
{
    class DialogService : SelectionQueue
    {
        /// <summary>
        /// Number of banks, counted from 1 to 41. It bounds the bank loop in BuildControlGroups and
        /// both bay loops, so the bay's group-name controls and its BankName functions both number
        /// 41.
        /// </summary>
        private const int firstVersion = 41;
        /// <summary>
        /// Passed as the third argument to ConnectView; its meaning is defined by the base class.
        /// </summary>
        private const int nameLength = 12;

        public DialogService() { }

        /// <summary>
        /// Builds controls only; the function lists built in BuildFunctionGroups must follow the
        /// same per-pane order and count.
        /// </summary>
        protected override void BuildControlGroups()
        {
            // Bank indices start at 1, not 0, so the names run from OverviewBank01 to
            // OverviewBank41.
            for (int channelHandler = 1; channelHandler <= firstVersion; channelHandler++)
            {
                // "D2" pads the index to two digits: 7 gives "OverviewBank07" and 41 gives
                // "OverviewBank41". The bay loop below uses the same format, so both must change
                // together.
                string directoryProviderPaneSite = "OverviewBank" + channelHandler.ToString("D2");

                // The ConnectView arguments are the same on every pass, so every bank gets one
                // pane for each returned list. The pane id comes from looking up the bank name on
                // that list.
                foreach (BookmarkList handleSection in SelectionQueue.ConnectView((AssignerRegularity)1, new int?(1), new int?(nameLength), 0, new int?()))
                {
                    PaneSite patternCanvas = new PaneSite(handleSection.SearchServer(directoryProviderPaneSite));
                    // Twenty controls are added per pane, each named as the bank name plus a dot
                    // and a suffix, for example OverviewBank07.OverviewFader. Their order matters
                    // because every function set below also adds exactly twenty entries in a fixed
                    // order.
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewDualLeds", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewSignalMeter", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewPhantomLed", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewPhantomLedTB", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewPhaseLed", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewPhaseLedTB", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewChannelShortName", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewChannelColor", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewFader", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewCompressorMeter", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewGateMeter", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewGateMeterIn", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewInsert1", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewInsert2", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewSolo", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewMute", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewBarVisibility", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewBarSelect", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".OverviewMeterExpanded", null, null, null, (AssignerControlLocation)1);
                    patternCanvas.Exit(directoryProviderPaneSite + ".DSPDeallocated", null, null, null, (AssignerControlLocation)1);
                }
            }

            // A single bay group lists every bank's OverviewGroupName control. It uses the same D2
            // names, so its entries refer to the same banks as the panes above.
            PaneSite paneSite = new PaneSite(new ControlGroupId("OverviewBay", (AssignerRegularity)2, 2, 0));
            for (int cloneTextFile = 1; cloneTextFile <= firstVersion; cloneTextFile++)
                paneSite.Exit("OverviewBank" + cloneTextFile.ToString("D2") + ".OverviewGroupName", null, null, null, (AssignerControlLocation)1);
        }

        /// <summary>
        /// Every branch below adds the same number of entries for its slots, so each per-designer
        /// set ends with twenty entries. A given position therefore holds the same kind of function
        /// for every designer, whatever its capabilities.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            // Fallback set of twenty entries: sixteen childHandler placeholders, then idInstance,
            // childHandler, idInstance and idInstance, which matches the length of a bank pane.
            ComponentSet componentSet1 = new ComponentSet("BlankOverviewFunctions", (AssignerRegularity)5, 0, 0);
            for (int channelHandler = 0; channelHandler < 16; ++channelHandler)
                componentSet1.ReplacePage(SelectionQueue.childHandler);
            componentSet1.ReplacePage(SelectionQueue.idInstance);
            componentSet1.ReplacePage(SelectionQueue.childHandler);
            componentSet1.ReplacePage(SelectionQueue.idInstance);
            componentSet1.ReplacePage(SelectionQueue.idInstance);
            // SelectMany runs RegisterContext on every value in the UIConfig collection and
            // flattens the returned designers into one sequence. Each designer gets its own
            // OverviewFunctions set.
            foreach (EmulatorDesigner emulatorDesigner in PRIRORA.UIConfig.DirectoryProviderPaneSite.RegisterContext.SelectMany(RegisterContext))
            {
                ComponentSet componentSet2 = new ComponentSet(emulatorDesigner.SearchServer("OverviewFunctions"));
                // Regularity and Regular feed every capability check and the ids of the solo
                // functions below.
                var paneSiteRegularity = emulatorDesigner.Regularity;
                var paneSiteChannel = emulatorDesigner.Regular;
                // First slot: sessionPosition when AttachSelection holds, otherwise idInstance.
                componentSet2.ReplacePage(PRIRORA.UIConfig.DirectoryProviderPaneSite.AttachSelection(paneSiteRegularity) ? SelectionQueue.sessionPosition : SelectionQueue.idInstance);

                // Second slot: Meter, or a placeholder. The same CloseMethod check gates the final
                // DSPDeallocated slot.
                if (PRIRORA.UIConfig.DirectoryProviderPaneSite.CloseMethod(paneSiteRegularity))
                    componentSet2.ReplacePage("Meter", null, null, null, (AssignerFunctionLocation)2);
                else
                    componentSet2.ReplacePage(SelectionQueue.childHandler);

                // Two slots in every case: PhantomPower plus a placeholder; PhantomPower parts 1
                // and 2 when AttachSelection holds; or two placeholders.
                if (PRIRORA.UIConfig.DirectoryProviderPaneSite.AddDomain(paneSiteRegularity))
                {
                    componentSet2.ReplacePage("PhantomPower", null, null, null, (AssignerFunctionLocation)2);
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                }
                else if (PRIRORA.UIConfig.DirectoryProviderPaneSite.AttachSelection(paneSiteRegularity))
                {
                    componentSet2.ReplacePage("PhantomPower", null, null, 1, (AssignerFunctionLocation)2);
                    componentSet2.ReplacePage("PhantomPower", null, null, 2, (AssignerFunctionLocation)2);
                }
                else
                {
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                }

                // Two slots again, with InputPolarity following the same pattern. A single
                // InputPolarity is padded with one placeholder so the count stays at two.
                if (PRIRORA.UIConfig.DirectoryProviderPaneSite.UncheckBuilder(paneSiteRegularity))
                {
                    if (PRIRORA.UIConfig.DirectoryProviderPaneSite.AttachSelection(paneSiteRegularity))
                    {
                        componentSet2.ReplacePage("InputPolarity", null, null, 1, (AssignerFunctionLocation)2);
                        componentSet2.ReplacePage("InputPolarity", null, null, 2, (AssignerFunctionLocation)2);
                    }
                    else
                    {
                        componentSet2.ReplacePage("InputPolarity", null, null, null, (AssignerFunctionLocation)2);
                        componentSet2.ReplacePage(SelectionQueue.childHandler);
                    }
                }
                else
                {
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                }

                // Label, colour and fader gain are added for every designer, with no capability
                // check.
                componentSet2.ReplacePage("PathLabel", null, null, null, (AssignerFunctionLocation)2);
                componentSet2.ReplacePage("PathColourLed", null, null, null, (AssignerFunctionLocation)2);
                componentSet2.ReplacePage("FaderGain", null, null, null, (AssignerFunctionLocation)2);

                // Three slots for the compressor and gate functions, either all filled or all
                // placeholders together.
                if (PRIRORA.UIConfig.DirectoryProviderPaneSite.CloneTextFile(paneSiteRegularity))
                {
                    componentSet2.ReplacePage("CompMeter", null, null, null, (AssignerFunctionLocation)2);
                    componentSet2.ReplacePage("GateStatusMeter", null, null, null, (AssignerFunctionLocation)2);
                    componentSet2.ReplacePage("GateIn", null, null, null, (AssignerFunctionLocation)2);
                }
                else
                {
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                }

                // Two insert slots, both filled or both placeholders.
                if (PRIRORA.UIConfig.DirectoryProviderPaneSite.DisableStub(paneSiteRegularity))
                {
                    componentSet2.ReplacePage("InsertInA", null, null, null, (AssignerFunctionLocation)2);
                    componentSet2.ReplacePage("InsertInB", null, null, null, (AssignerFunctionLocation)2);
                }
                else
                {
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
                }

                // One solo slot, filled in one of two ways or left as a placeholder.
                if (PRIRORA.UIConfig.DirectoryProviderPaneSite.RemoveDatabase(paneSiteRegularity))
                {
                    // Constructs the latch-to-momentary switch that names Momentary.Solo for this
                    // regularity and channel, before either branch below refers to that id.
                    new LatchToMomentarySwitch("Solo", paneSiteRegularity, paneSiteChannel, 0, "Momentary.Solo", true, (string[])null, (AssignerFunctionLocation)2);
                    // When FreeRegistry holds, the slot gets the id of a combined function built
                    // from the Momentary.Solo, PressHold.SIP, CombinedSoloSIP and
                    // SoloInPlaceEnable ids. Otherwise it gets Momentary.Solo alone.
                    if (PRIRORA.UIConfig.DirectoryProviderPaneSite.FreeRegistry(paneSiteRegularity))
                        componentSet2.ReplacePage(((AssignableFunction)new TwoToOneSwitch(new NetworkFunctionId("Momentary.Solo", paneSiteRegularity, paneSiteChannel, 0, (AssignerFunctionLocation)1), new NetworkFunctionId("PressHold.SIP", paneSiteRegularity, paneSiteChannel, 0, (AssignerFunctionLocation)2), new FunctionId("CombinedSoloSIP", paneSiteRegularity, paneSiteChannel, 0), new NetworkFunctionId("SoloInPlaceEnable", (AssignerRegularity)5, 0, 0, (AssignerFunctionLocation)2), (string[])null).CombinedSwitchFunction).Id);
                    else
                        componentSet2.ReplacePage("Momentary.Solo", null, null, null, (AssignerFunctionLocation)1);
                }
                else
                    componentSet2.ReplacePage(SelectionQueue.childHandler);

                // The last five slots are mute, sessionPosition, IsMasterSelectedPath,
                // OverviewMeterExpanded and DSPDeallocated, which completes the count of twenty.
                componentSet2.ReplacePage("FaderMute", null, null, null, (AssignerFunctionLocation)2);
                componentSet2.ReplacePage(SelectionQueue.sessionPosition);
                componentSet2.ReplacePage("IsMasterSelectedPath", null, null, null, (AssignerFunctionLocation)5);
                // Regularity 5 with zero indices, so every designer's set points at the same
                // OverviewMeterExpanded function rather than a per-channel one.
                componentSet2.ReplacePage("OverviewMeterExpanded", (AssignerRegularity)5, 0, 0, (AssignerFunctionLocation)7);
                if (PRIRORA.UIConfig.DirectoryProviderPaneSite.CloseMethod(paneSiteRegularity))
                    componentSet2.ReplacePage("DSPDeallocated", null, null, null, (AssignerFunctionLocation)2);
                else
                    componentSet2.ReplacePage(SelectionQueue.childHandler);
            }

            // Bay function set: one BankName entry for each bank index from 1 to 41, matching the
            // bay's forty-one group-name controls.
            ComponentSet componentSet3 = new ComponentSet(new FunctionGroupId("OverviewBayFunctions", (AssignerRegularity)5, 0, 0));
            for (int cloneTextFile = 1; cloneTextFile <= firstVersion; cloneTextFile++)
                componentSet3.ReplacePage("OverviewNoPadding.BankName", (AssignerRegularity)23, 0, cloneTextFile, (AssignerFunctionLocation)1);
        }

        /// <summary>
        /// Passed to SelectMany as a method group. Inside this method, its parameter hides the base
        /// static field of the same name.
        /// </summary>
        private static IEnumerable<EmulatorDesigner> RegisterContext(AssignerRegularity childHandler)
        {
            return SelectionQueue.ReplacePage(childHandler, null, null, 0, null);
        }
    }
}
