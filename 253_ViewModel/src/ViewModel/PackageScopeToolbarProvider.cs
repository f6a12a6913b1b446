/*
 * Builds, on first request, the "Monitor Functions" menu tree of soft keys for the scope monitor
 * toolbar. AssembleContent adds one branch per ControlMonitor index. Each holds Cut, Dim, insert,
 * alt and preset-recall keys plus two external-source selection branches, and only the lowest
 * index also gets Ext1 sum controls. It then adds one branch per Studio index with Cut, Dim,
 * Talkback, Solo and a source-listen branch. The three helper methods build the nested 24-item
 * selectors, each split into four groups of six. The MonitorFunctionsBranch getter is the only
 * entry point and caches the result under a lock.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;


namespace ViewModel
{
    /// <summary>
    /// Scope Monitor Toolbar Provider
    /// </summary>
    internal sealed class PackageScopeToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Initializes a <see cref="PackageScopeToolbarProvider"/>.
        /// </summary>
        public PackageScopeToolbarProvider()
        {
        }

        /// <summary>
        /// Guards the lazy build and every read of _monitorFunctionsBranch.
        /// </summary>
        private readonly object _syncObj = new object();
        /// <summary>
        /// Cached root, null until the property getter first builds it.
        /// </summary>
        private MenuListNode _monitorFunctionsBranch;

        /// <summary>
        /// Gets the monitor functions menu.
        /// </summary>
        /// <value>
        /// The <see cref="MenuListNode"/> for the monitor functions.
        /// </value>
        public MenuListNode MonitorFunctionsBranch
        {
            get 
            {
                // Locking here means concurrent first reads build the tree only once and all
                // readers see the same instance.
                lock (_syncObj)
                {
                    if (_monitorFunctionsBranch == null)
                    {
                        this.AssembleContent();
                    }
                    return _monitorFunctionsBranch;
                }
            }
        }


        /// <summary>
        /// Builds the "Ext{idx}" branch for one main monitor. Here regular is the monitor index and
        /// idx is the external-source number, so the caller passes them in the order (desc,
        /// monitorIndex, extNumber).
        /// </summary>
        private MenuListNode SrcSelectBranch(string desc, int regular, int idx)
        {
            var outerBranch = UpdateVector("Ext" + idx);

            // Leading key that selects this external input as the main monitor source, for example
            // function "MonitorSectionMainMonitorSource.Ext2" when idx is 2.
            var keyAction = new SoftKeyFunctionMenuItem("Ext" + idx, "MonitorSectionMainMonitorSource." + "Ext" + idx, AssignerRegularity.ControlMonitor, regular, 0,
                AssignerFunctionLocation.BankHotSpot, true, desc);
            outerBranch.AddChild(new FunctionMenuListNode(keyAction));

            // Four groups of six give inputs 1 to 24. For i = 2, count1 = 13 and count2 = 18, so
            // the group is named "Ext1: 13-18" when idx is 1.
            for (int i = 0; i < 4; ++i)
            {
                int count1 = i*6 + 1;
                int count2 = count1 + 5;
                var innerBranchName = "Ext" + idx + ": " + count1 + "-" + count2;
                var innerBranch = UpdateVector(innerBranchName);

                for (int j = count1; j <= count2; ++j)
                {
                    // The input number goes into the function name. For idx 1 and j 7 the label is
                    // "Ext1: 7" and the function is "MonitorSectionExternal1Select.7".
                    keyAction = new SoftKeyFunctionMenuItem("Ext" + idx + ": " + j, "MonitorSectionExternal" + idx + "Select." + j, AssignerRegularity.ControlMonitor, regular, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));
                }

                outerBranch.AddChild(innerBranch);
            }

            return outerBranch;
        }

        /// <summary>
        /// Builds the "Ext{idx} Sum" branch with the same 4 by 6 grouping as SrcSelectBranch, but
        /// it has no leading key and the group names carry no Ext prefix.
        /// </summary>
        private MenuListNode SrcSumBranch(string desc, int regular, int idx)
        {
            var outerBranch = UpdateVector("Ext" + idx + " Sum");

            for (int i = 0; i < 4; ++i)
            {
                int count1 = i * 6 + 1;
                int count2 = count1 + 5;
                var innerBranchName = "Sum: " + count1 + "-" + count2;
                var innerBranch = UpdateVector(innerBranchName);

                for (int j = count1; j <= count2; ++j)
                {
                    // Every key shares one function name, and the input is passed as the fifth
                    // argument j - 1, so "Sum: 1" passes 0 and "Sum: 24" passes 23. The
                    // description gains " Ext{idx}".
                    var keyAction = new SoftKeyFunctionMenuItem("Sum: " + j, "MonitorSectionExt" + idx + "SumSelect", AssignerRegularity.ControlMonitor, regular, j - 1,
                        AssignerFunctionLocation.BankHotSpot, true, desc + " " + "Ext" + idx);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));
                }

                outerBranch.AddChild(innerBranch);
            }

            return outerBranch;
        }

        /// <summary>
        /// Builds the "Source" branch of a studio monitor: 24 keys in four groups of six, using
        /// Studio regularity and function "StudioMonitorMonitorSourceSelect.{j}", so "Source: 19"
        /// maps to suffix 19.
        /// </summary>
        private MenuListNode SrcListenBranch(string desc, int regular)
        {
            var outerBranch = UpdateVector("Source");

            for (int i = 0; i < 4; ++i)
            {
                int count1 = i*6 + 1;
                int count2 = count1 + 5;
                var innerBranchName = "Source: " + count1 + "-" + count2;
                var innerBranch = UpdateVector(innerBranchName);

                for (int j = count1; j <= count2; ++j)
                {
                    var keyAction = new SoftKeyFunctionMenuItem("Source: " + j, "StudioMonitorMonitorSourceSelect." + j, AssignerRegularity.Studio, regular, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));
                }

                outerBranch.AddChild(innerBranch);
            }

            return outerBranch;
        }


        private void AssembleContent()
        {
            if (_monitorFunctionsBranch == null)
            {
                // The root is assigned before it is filled, but the lock in the getter keeps other
                // threads from seeing it half built.
                _monitorFunctionsBranch = UpdateVector("Monitor Functions");

                // One "Main Monitor {idx}" branch for each index AllRegulars yields for
                // ControlMonitor. Every key in it carries that index as its regular and desc as
                // its final string.
                foreach (int idx in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ControlMonitor))
                {
                    string desc = "Main Monitor " + idx;
                    var innerBranch = UpdateVector(desc);
                    var keyAction = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.ControlMonitor, idx, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.ControlMonitor, idx, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    // Passes the monitor index as regular and the literal 1 or 2 as the
                    // external-source number, which gives the Ext1 and Ext2 branches.
                    innerBranch.AddChild(SrcSelectBranch(desc, idx, 1));
                    innerBranch.AddChild(SrcSelectBranch(desc, idx, 2));

                    // Only the main monitor whose index equals the ControlMonitor minimum gets the
                    // Ext1 Sum selection branch.
                    if (idx == AssignerRegularityHelper.Min(AssignerRegularity.ControlMonitor))
                    {
                        innerBranch.AddChild(SrcSumBranch(desc, idx, 1));
                    }

                    keyAction = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.ControlMonitor, idx, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.ControlMonitor, idx, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.ControlMonitor, idx, 0, AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.ControlMonitor, idx, 0, AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    // The same minimum-index rule applies to the Ext1 Sum enable key, which passes
                    // 1 as its fifth argument where the other keys pass 0.
                    if (idx == AssignerRegularityHelper.Min(AssignerRegularity.ControlMonitor))
                    {
                        keyAction = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.ControlMonitor, idx, 1,
                            AssignerFunctionLocation.BankHotSpot, true, desc);
                        innerBranch.AddChild(new FunctionMenuListNode(keyAction));
                    }

                    keyAction = new SoftKeyFunctionMenuItem("Recall Main Level Preset", "MonitorSectionMainLevel.RecallPresetLevel", AssignerRegularity.ControlMonitor, idx, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Recall Alt Trim Level Preset", "MonitorSectionAltTrim.RecallPresetLevel", AssignerRegularity.ControlMonitor, idx, 0,
                        AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    _monitorFunctionsBranch.AddChild(innerBranch);
                }

                // One "Studio Monitor {idx2}" branch for each Studio index, with keys in the order
                // Cut, Dim, Talkback, Solo and then the Source branch.
                foreach (int idx2 in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Studio))
                {
                    string desc = "Studio Monitor " + idx2;
                    var innerBranch = UpdateVector(desc);

                    var keyAction = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.Studio, idx2, 0, AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.Studio, idx2, 0, AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.Studio, idx2, 0, AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.Studio, idx2, 0, AssignerFunctionLocation.BankHotSpot, true, desc);
                    innerBranch.AddChild(new FunctionMenuListNode(keyAction));

                    // The studio index goes to SrcListenBranch as its regular, so every source key
                    // addresses this studio monitor.
                    innerBranch.AddChild(SrcListenBranch(desc, idx2));

                    _monitorFunctionsBranch.AddChild(innerBranch);
                }
            }
        }
    }
}
