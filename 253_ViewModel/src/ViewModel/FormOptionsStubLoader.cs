/*
 * Builds, on first request, a two-section tree of monitor commands and hands out its root through
 * MonitorFunctionsBranch. CopyNetwork creates the root and adds one branch per Main index, then
 * one per ExternalOrStudio index. Each branch holds SoftKeyFunctionMenuItem leaves wrapped in
 * FunctionMenuListNode. DeleteSolution adds nested external-source pickers and OpenActivator adds
 * source pickers, each split into four groups of six numbered items. The built tree is kept in one
 * field, so every later read returns the same root.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Creates a MenuListNode filled with commands, each held by a
    /// <see cref="FunctionMenuListNode"/> with a <see cref="SoftKeyFunctionMenuItem"/>
    /// </summary>
    internal sealed class FormOptionsStubLoader : ClientLayoutStubLoader
    {
        /// <summary>
        /// Construct the loader
        /// </summary>
        public FormOptionsStubLoader()
            : base()
        {
        }

        /// <summary>
        /// Root of the built tree; it stays null until the property getter first runs CopyNetwork
        /// and is never reset afterwards.
        /// </summary>
        private MenuListNode rootValues;

        /// <summary>
        /// Returns the root node that has the commands
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                if (rootValues == null)
                {
                    CopyNetwork();
                }
                return rootValues;
            }
        }

        /// <summary>
        /// Builds the branch for external input parentVersion of one Main monitor. urlList is the
        /// monitor's label, used as the prefix of each item's last text argument, and
        /// cancelInitialized is the monitor index passed into every item. A direct External N item
        /// comes first, followed by four grouped sub-branches.
        /// </summary>
        private MenuListNode DeleteSolution(string urlList, int cancelInitialized, int parentVersion)
        {
            MenuListNode node = AllocateCommand("Ext" + parentVersion);

            // Unlike the numbered items below, this item uses the MonitorSectionMainMonitorSource
            // command with the external number after a dot, e.g.
            // MonitorSectionMainMonitorSource.Ext2 for parentVersion 2.
            SoftKeyFunctionMenuItem fn = new SoftKeyFunctionMenuItem("External " + parentVersion.ToString(),
                "MonitorSectionMainMonitorSource.Ext" + parentVersion, AssignerRegularity.Main, cancelInitialized, 0,
                AssignerFunctionLocation.Button, true, urlList + ": Ext" + parentVersion, "");
            node.AddChild(new FunctionMenuListNode(fn));

            // Four groups of six cover items 1 to 24; these counts are fixed here rather than
            // taken from AssignerRegularityHelper.
            for (int subRange = 0; subRange < 4; subRange++)
            {
                // subRange 0 gives 1-6, 1 gives 7-12, 2 gives 13-18 (2*6+1 = 13, 13+5 = 18) and 3
                // gives 19-24; the same bounds form the group label.
                int rangeMin = subRange * 6 + 1;
                int rangeMax = rangeMin + 5;

                MenuListNode child = AllocateCommand("Ext" + parentVersion + ": " + rangeMin + "-" + rangeMax);
                for (int counter = rangeMin; counter <= rangeMax; counter++)
                {
                    string menuItem = "Ext" + parentVersion + ": " + counter;
                    // For parentVersion 1 and counter 7 this gives
                    // MonitorSectionExternal1Select.7, with the label Ext1: 7 and a last text
                    // ending in : Ext1-7.
                    string commandName = "MonitorSectionExternal" + parentVersion + "Select." + counter;
                    SoftKeyFunctionMenuItem details = new SoftKeyFunctionMenuItem(
                        menuItem, commandName, AssignerRegularity.Main, cancelInitialized, 0, AssignerFunctionLocation.Button, true, urlList + ": Ext" + parentVersion + "-" + counter, "");
                    child.AddChild(new FunctionMenuListNode(details));
                }
                node.AddChild(child);
            }

            return node;
        }

        /// <summary>
        /// Builds the Source branch for one Studio monitor using the same four-by-six grouping as
        /// DeleteSolution, but with no leading direct item; cancelInitialized is the studio monitor
        /// index and urlList its label.
        /// </summary>
        private MenuListNode OpenActivator(string urlList, int cancelInitialized)
        {
            MenuListNode node = AllocateCommand("Source");

            for (int subRange = 0; subRange < 4; subRange++)
            {
                int rangeMin = subRange * 6 + 1;
                int rangeMax = rangeMin + 5;

                MenuListNode child = AllocateCommand("Source: " + rangeMin + "-" + rangeMax);
                for (int counter = rangeMin; counter <= rangeMax; counter++)
                {
                    // Each item uses the ExternalOrStudio regularity to match the studio monitor
                    // index rather than a Main one; for counter 19 the command is
                    // StudioMonitorMonitorSourceSelect.19.
                    SoftKeyFunctionMenuItem details = new SoftKeyFunctionMenuItem("Source: " + counter,
                        "StudioMonitorMonitorSourceSelect." + counter, AssignerRegularity.ExternalOrStudio,
                        cancelInitialized, 0, AssignerFunctionLocation.Button, true, urlList + ": Source " + counter, "");
                    child.AddChild(new FunctionMenuListNode(details));
                }
                node.AddChild(child);
            }

            return node;
        }

        private void CopyNetwork()
        {
            // Repeats the null check so that a direct second call leaves the existing tree
            // untouched instead of building a duplicate.
            if (rootValues == null)
            {
                rootValues = AllocateCommand("Monitor Functions");

                // Main monitors come first under the root, and this section adds nothing if
                // AllRegulars yields no indexes. Every item here passes the loop index as its
                // fourth argument, which ties the command to that monitor.
                foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Main))
                {
                    string name = "Main Monitor " + index.ToString();
                    MenuListNode parent = AllocateCommand(name);

                    SoftKeyFunctionMenuItem cut = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState",
                        AssignerRegularity.Main, index, 0, AssignerFunctionLocation.Button, true, name + ": Cut", "");
                    parent.AddChild(new FunctionMenuListNode(cut));

                    SoftKeyFunctionMenuItem dim = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState",
                        AssignerRegularity.Main, index, 0, AssignerFunctionLocation.Button, true, name + ": Dim", "");
                    parent.AddChild(new FunctionMenuListNode(dim));

                    // The External 1 and External 2 branches sit between Dim and Insert A in each
                    // Main monitor's child order.
                    parent.AddChild(DeleteSolution(name, index, 1));
                    parent.AddChild(DeleteSolution(name, index, 2));

                    SoftKeyFunctionMenuItem insertA = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA",
                        AssignerRegularity.Main, index, 0, AssignerFunctionLocation.Button, true, name + ": InsertA", "");
                    parent.AddChild(new FunctionMenuListNode(insertA));
                    
                    SoftKeyFunctionMenuItem insertB = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB",
                        AssignerRegularity.Main, index, 0, AssignerFunctionLocation.Button, true, name + ": InsertB", "");
                    parent.AddChild(new FunctionMenuListNode(insertB));

                    SoftKeyFunctionMenuItem altA = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn",
                        AssignerRegularity.Main, index, 0, AssignerFunctionLocation.Button, true, name + ": AltReturn", "");
                    parent.AddChild(new FunctionMenuListNode(altA));

                    SoftKeyFunctionMenuItem altIn = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor",
                        AssignerRegularity.Main, index, 0, AssignerFunctionLocation.Button, true, name + ": AltInput", "");
                    parent.AddChild(new FunctionMenuListNode(altIn));

                    rootValues.AddChild(parent);
                }

                // Studio monitor branches are appended after all Main monitor branches, each with
                // Cut, Dim, Talkback and Solo followed by the Source picker.
                foreach (int index in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ExternalOrStudio))
                {
                    string name = "Studio Monitor " + index.ToString();
                    MenuListNode parent = AllocateCommand(name);

                    SoftKeyFunctionMenuItem cut = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState",
                        AssignerRegularity.ExternalOrStudio, index, 0, AssignerFunctionLocation.Button, true, name + ": Cut", "");
                    parent.AddChild(new FunctionMenuListNode(cut));

                    SoftKeyFunctionMenuItem dim = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState",
                        AssignerRegularity.ExternalOrStudio, index, 0, AssignerFunctionLocation.Button, true, name + ": Dim", "");
                    parent.AddChild(new FunctionMenuListNode(dim));

                    SoftKeyFunctionMenuItem talkback = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState",
                        AssignerRegularity.ExternalOrStudio, index, 0, AssignerFunctionLocation.Button, true, name + ": Talkback", "");
                    parent.AddChild(new FunctionMenuListNode(talkback));

                    SoftKeyFunctionMenuItem solo = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState",
                        AssignerRegularity.ExternalOrStudio, index, 0, AssignerFunctionLocation.Button, true, name + ": Solo", "");
                    parent.AddChild(new FunctionMenuListNode(solo));

                    parent.AddChild(OpenActivator(name, index));

                    rootValues.AddChild(parent);
                }
            }
        }
    }
}
