/*
 * Builds, on first request, a menu tree of assignable monitor functions: one node per main monitor
 * and one per studio monitor, each filled with soft-key function items. The MonitorFunctionsBranch
 * getter takes a lock and calls BuildMonitorFunctionsBranch only while the cached field is null,
 * so the tree is built once and then shared. The builder loops over the indices from
 * AssignerRegularityHelper and calls three helpers, each of which returns a branch of four range
 * nodes of six items, numbered 1 to 24.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class AspectSerializerDatabaseEditor : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Cached root of the tree. It is null until the first read of MonitorFunctionsBranch, then
        /// set once and returned by every later read.
        /// </summary>
        private MenuListNode monitorFunctionsBranch;
        /// <summary>
        /// Private lock object held across the null check and the build, so two threads reading the
        /// property at once cannot both build the tree.
        /// </summary>
        private readonly object syncRoot = new object();

        public AspectSerializerDatabaseEditor()
        {
        }

        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                // The null check and the build both run inside the lock, so a second caller waits
                // and then gets the finished tree instead of starting another.
                lock (syncRoot)
                {
                    if (monitorFunctionsBranch == null)
                    {
                        BuildMonitorFunctionsBranch();
                    }
                    return monitorFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// Returns a branch for one external input of one monitor: a leading source item, then four
        /// range nodes. Each item's function name carries its number as a suffix after a dot, while
        /// the fifth constructor argument stays 0.
        /// </summary>
        private MenuListNode BuildExternalBranch(string monitorName, int monitorIndex, int externalIndex)
        {
            var branch = IncreaseAssembly("Ext" + externalIndex);
            SoftKeyFunctionMenuItem sourceItem = new SoftKeyFunctionMenuItem("External " + externalIndex, "MonitorSectionMainMonitorSource.Ext" + externalIndex, AssignerRegularity.Only_3, monitorIndex, 0,
                AssignerFunctionLocation.FirstSoftKey, true, null, null, monitorName + ": Ext" + externalIndex);
            branch.AddChild(new FunctionMenuListNode(sourceItem));
            for (int group = 0; group < 4; group++)
            {
                // Groups of six: group 0 gives 1-6, group 2 gives first = 13 and last = 18, and
                // group 3 gives 19-24. The inner loop includes last.
                int first = group * 6 + 1;
                int last = first + 5;
                MenuListNode rangeNode = IncreaseAssembly("Ext" + externalIndex + ": " + first + "-" + last);
                for (int index = first; index <= last; index++)
                {
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Ext" + externalIndex + ": " + index, "MonitorSectionExternal" + externalIndex + "Select." + index,
                        AssignerRegularity.Only_3, monitorIndex, 0, AssignerFunctionLocation.FirstSoftKey, true, null, null,
                        monitorName + ": Ext" + externalIndex + "-" + index);
                    rangeNode.AddChild(new FunctionMenuListNode(item));
                }
                branch.AddChild(rangeNode);
            }
            return branch;
        }

        /// <summary>
        /// Same 4 x 6 layout as BuildExternalBranch, but every item shares one function name and
        /// the selection goes in the fifth argument as index - 1, so entry 1 passes 0 and entry 24
        /// passes 23.
        /// </summary>
        private MenuListNode BuildExternalSumBranch(string monitorName, int monitorIndex, int externalIndex)
        {
            MenuListNode branch = IncreaseAssembly("Ext" + externalIndex + " Sum");
            for (int group = 0; group < 4; group++)
            {
                int first = group * 6 + 1;
                int last = first + 5;
                MenuListNode rangeNode = IncreaseAssembly("Sum: " + first + "-" + last);
                for (int index = first; index <= last; index++)
                {
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Sum: " + index, "MonitorSectionExt" + externalIndex + "SumSelect", AssignerRegularity.Only_3, monitorIndex,
                        index - 1, AssignerFunctionLocation.FirstSoftKey, true, null, null, monitorName + ": Ext" + externalIndex + " Sum-" + index);
                    rangeNode.AddChild(new FunctionMenuListNode(item));
                }
                branch.AddChild(rangeNode);
            }
            return branch;
        }

        /// <summary>
        /// Same 4 x 6 layout, but it uses Only_2 and passes the monitor name as the eighth argument
        /// with the last argument null, where the external items pass a composite text last.
        /// </summary>
        private MenuListNode BuildStudioSourceBranch(string monitorName, int monitorIndex)
        {
            MenuListNode branch = IncreaseAssembly("Source");
            for (int group = 0; group < 4; group++)
            {
                int first = group * 6 + 1;
                int last = first + 5;
                MenuListNode rangeNode = IncreaseAssembly("Source: " + first + "-" + last);
                for (int index = first; index <= last; index++)
                {
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Source: " + index, "StudioMonitorMonitorSourceSelect." + index, AssignerRegularity.Only_2, monitorIndex, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, monitorName, null, null);
                    rangeNode.AddChild(new FunctionMenuListNode(item));
                }
                branch.AddChild(rangeNode);
            }
            return branch;
        }

        /// <summary>
        /// Adds all main monitor nodes first, then all studio monitor nodes, each in the order
        /// AllRegulars yields their indices. It is reached under syncRoot from the getter, and its
        /// own null guard makes a repeat call do nothing.
        /// </summary>
        private void BuildMonitorFunctionsBranch()
        {
            if (monitorFunctionsBranch == null)
            {
                // The field is set before children are added, but readers go through the locked
                // getter, so none of them gets the tree while it is still filling.
                monitorFunctionsBranch = IncreaseAssembly("Monitor Functions");

                foreach (int monitor in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Only_3))
                {
                    string monitorName = "Main Monitor " + monitor;
                    var monitorNode = IncreaseAssembly(monitorName);
                    // Child order in each main monitor node: Cut, Dim, Ext1, Ext2, the Ext1 Sum
                    // branch for the lowest index only, Insert A, Insert B, Alt Return, Alt Input,
                    // and the Ext1 Sum item, again for the lowest index only.
                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.Only_3, monitor, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, monitorName, null, null);
                    monitorNode.AddChild(new FunctionMenuListNode(cutItem));
                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.Only_3, monitor, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, monitorName, null, null);
                    monitorNode.AddChild(new FunctionMenuListNode(dimItem));
                    monitorNode.AddChild(BuildExternalBranch(monitorName, monitor, 1));
                    monitorNode.AddChild(BuildExternalBranch(monitorName, monitor, 2));
                    // Only the monitor whose index equals Min of Only_3 gets the Ext1 Sum branch.
                    // Ext2 never gets a sum branch.
                    if (monitor == AssignerRegularityHelper.Min(AssignerRegularity.Only_3))
                    {
                        monitorNode.AddChild(BuildExternalSumBranch(monitorName, monitor, 1));
                    }
                    SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.Only_3, monitor, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, null, null, monitorName + ": InsertA");
                    monitorNode.AddChild(new FunctionMenuListNode(insertAItem));
                    SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.Only_3, monitor, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, null, null, monitorName + ": InsertB");
                    monitorNode.AddChild(new FunctionMenuListNode(insertBItem));
                    SoftKeyFunctionMenuItem altReturnItem = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.Only_3, monitor, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, null, null, monitorName + ": AltReturn");
                    monitorNode.AddChild(new FunctionMenuListNode(altReturnItem));
                    SoftKeyFunctionMenuItem altInputItem = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.Only_3, monitor, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, null, null, monitorName + ": AltInput");
                    monitorNode.AddChild(new FunctionMenuListNode(altInputItem));
                    if (monitor == AssignerRegularityHelper.Min(AssignerRegularity.Only_3))
                    {
                        // This item passes 1 as the fifth argument, where the other main monitor
                        // items pass 0.
                        SoftKeyFunctionMenuItem extSumItem = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.Only_3, monitor, 1,
                            AssignerFunctionLocation.FirstSoftKey, true, null, null, monitorName + ": Ext1Sum");
                        monitorNode.AddChild(new FunctionMenuListNode(extSumItem));
                    }
                    monitorFunctionsBranch.AddChild(monitorNode);
                }
                // Each studio node holds Cut, Dim, Talkback and Solo items with the studio name as
                // the eighth argument, followed by its 24-entry source branch.
                foreach (int studio in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Only_2))
                {
                    string studioName = "Studio Monitor " + studio;
                    var studioNode = IncreaseAssembly(studioName);
                    SoftKeyFunctionMenuItem studioCutItem = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.Only_2, studio, 0, AssignerFunctionLocation.FirstSoftKey,
                        true, studioName, null, null);
                    studioNode.AddChild(new FunctionMenuListNode(studioCutItem));
                    SoftKeyFunctionMenuItem studioDimItem = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.Only_2, studio, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, studioName, null, null);
                    studioNode.AddChild(new FunctionMenuListNode(studioDimItem));
                    SoftKeyFunctionMenuItem talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.Only_2, studio, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, studioName, null, null);
                    studioNode.AddChild(new FunctionMenuListNode(talkbackItem));
                    SoftKeyFunctionMenuItem soloItem = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.Only_2, studio, 0,
                        AssignerFunctionLocation.FirstSoftKey, true, studioName, null, null);
                    studioNode.AddChild(new FunctionMenuListNode(soloItem));
                    studioNode.AddChild(BuildStudioSourceBranch(studioName, studio));
                    monitorFunctionsBranch.AddChild(studioNode);
                }
            }
        }
    }
}
