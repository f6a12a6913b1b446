/*
 * Declares which controls appear on each overview bank and which functions drive them, then
 * applies that layout: EnablePane creates a DatabaseDesignerServerLayout and calls TestEmulator on
 * it. The designer overrides BuildControlGroups and BuildFunctionGroups. Each bank control group
 * lists 20 symbols, and each per-section function group lists 20 entries in the same order (input
 * gain with the dual LEDs, Meter with the signal meter, and so on down to DSPDeallocated). Where a
 * feature is missing, a branch pushes wrapperDisposed placeholders so that later entries keep
 * their positions. The bay groups pair the 41 bank group names with 41 bank-name functions.
 */
using AssignerGroups;
using PRIRORA.ModalDialogLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIConfig;
using static AssignerGroups.ServerDesigner;

namespace OverviewScreen
{
    public static class VectorListServerLayout
    {
        /// <summary>
        /// Applies the model to the running screen.
        /// Must be called to be effective.
        /// </summary>
        public static void EnablePane()
        {
            // Each call builds a new designer, so the layout is applied again on every call.
            new DatabaseDesignerServerLayout().TestEmulator();
        }
    }

    class DatabaseDesignerServerLayout : ServerDesigner
    {
        /// <summary>
        /// Matches the 41 banks passed when the OverviewNoPadding docking pane is generated at
        /// start-up, and is used by all three bank loops below.
        /// </summary>
        private const int bankCount = 41;
        /// <summary>
        /// Passed as the count argument to TestPath. It is not the number of symbols per bank,
        /// which is 20.
        /// </summary>
        private const int channelsPerBank = 12;

        protected override void BuildControlGroups()
        {
            //Individual banks
            for (int banknum = 1; banknum <= bankCount; banknum++)
            {
                // "D2" pads to two digits, giving OverviewBank01 to OverviewBank41. The bay loop
                // builds the same names, so both formats must stay identical.
                string bankName = "OverviewBank" + banknum.ToString("D2");

                // One control group is created for each section TestPath yields. Every one of them
                // is named by DeployIcon from the same bank prefix.
                foreach (var section in TestPath(AssignerRegularity.Channel, 1, channelsPerBank))
                {
                    var bank = new AssignerGroups.ServerLayout(section.DeployIcon(bankName));

                    bank.InsertSymbol(bankName + ".OverviewDualLeds");
                    bank.InsertSymbol(bankName + ".OverviewSignalMeter");

                    bank.InsertSymbol(bankName + ".OverviewPhantomLed");
                    bank.InsertSymbol(bankName + ".OverviewPhantomLedTB");

                    bank.InsertSymbol(bankName + ".OverviewPhaseLed");
                    bank.InsertSymbol(bankName + ".OverviewPhaseLedTB");

                    bank.InsertSymbol(bankName + ".OverviewChannelShortName");
                    bank.InsertSymbol(bankName + ".OverviewChannelColor");
                    bank.InsertSymbol(bankName + ".OverviewFader");

                    bank.InsertSymbol(bankName + ".OverviewCompressorMeter");
                    bank.InsertSymbol(bankName + ".OverviewGateMeter");
                    bank.InsertSymbol(bankName + ".OverviewGateMeterIn");
                    bank.InsertSymbol(bankName + ".OverviewInsert1");
                    bank.InsertSymbol(bankName + ".OverviewInsert2");
                    bank.InsertSymbol(bankName + ".OverviewSolo");
                    bank.InsertSymbol(bankName + ".OverviewMute");

                    bank.InsertSymbol(bankName + ".OverviewBarVisibility");
                    bank.InsertSymbol(bankName + ".OverviewBarSelect");
                    bank.InsertSymbol(bankName + ".OverviewMeterExpanded");
                    bank.InsertSymbol(bankName + ".DSPDeallocated");
                }
            }

            //Group of overview
            {
                // Holds one group-name symbol per bank, added in bank order 01 to 41.
                var bay = new AssignerGroups.ServerLayout(new ControlGroupId("OverviewBay", AssignerRegularity.Migratory, 2));
                {
                    for (int banknum = 1; banknum <= bankCount; banknum++)
                    {
                        bay.InsertSymbol("OverviewBank" + banknum.ToString("D2") + ".OverviewGroupName");
                    }
                }
            }
        }

