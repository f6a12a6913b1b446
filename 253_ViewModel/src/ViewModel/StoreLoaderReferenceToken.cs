/*
 * Builds a "Monitor Functions" menu tree on first demand and returns that same root on later
 * reads. MonitorFunctionsBranch takes a private lock and calls DisconnectStore while the cached
 * root is null. DisconnectStore adds one "Main Monitor" branch per ThreeBanks value, then one
 * "Studio Monitor" branch per TwoBanks value. CheckTreeNode, UnregisterXmlFile and RebuildTemplate
 * each split 24 channels into four groups of six. Only DisconnectStore calls them, passing the
 * branch label and the looped value, and that label is threaded into item arguments such as "Main
 * Monitor 1: Ext2-7".
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class StoreLoaderReferenceToken : ConditionEditorReferenceToken
    {
        /// <summary>
        /// Guards the null check and the build in MonitorFunctionsBranch, and is used nowhere else.
        /// </summary>
        readonly object idCollection = new object();

        /// <summary>
        /// Cached root. It is null until the first read of MonitorFunctionsBranch, and no shown
        /// code clears it.
        /// </summary>
        MenuListNode addressInitialized;

        public StoreLoaderReferenceToken()
        {
           
        }

        /// <summary>
        /// The first read builds the whole tree under the lock. Every later read returns the same
        /// root object.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                lock (idCollection)
                {
                    if (addressInitialized == null)
                    {
                        DisconnectStore();
                    }
                    return addressInitialized;
                }
            }
        }

        /// <summary>
        /// Builds the "Ext{previousLine}" branch: a single "External" source item, then four groups
        /// of six channel items. The channel travels in the function id, for example
        /// MonitorSectionExternal2Select.7, while the fifth argument stays 0. childWrapper passes
        /// through unchanged as the fourth argument.
        /// </summary>
        MenuListNode CheckTreeNode(string outputCollection, int childWrapper, int previousLine)
        {
            MenuListNode treeNode = SaveIcon("Ext" + previousLine);
            SoftKeyFunctionMenuItem e = new SoftKeyFunctionMenuItem("External " + previousLine,
                    "MonitorSectionMainMonitorSource.Ext" + previousLine,
                    AssignerRegularity.ThreeBanks, childWrapper, 0, AssignerFunctionLocation.eFaceAndCentre, true,
                    null, null, outputCollection + ": Ext" + previousLine);
            treeNode.AddChild(new FunctionMenuListNode(e));

            for (int i = 0; i < 4; i++)
            {
                // Group i covers channels 6i+1 to 6i+6, so i = 0 gives 1-6 and i = 3 gives 19-24,
                // covering 1 to 24 without gaps.
                int start = (i * 6) + 1;
                int end = start + 5;

                MenuListNode category = SaveIcon("Ext" + previousLine + ": " + start + "-" + end);

                for (int ch = start; ch <= end; ch++)
                {
                    // With outputCollection "Main Monitor 1", previousLine 2 and ch 7, the last
                    // argument becomes "Main Monitor 1: Ext2-7".
                    SoftKeyFunctionMenuItem child = new SoftKeyFunctionMenuItem("Ext" + previousLine + ": " + ch,
                        "MonitorSectionExternal" + previousLine + "Select." + ch,
                        AssignerRegularity.ThreeBanks, childWrapper, 0, AssignerFunctionLocation.eFaceAndCentre, true,
                        null, null, outputCollection + ": Ext" + previousLine + "-" + ch);

                    category.AddChild(new FunctionMenuListNode(child));
                }

                treeNode.AddChild(category);
            }

            return treeNode;
        }

        /// <summary>
        /// Uses the same four groups of six, but every item shares one function id. The channel
        /// goes in as a zero-based fifth argument instead: channel 1 passes 0 and channel 24 passes
        /// 23.
        /// </summary>
        MenuListNode UnregisterXmlFile(string outputCollection, int childWrapper, int previousLine)
        {
            MenuListNode node = SaveIcon("Ext" + previousLine + " Sum");

            for (int i = 0; i < 4; i++)
            {
                int start = (i * 6) + 1;
                int end = start + 5;

                MenuListNode category = SaveIcon("Sum: " + start + "-" + end);

                for (int ch = start; ch <= end; ch++)
                {
                    SoftKeyFunctionMenuItem child = new SoftKeyFunctionMenuItem("Sum: " + ch,
                        "MonitorSectionExt" + previousLine + "SumSelect",
                        AssignerRegularity.ThreeBanks, childWrapper, ch - 1, AssignerFunctionLocation.eFaceAndCentre, true,
                        null, null, outputCollection + ": Ext" + previousLine + " Sum-" + ch);

                    category.AddChild(new FunctionMenuListNode(child));
                }

                node.AddChild(category);
            }

            return node;
        }

        /// <summary>
        /// Builds 24 Source items with the channel in the function id and TwoBanks regularity. The
        /// branch label goes in the eighth argument and the tenth stays null, where the Ext items
        /// do the opposite.
        /// </summary>
        MenuListNode RebuildTemplate(string outputCollection, int childWrapper)
        {
            MenuListNode source = SaveIcon("Source");

            for (int i = 0; i < 4; i++)
            {
                int start = (i * 6) + 1;
                int end = start + 5;

                MenuListNode category = SaveIcon("Source: " + start + "-" + end);

                for (int ch = start; ch <= end; ch++)
                {
                    SoftKeyFunctionMenuItem child = new SoftKeyFunctionMenuItem("Source: " + ch,
                        "StudioMonitorMonitorSourceSelect." + ch,
                        AssignerRegularity.TwoBanks, childWrapper, 0, AssignerFunctionLocation.eFaceAndCentre, true,
                        outputCollection, null, null);

                    category.AddChild(new FunctionMenuListNode(child));
                }

                source.AddChild(category);
            }

            return source;
        }

        /// <summary>
        /// Its own null check repeats the getter's check, so a second call leaves an existing tree
        /// untouched.
        /// </summary>
        void DisconnectStore()
        {
            if(addressInitialized == null)
            {
                // The root is assigned before any branch is added, so reads must go through the
                // locked getter to avoid a half-built tree.
                addressInitialized = SaveIcon("Monitor Functions");

                // Each Main Monitor branch gets, in order, Cut, Dim, Ext1, Ext2, Insert A, Insert
                // B, Alt Return and Alt Input. Only the lowest ThreeBanks value also gets two Ext1
                // Sum entries.
                foreach (int iBank in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ThreeBanks))
                {
                    string named = "Main Monitor " + iBank;

                    MenuListNode monitor = SaveIcon(named);

                    SoftKeyFunctionMenuItem cut = new SoftKeyFunctionMenuItem("Cut", 
                        "MonitorSectionMainCutState", AssignerRegularity.ThreeBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, named);
                    monitor.AddChild(new FunctionMenuListNode(cut));

                    SoftKeyFunctionMenuItem dim = new SoftKeyFunctionMenuItem("Dim", 
                        "MonitorSectionMainDimState", AssignerRegularity.ThreeBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, named);
                    monitor.AddChild(new FunctionMenuListNode(dim));

                    monitor.AddChild(CheckTreeNode(named, iBank, 1));
                    monitor.AddChild(CheckTreeNode(named, iBank, 2));

                    // Only the lowest bank gets the Ext1 Sum branch, placed right after Ext2, so
                    // the other banks have two fewer children in total.
                    if (iBank == AssignerRegularityHelper.Min(AssignerRegularity.ThreeBanks))
                    {
                        monitor.AddChild(UnregisterXmlFile(named, iBank, 1));
                    }

                    SoftKeyFunctionMenuItem insertA = new SoftKeyFunctionMenuItem("Insert A",
                        "MonitorSectionMainInsertA", AssignerRegularity.ThreeBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, null, null, named + ": InsertA");
                    monitor.AddChild(new FunctionMenuListNode(insertA));

                    SoftKeyFunctionMenuItem insertB = new SoftKeyFunctionMenuItem("Insert B",
                        "MonitorSectionMainInsertB", AssignerRegularity.ThreeBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, null, null, named + ": InsertB");
                    monitor.AddChild(new FunctionMenuListNode(insertB));

                    SoftKeyFunctionMenuItem altReturn = new SoftKeyFunctionMenuItem("Alt Return",
                        "MonitorSectionAltStereoReturn", AssignerRegularity.ThreeBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, null, null, named + ": AltReturn");
                    monitor.AddChild(new FunctionMenuListNode(altReturn));

                    SoftKeyFunctionMenuItem altInput = new SoftKeyFunctionMenuItem("Alt Input",
                        "MonitorSectionAltMonitor", AssignerRegularity.ThreeBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, null, null, named + ": AltInput");
                    monitor.AddChild(new FunctionMenuListNode(altInput));

                    // Uses the same lowest-bank test. This toggle passes 1 as its fifth argument,
                    // where the other items pass 0.
                    if (iBank == AssignerRegularityHelper.Min(AssignerRegularity.ThreeBanks))
                    {
                        SoftKeyFunctionMenuItem sum = new SoftKeyFunctionMenuItem("Ext1 Sum",
                            "MonitorSectionExternalSumEnable", AssignerRegularity.ThreeBanks,
                            iBank, 1, AssignerFunctionLocation.eFaceAndCentre, true, null, null, named + ": Ext1Sum");
                        monitor.AddChild(new FunctionMenuListNode(sum));
                    }

                    addressInitialized.AddChild(monitor);
                }

                // Studio Monitor branches come after all Main Monitor branches, each holding Cut,
                // Dim, Talkback, Solo and then Source.
                foreach (int iBank in AssignerRegularityHelper.AllRegulars(AssignerRegularity.TwoBanks))
                {
                    string named = "Studio Monitor " + iBank;

                    MenuListNode monitor = SaveIcon(named);

                    SoftKeyFunctionMenuItem cut = new SoftKeyFunctionMenuItem("Cut", 
                        "StudioMonitorCutState", AssignerRegularity.TwoBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, named);
                    monitor.AddChild(new FunctionMenuListNode(cut));

                    SoftKeyFunctionMenuItem dim = new SoftKeyFunctionMenuItem("Dim", 
                        "StudioMonitorDimState", AssignerRegularity.TwoBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, named);
                    monitor.AddChild(new FunctionMenuListNode(dim));

                    SoftKeyFunctionMenuItem talkback = new SoftKeyFunctionMenuItem("Talkback", 
                        "StudioMonitorTalkbackState", AssignerRegularity.TwoBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, named);
                    monitor.AddChild(new FunctionMenuListNode(talkback));

                    SoftKeyFunctionMenuItem solo = new SoftKeyFunctionMenuItem("Solo", 
                        "StudioMonitorSoloState", AssignerRegularity.TwoBanks,
                        iBank, 0, AssignerFunctionLocation.eFaceAndCentre, true, named);
                    monitor.AddChild(new FunctionMenuListNode(solo));

                    monitor.AddChild(RebuildTemplate(named, iBank));

                    addressInitialized.AddChild(monitor);
                }
            }
        }
    }
}
