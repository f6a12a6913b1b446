/*
 * Registers the overview screen's control groups and the function groups that feed them. Each of
 * the two overrides fills per-bank groups first, then the global-strip groups. Control groups name
 * fixed screen controls for every bank and every stub loader over channels 1 to 12, plus one bay
 * group. Function groups are one entry list per connection table, built from the regularities in
 * ImageEditorStubLoader.ToggleBitmap. Regularity tests choose between a named console function and
 * childUrl, which keeps the list the same length, plus a blank group and a bay group.
 */
namespace OverviewScreen
{
    using AssignerGroups;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UIConfig;

    /// <summary>
    /// The lists come in matched sizes. Each bank control group holds 20 controls, and each
    /// function group, blank or per table, holds 20 entries in the same order of names (Meter
    /// beside OverviewSignalMeter, FaderGain beside OverviewFader, DSPDeallocated last). Both bay
    /// groups hold 1 + 41 entries, and each global-strip group holds one. Changing one list without
    /// the other breaks these pairings by position.
    /// </summary>
    internal class BookmarkManagerRegistryTree : AspectProvider
    {
        /// <summary>
        /// Upper bound of every bank loop in this class, counting from 1. Both bay groups add one
        /// entry per bank, so changing it changes their length.
        /// </summary>
        private const int BankCount = 41;
        /// <summary>
        /// Passed as the last regular, with 1 as the first, to DisconnectSymbol and InsertConfig,
        /// so channel groups cover regulars 1 through 12.
        /// </summary>
        private const int LastChannelRegular = 12;
        /// <summary>
        /// Shared by all instances. It is created on the first BuildBankFunctionGroups call and
        /// reused after that.
        /// </summary>
        private static Func<AssignerRegularity, IEnumerable<ConnectionTable>> connectionTableSelector;

        public BookmarkManagerRegistryTree()
        {
        }

        /// <summary>
        /// Bank control groups are registered before global-strip control groups.
        /// </summary>
        protected override void BuildControlGroups()
        {
            this.BuildBankControlGroups();
            this.BuildGlobalStripControlGroups();
        }

        /// <summary>
        /// Runs in the same order as BuildControlGroups: bank groups, then global-strip groups.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            this.BuildBankFunctionGroups();
            this.BuildGlobalStripFunctionGroups();
        }