        protected override void BuildFunctionGroups()
        {
            // Blank function group
            var blankGroup = new AssignerGroups.PartitionEventArgs("BlankOverviewFunctions",
                                                         AssignerRegularity.Persistent);
            // Sixteen placeholders plus the four entries below make 20, the same length as each
            // bank's symbol list.
            for (int cNum = 0; cNum < 16; cNum++)
            {
                blankGroup.NavigateStream(wrapperDisposed);
            }
            blankGroup.NavigateStream(filterInitialized);
            blankGroup.NavigateStream(wrapperDisposed);
            blankGroup.NavigateStream(filterInitialized);
            blankGroup.NavigateStream(filterInitialized);

            // Individual Channels
            var funcs = from aspects in RegistryManagerServerLayout.AllocateView
                        from aspect in BuildDirectory(aspects)
                        select aspect;

            // funcs flattens every section returned by BuildDirectory for each entry of
            // AllocateView. Each section gets its own OverviewFunctions group.
            foreach (var section in funcs)
            {
                var bank = new AssignerGroups.PartitionEventArgs(section.DeployIcon("OverviewFunctions"));

                // The regularity drives every feature test below. Together with the number, it
                // also identifies the Solo functions used in the switch.
                var rgltGroup = section.Regularity;
                var fNum = section.Regular;

                // Input gains
                bank.NavigateStream(
                    RegistryManagerServerLayout.SelectDrive(rgltGroup)
                        ? firstName
                        : filterInitialized);
                // The same CheckComponent test decides DSPDeallocated at the end of the list. A
                // section with a meter therefore gets both entries, and a section without one gets
                // two placeholders.
                if (RegistryManagerServerLayout.CheckComponent(rgltGroup)) bank.NavigateStream("Meter");
                else bank.NavigateStream(wrapperDisposed);

                // Every path adds exactly two entries: a single PhantomPower plus a placeholder,
                // PhantomPower 1 and 2, or two placeholders. Either way the two phantom LED
                // symbols stay aligned.
                if (RegistryManagerServerLayout.InsertServer(rgltGroup))
                {
                    bank.NavigateStream("PhantomPower");
                    bank.NavigateStream(wrapperDisposed);
                }
                else
                {
                    if (RegistryManagerServerLayout.SelectDrive(rgltGroup))
                    {
                        bank.NavigateStream("PhantomPower", 1);
                        bank.NavigateStream("PhantomPower", 2);
                    }
                    else
                    {
                        bank.NavigateStream(wrapperDisposed); 
                        bank.NavigateStream(wrapperDisposed); 
                    }
                }

                // As with phantom power, every path adds exactly two entries, which line up with
                // the two phase LED symbols.
                if (RegistryManagerServerLayout.SelectSymbol(rgltGroup))
                {
                    if (RegistryManagerServerLayout.SelectDrive(rgltGroup))
                    {
                        bank.NavigateStream("InputPolarity", 1);
                        bank.NavigateStream("InputPolarity", 2);
                    }
                    else
                    {
                        bank.NavigateStream("InputPolarity");
                        bank.NavigateStream(wrapperDisposed);
                    }
                }
                else
                {
                    bank.NavigateStream(wrapperDisposed);
                    bank.NavigateStream(wrapperDisposed);
                }
                
                // These three entries are unconditional and match the short name, colour and fader
                // symbols.
                bank.NavigateStream("PathLabel");
                bank.NavigateStream("PathColourLed");
                bank.NavigateStream("FaderGain");
                
                // Adds three entries either way, matching the compressor meter, gate meter and
                // gate-in symbols.
                if (RegistryManagerServerLayout.UpdateServer(rgltGroup))
                {
                    bank.NavigateStream("CompMeter");
                    bank.NavigateStream("GateStatusMeter");
                    bank.NavigateStream("GateIn");
                }
                else
                {
                    bank.NavigateStream(wrapperDisposed);
                    bank.NavigateStream(wrapperDisposed);
                    bank.NavigateStream(wrapperDisposed);
                }

                // Adds two entries either way, matching Insert1 and Insert2.
                if (RegistryManagerServerLayout.ExtractFunction(rgltGroup))
                {
                    bank.NavigateStream("InsertInA");
                    bank.NavigateStream("InsertInB");
                }
                else
                {
                    bank.NavigateStream(wrapperDisposed);
                    bank.NavigateStream(wrapperDisposed);
                }

                // Only one entry is ever added here, whichever branch runs, so the Mute position
                // that follows is unaffected.
                if (RegistryManagerServerLayout.ReducePartition(rgltGroup))
                {
                    if (RegistryManagerServerLayout.SplitBuilder(rgltGroup))
                    {
                        // Builds a combined function, CombinedSoloSIP, from this section's Solo
                        // and PressHold.SIP functions and the persistent SoloInPlaceEnable. The
                        // combined function's id fills the Solo slot.
                        bank.NavigateStream(new TwoToOneSwitch(
                            new NetworkFunctionId("Solo", rgltGroup, fNum),
                            new NetworkFunctionId("PressHold.SIP", rgltGroup, fNum),
                            new FunctionId("CombinedSoloSIP", rgltGroup, fNum),
                            new NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.Persistent)).CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        bank.NavigateStream("Solo");
                    }
                }
                else
                {
                    bank.NavigateStream(wrapperDisposed);
                }

                bank.NavigateStream("FaderMute");
                bank.NavigateStream(firstName);
                // Looked up at Local location, unlike the other entries, and paired with the
                // OverviewBarSelect symbol.
                bank.NavigateStream("IsMasterSelectedPath", location: AssignerFunctionLocation.Local);//Master Status
                // Every section points at the same persistent OverviewMeterExpanded function at
                // AssignerState location. This is the name of the docking pane enabled at start-up
                // just before EnablePane.
                bank.NavigateStream("OverviewMeterExpanded", AssignerRegularity.Persistent, 0, 0, AssignerFunctionLocation.AssignerState);//Meter Mode Locator

                if (RegistryManagerServerLayout.CheckComponent(rgltGroup))
                {
                    bank.NavigateStream("DSPDeallocated");
                }
                else
                {
                    bank.NavigateStream(wrapperDisposed);
                }
            }

            //Group of overview
            {
                // Pairs by position with the OverviewBay control group built above.
                var overview = new AssignerGroups.PartitionEventArgs(new FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Persistent));
                {
                    for (int banknum = 1; banknum <= bankCount; banknum++)
                    {
                        // Indexed by banknum from 1 to 41 with Unequal regularity at Screen
                        // location. Bank 5's entry therefore lands beside
                        // OverviewBank05.OverviewGroupName.
                        overview.NavigateStream("OverviewNoPadding.BankName", AssignerRegularity.Unequal, 0, banknum, AssignerFunctionLocation.Screen);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates directly to DetachWindow and adds no filtering.
        /// </summary>
        private static IEnumerable<AspectSite> BuildDirectory(AssignerRegularity regularity)
        {
            return DetachWindow(regularity);
        }
    }
}
