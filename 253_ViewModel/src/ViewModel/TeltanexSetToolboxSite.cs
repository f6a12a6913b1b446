/*
 * Builds the toolbox's monitoring function tree once and hands the same instance to every caller.
 * The MonitorFunctionsBranch getter takes a lock and, if the tree does not exist yet, calls
 * ViewActivity to build it. ViewActivity creates one "Main Monitor" branch for each value of the
 * three-bank assigner regularity and one "Studio Monitor" branch for each value of the six-channel
 * regularity. Its helpers ResolvePane, ShowStore and EnableBitmap build the external, sum and
 * source sub-branches, each splitting 24 sources into four groups of six.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    ///     The MONITORING tree in the toolbox.
    /// </summary>
    sealed class TeltanexSetToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Root of the monitoring tree; it stays null until the first read of
        /// MonitorFunctionsBranch and then keeps the same node for the object's lifetime.
        /// </summary>
        MenuListNode lastCancel;

        /// <summary>
        /// Private lock object that serializes the lazy build in the getter.
        /// </summary>
        readonly object namesSet = new object();

        public TeltanexSetToolboxSite()
        {
        }

        /// <summary>
        /// Every read goes through this lock, so a caller that arrives during the build waits and
        /// gets the node only after ViewActivity has attached all children.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                lock (this.namesSet)
                {
                    if (null == this.lastCancel)
                    {
                        this.ViewActivity();
                    }

                    return this.lastCancel;
                }
            }
        }

        /// <summary>
        /// Builds an "Ext{n}" branch for external input n: one direct "External n" item, then four
        /// groups of six source selectors; ViewActivity calls it with n = 1 and n = 2 for each main
        /// monitor.
        /// </summary>
        MenuListNode ResolvePane(string queryHeader, int currentKeywords, int firstUserData)
        {
            var root = ToggleDomain("Ext" + firstUserData);
            // Selects external input n as the main monitor source; it is the branch's first child,
            // ahead of the numbered groups.
            var commandArgs = new SoftKeyFunctionMenuItem("External " + firstUserData, 
                "MonitorSectionMainMonitorSource.Ext" + firstUserData, AssignerRegularity.ThreeBanks, currentKeywords, 0, 
                AssignerFunctionLocation.FrontPanel, true, null, null, queryHeader + ": Ext" + firstUserData);
            root.AddChild(new FunctionMenuListNode(commandArgs));

            // Each pass i covers sources 6i+1 to 6i+6, giving groups 1-6, 7-12, 13-18 and 19-24.
            for (int i = 0; i < 4; i++)
            {
                int beginSource = i * 6 + 1;
                int endSource = beginSource + 5;
                var subMenu = ToggleDomain("Ext" + firstUserData + ": " + beginSource + "-" + endSource);

                for (int source = beginSource; source <= endSource; source++)
                {
                    // The source number is part of the function id, for example
                    // "MonitorSectionExternal2Select.13", and the fifth constructor argument stays
                    // 0.
                    var sourceArgs = new SoftKeyFunctionMenuItem(
                        "Ext" + firstUserData + ": " + source,
                        "MonitorSectionExternal" + firstUserData + "Select." + source,
                        AssignerRegularity.ThreeBanks, currentKeywords, 0, 
                        AssignerFunctionLocation.FrontPanel, true, null, null, queryHeader + ": Ext" + firstUserData + "-" + source);
                    subMenu.AddChild(new FunctionMenuListNode(sourceArgs));
                }
                root.AddChild(subMenu);
            }
            return root;
        }

        /// <summary>
        /// Builds an "Ext{n} Sum" branch with the same four groups of six as ResolvePane;
        /// ViewActivity only calls it with n = 1, and only for the lowest three-bank value.
        /// </summary>
        MenuListNode ShowStore(string queryHeader, int currentKeywords, int firstUserData)
        {
            var root = ToggleDomain("Ext" + firstUserData + " Sum");

            for (int i = 0; i < 4; i++)
            {
                int beginSource = i * 6 + 1;
                int endSource = beginSource + 5;
                var subMenu = ToggleDomain("Sum: " + beginSource + "-" + endSource);

                for (int source = beginSource; source <= endSource; source++)
                {
                    // Every sum item shares the same function id, so the source is told apart only
                    // by the zero-based fifth argument: source 7 passes 6 and source 24 passes 23.
                    var sourceArgs = new SoftKeyFunctionMenuItem("Sum: " + source, 
                        "MonitorSectionExt" + firstUserData + "SumSelect",
                        AssignerRegularity.ThreeBanks, currentKeywords, source - 1, 
                        AssignerFunctionLocation.FrontPanel, true, null, null, queryHeader + ": Ext" + firstUserData + " Sum-" + source);
                    subMenu.AddChild(new FunctionMenuListNode(sourceArgs));
                }
                root.AddChild(subMenu);
            }
            return root;
        }

        /// <summary>
        /// Builds the "Source" branch for a studio monitor: four groups of six selectors covering
        /// sources 1 to 24, using six-channel regularity.
        /// </summary>
        MenuListNode EnableBitmap(string queryHeader, int currentKeywords)
        {
            var output = ToggleDomain("Source");
            for (int i = 0; i < 4; i++)
            {
                int first = i * 6 + 1; // 1/7/13/19
                int final = first + (6 - 1);
                var group = ToggleDomain("Source: " + first + "-" + final);
                for (int k = first; k <= final; k++)
                {
                    // Unlike the main monitor items, this uses the shorter constructor with the
                    // parent key as its eighth argument, and the source number goes in the id, for
                    // example "StudioMonitorMonitorSourceSelect.19".
                    var assigner = new SoftKeyFunctionMenuItem("Source: " + k, "StudioMonitorMonitorSourceSelect." + k,
                        AssignerRegularity.SixChannels, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, queryHeader, null);
                    group.AddChild(new FunctionMenuListNode(assigner));
                }
                output.AddChild(group);
            }
            return output;
        }

        /// <summary>
        /// Fills the tree in a fixed order: all main monitor branches first, then all studio
        /// monitor branches, all attached to the one root node.
        /// </summary>
        void ViewActivity()
        {
            // The root is assigned before its children are added; it is only complete once this
            // method returns, which is why the getter holds its lock across the whole call.
            if (null == this.lastCancel)
            {
                this.lastCancel = ToggleDomain("Monitor Functions");

                // One branch per value yielded for the three-bank regularity, each labelled "Main
                // Monitor " plus that value; an empty sequence would leave no main monitor
                // branches.
                foreach (int currentKeywords in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ThreeBanks))
                {
                    string key = "Main Monitor " + currentKeywords;
                    var root = ToggleDomain(key);
                    var commandArgs = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState",
                        AssignerRegularity.ThreeBanks, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, key);
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    commandArgs = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState",
                        AssignerRegularity.ThreeBanks, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, key);
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    // Both external input panes are built for every main monitor, and each call
                    // returns a new subtree.
                    root.AddChild(this.ResolvePane(key, currentKeywords, 1));
                    root.AddChild(this.ResolvePane(key, currentKeywords, 2));

                    // Only the monitor whose value equals the three-bank minimum gets the Ext1 sum
                    // pane; the other main monitors skip it.
                    if (currentKeywords == AssignerRegularityHelper.Min(AssignerRegularity.ThreeBanks))
                    {
                        root.AddChild(this.ShowStore(key, currentKeywords, 1));
                    }

                    commandArgs = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA",
                        AssignerRegularity.ThreeBanks, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, null, null, key + ": InsertA");
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    commandArgs = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB",
                        AssignerRegularity.ThreeBanks, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, null, null, key + ": InsertB");
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    commandArgs = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn",
                        AssignerRegularity.ThreeBanks, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, null, null, key + ": AltReturn");
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    commandArgs = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor",
                        AssignerRegularity.ThreeBanks, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, null, null, key + ": AltInput");
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    // The same minimum check limits the Ext1 Sum enable item to one main monitor;
                    // it passes 1 as its fifth argument, where the other main monitor items pass
                    // 0.
                    if (currentKeywords == AssignerRegularityHelper.Min(AssignerRegularity.ThreeBanks))
                    {
                        var external1Sum = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable",
                            AssignerRegularity.ThreeBanks, currentKeywords, 1, AssignerFunctionLocation.FrontPanel, true, null, null, key + ": Ext1Sum");
                        root.AddChild(new FunctionMenuListNode(external1Sum));
                    }

                    {
                        var monitorMainLevel = new SoftKeyFunctionMenuItem("Recall Main Level Preset",
                            "MonitorSectionMainLevel.RecallPresetLevel", AssignerRegularity.ThreeBanks, currentKeywords,
                            0, AssignerFunctionLocation.FrontPanel, true, null, null, key + ": RecallMainLevel");
                        root.AddChild(new FunctionMenuListNode(monitorMainLevel));
                    }

                    {
                        var monitorAltTrimLevel = new SoftKeyFunctionMenuItem("Recall Alt Trim Level Preset",
                            "MonitorSectionAltTrim.RecallPresetLevel", AssignerRegularity.ThreeBanks, currentKeywords,
                            0, AssignerFunctionLocation.FrontPanel, true, null, null, key + ": RecallAltTrimLevel");
                        root.AddChild(new FunctionMenuListNode(monitorAltTrimLevel));
                    }

                    this.lastCancel.AddChild(root);
                }

                // One branch per six-channel value, labelled "Studio Monitor " plus that value,
                // with Cut, Dim, Talkback and Solo followed by the source selector branch.
                foreach (int currentKeywords in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SixChannels))
                {
                    string key = "Studio Monitor " + currentKeywords;
                    var root = ToggleDomain(key);

                    var commandArgs = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState",
                        AssignerRegularity.SixChannels, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, key);
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    commandArgs = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState",
                        AssignerRegularity.SixChannels, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, key);
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    commandArgs = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState",
                        AssignerRegularity.SixChannels, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, key);
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    commandArgs = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState",
                        AssignerRegularity.SixChannels, currentKeywords, 0, AssignerFunctionLocation.FrontPanel, true, key);
                    root.AddChild(new FunctionMenuListNode(commandArgs));

                    // The studio monitor's own key and value are passed on, so every source leaf
                    // inside is scoped to this monitor.
                    root.AddChild(this.EnableBitmap(key, currentKeywords));

                    this.lastCancel.AddChild(root);
                }
            }
        }
    }
}