        private void BuildBankControlGroups()
        {
            RegistryTree bayGroup;
            int bayBank;
            for (int bank = 1; bank <= BankCount; bank++)
            {
                // D2 pads to two digits, so bank 7 gives "OverviewBank07" and bank 41 gives
                // "OverviewBank41". The same prefix is used in the function group names.
                string bankName = "OverviewBank" + bank.ToString("D2");
                AssignerRegularity regularity = AssignerRegularity.Channel;
                int? firstRegular = 1;
                int? lastRegular = LastChannelRegular;
                int offset = 0;
                int? subIndex = null;
                // The locals above are fixed for every bank and are the same arguments that
                // BuildGlobalStripControlGroups passes inline. One group is created for each stub
                // loader returned.
                foreach (StubLoader stubLoader in DisconnectSymbol(regularity, firstRegular, lastRegular, offset, subIndex))
                {
                    // JoinAspect combines the loader with the bank name to form the group id. Each
                    // control below is named under that same bank prefix.
                    RegistryTree group = new RegistryTree(stubLoader.JoinAspect(bankName));
                    group.CheckMenuItem(bankName + ".OverviewDualLeds", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewSignalMeter", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewPhantomLed", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewPhantomLedTB", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewPhaseLed", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewPhaseLedTB", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewChannelShortName", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewChannelColor", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewFader", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewCompressorMeter", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewGateMeter", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewGateMeterIn", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewInsert1", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewInsert2", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewSolo", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewMute", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewBarVisibility", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewBarSelect", null, null, null, AssignerControlLocation.Screen);
                    group.CheckMenuItem(bankName + ".OverviewMeterExpanded", null, null, null, AssignerControlLocation.Screen);
                    // The 20th and last control, which lines up with the conditional
                    // DSPDeallocated entry at the end of each function group.
                    group.CheckMenuItem(bankName + ".DSPDeallocated", null, null, null, AssignerControlLocation.Screen);
                }
            }
            {
                // Built once, after all bank groups, under Bay regularity with the given numbers.
                // It holds LinkMode followed by one OverviewGroupName per bank, 42 entries in all.
                bayGroup = new RegistryTree(new PRIRORA.NetworkTypes.ControlGroupId("OverviewBay", AssignerRegularity.Bay, 2, 0));
                bayGroup.CheckMenuItem("OverviewScreenControls.LinkMode", null, null, null, AssignerControlLocation.Screen);
                {
                    // Banks are added in ascending order, matching the per-bank loop in the bay
                    // function group.
                    for (bayBank = 1; bayBank <= BankCount; bayBank++)
                    {
                        bayGroup.CheckMenuItem("OverviewBank" + bayBank.ToString("D2") + ".OverviewGroupName", null, null, null, AssignerControlLocation.Screen);
                    }
                }
            }
        }

        private void BuildGlobalStripControlGroups()
        {
            for (int bank = 1; bank <= BankCount; bank++)
            {
                // For example, bank 3 gives "OverviewBank03.GlobalStripControls". Each group holds
                // only the SelectSwitch control under that name.
                string groupName = "OverviewBank" + bank.ToString("D2") + ".GlobalStripControls";
                foreach (StubLoader stubLoader in DisconnectSymbol(AssignerRegularity.Channel, 1, LastChannelRegular, 0, null))
                {
                    RegistryTree group = new RegistryTree(stubLoader.JoinAspect(groupName));
                    group.CheckMenuItem(groupName + ".SelectSwitch", null, null, null, AssignerControlLocation.Screen);
                }
            }
        }

        private void BuildBankFunctionGroups()
        {
            // Global group with 20 entries: 16 childUrl entries, then categoryID, childUrl,
            // categoryID, categoryID. That matches the length of the per-table groups below.
            MenuStream blankGroup = new MenuStream("BlankOverviewFunctions", AssignerRegularity.Global, 0, 0);
            int index;
            for (index = 0; index < 16; index++)
            {
                blankGroup.FindMenu(childUrl);
            }
            blankGroup.FindMenu(categoryID);
            blankGroup.FindMenu(childUrl);
            blankGroup.FindMenu(categoryID);
            blankGroup.FindMenu(categoryID);
            // Function groups are created for every connection table of every regularity in this
            // sequence, not only for channels.
            IEnumerable<AssignerRegularity> regularities = ImageEditorStubLoader.ToggleBitmap;
            // Creates the delegate once and caches it in the static field, so later calls reuse
            // it.
            if (connectionTableSelector == null)
            {
                connectionTableSelector = new Func<AssignerRegularity, IEnumerable<ConnectionTable>>(GetConnectionTables);
            }
            // SelectMany flattens the tables of all regularities into one sequence, in the order
            // of the regularities.
            IEnumerable<ConnectionTable> connectionTables = regularities.SelectMany(connectionTableSelector);
            foreach (ConnectionTable table in connectionTables)
            {
                MenuStream group = new MenuStream(table.JoinAspect("OverviewFunctions"));
                AssignerRegularity regularity = table.Regularity;
                int regular = table.Regular;
                // First slot: userDataID when EnableTreeNode holds for the regularity, otherwise
                // categoryID.
                group.FindMenu(ImageEditorStubLoader.EnableTreeNode(regularity) ? userDataID : categoryID);
                // Every branch below adds the same number of entries as its alternatives, one, two
                // or three, so each group always ends with 20 entries.
                if (ImageEditorStubLoader.SortWindow(regularity))
                {
                    group.FindMenu("Meter", null, null, null, AssignerFunctionLocation.Console);
                }
                else
                {
                    group.FindMenu(childUrl);
                }
                // CopyDeployment is tested first. When it and EnableTreeNode both hold, the single
                // PhantomPower plus childUrl form is used, not the pair of PhantomPower entries
                // passed 1 and 2.
                if (ImageEditorStubLoader.CopyDeployment(regularity))
                {
                    group.FindMenu("PhantomPower", null, null, null, AssignerFunctionLocation.Console);
                    group.FindMenu(childUrl);
                }
                else if (ImageEditorStubLoader.EnableTreeNode(regularity))
                {
                    group.FindMenu("PhantomPower", null, null, 1, AssignerFunctionLocation.Console);
                    group.FindMenu("PhantomPower", null, null, 2, AssignerFunctionLocation.Console);
                }
                else
                {
                    group.FindMenu(childUrl);
                    group.FindMenu(childUrl);
                }
                // Two slots: two numbered InputPolarity entries when EnableTreeNode also holds,
                // one unnumbered entry plus childUrl when it does not, or two childUrl entries
                // when DeletePartition is false.
                if (ImageEditorStubLoader.DeletePartition(regularity))
                {
                    if (ImageEditorStubLoader.EnableTreeNode(regularity))
                    {
                        group.FindMenu("InputPolarity", null, null, 1, AssignerFunctionLocation.Console);
                        group.FindMenu("InputPolarity", null, null, 2, AssignerFunctionLocation.Console);
                    }
                    else
                    {
                        group.FindMenu("InputPolarity", null, null, null, AssignerFunctionLocation.Console);
                        group.FindMenu(childUrl);
                    }
                }
                else
                {
                    group.FindMenu(childUrl);
                    group.FindMenu(childUrl);
                }
                group.FindMenu("PathLabel", null, null, null, AssignerFunctionLocation.Console);
                group.FindMenu("PathColourLed", null, null, null, AssignerFunctionLocation.Console);
                group.FindMenu("FaderGain", null, null, null, AssignerFunctionLocation.Console);
                // Three slots for the compressor and gate meters, or three childUrl entries.
                if (ImageEditorStubLoader.UpdateServer(regularity))
                {
                    group.FindMenu("CompMeter", null, null, null, AssignerFunctionLocation.Console);
                    group.FindMenu("GateStatusMeter", null, null, null, AssignerFunctionLocation.Console);
                    group.FindMenu("GateIn", null, null, null, AssignerFunctionLocation.Console);
                }
                else
                {
                    group.FindMenu(childUrl);
                    group.FindMenu(childUrl);
                    group.FindMenu(childUrl);
                }
                if (ImageEditorStubLoader.ReplaceDatabase(regularity))
                {
                    group.FindMenu("InsertInA", null, null, null, AssignerFunctionLocation.Console);
                    group.FindMenu("InsertInB", null, null, null, AssignerFunctionLocation.Console);
                }
                else
                {
                    group.FindMenu(childUrl);
                    group.FindMenu(childUrl);
                }
                // One slot: a combined solo function, a plain Solo, or childUrl, depending on
                // QuoteNode and then ProcessDevice.
                if (ImageEditorStubLoader.QuoteNode(regularity))
                {
                    if (ImageEditorStubLoader.ProcessDevice(regularity))
                    {
                        // Builds a TwoToOneSwitch from the Solo and PressHold.SIP console
                        // functions of this table's regularity and regular. It also gets a
                        // "CombinedSoloSIP" id and the global SoloInPlaceEnable function. Only the
                        // id of its combined switch function is added to the group.
                        group.FindMenu(new PRIRORA.AssignerLib.Adaptors.TwoToOneSwitch(new PRIRORA.NetworkTypes.NetworkFunctionId("Solo", regularity, regular, 0, AssignerFunctionLocation.Console), new PRIRORA.NetworkTypes.NetworkFunctionId("PressHold.SIP", regularity, regular, 0, AssignerFunctionLocation.Console), new PRIRORA.NetworkTypes.FunctionId("CombinedSoloSIP", regularity, regular, 0), new PRIRORA.NetworkTypes.NetworkFunctionId("SoloInPlaceEnable", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Console), null, null, null).CombinedSwitchFunction.Id);
                    }
                    else
                    {
                        group.FindMenu("Solo", null, null, null, AssignerFunctionLocation.Console);
                    }
                }
                else
                {
                    group.FindMenu(childUrl);
                }
                group.FindMenu("FaderMute", null, null, null, AssignerFunctionLocation.Console);
                group.FindMenu(userDataID);
                group.FindMenu("IsMasterSelectedPath", null, null, null, AssignerFunctionLocation.Assigner);
                // Unlike the other entries, it passes Global regularity with 0, 0 and a Local
                // location explicitly, so all tables point at the same OverviewMeterExpanded
                // function.
                group.FindMenu("OverviewMeterExpanded", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Local);
                // Uses the same SortWindow test as the Meter slot, so both appear together or both
                // fall back to childUrl.
                if (ImageEditorStubLoader.SortWindow(regularity))
                {
                    group.FindMenu("DSPDeallocated", null, null, null, AssignerFunctionLocation.Console);
                }
                else
                {
                    group.FindMenu(childUrl);
                }
            }
            {
                // Global bay function group: PathLink.Mode, then one entry per bank, 42 in all,
                // matching the bay control group's size.
                MenuStream bayGroup = new MenuStream(new PRIRORA.NetworkTypes.FunctionGroupId("OverviewBayFunctions", AssignerRegularity.Global, 0, 0));
                bayGroup.FindMenu("PathLink.Mode", null, null, null, AssignerFunctionLocation.Assigner);
                {
                    int bank;
                    for (bank = 1; bank <= BankCount; bank++)
                    {
                        // The same function name is added 41 times. Only the Bank regularity index
                        // changes, running from 1 to BankCount.
                        bayGroup.FindMenu("OverviewNoPadding.BankName", AssignerRegularity.Bank, 0, bank, AssignerFunctionLocation.Screen);
                    }
                }
            }
        }

        private void BuildGlobalStripFunctionGroups()
        {
            for (int bank = 1; bank <= BankCount; bank++)
            {
                string bankName = "OverviewBank" + bank.ToString("D2");
                // Uses InsertConfig with the same channel range as BuildGlobalStripControlGroups.
                // Each table gets one SelectSwitch entry under the bank's GlobalStripFunctions
                // name.
                foreach (ConnectionTable table in InsertConfig(AssignerRegularity.Channel, 1, LastChannelRegular, 0, null))
                {
                    MenuStream group = new MenuStream(table.JoinAspect(bankName + ".GlobalStripFunctions"));
                    group.FindMenu(bankName + ".SelectSwitch", null, null, null, AssignerFunctionLocation.Screen);
                }
            }
        }

        /// <summary>
        /// Target of the cached delegate. It passes null for both regular bounds and zero offset,
        /// unlike the channel calls, which pass 1 and LastChannelRegular.
        /// </summary>
        private static IEnumerable<ConnectionTable> GetConnectionTables(AssignerRegularity regularity)
        {
            return InsertConfig(regularity, null, null, 0, null);
        }
    }
}
