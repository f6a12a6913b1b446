/*
 * Lazily builds a "Monitor Functions" menu tree with one node per main monitor section and one per
 * studio monitor section. Each node holds soft-key items for that monitor's switches and nested
 * source-selection submenus. The public property creates the tree on first access under a lock and
 * returns that same instance afterwards. The private helpers each produce one subtree, dividing 24
 * numbered choices into four pages of six, and the builder attaches them in a fixed order.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
namespace ViewModel
{
    internal sealed class DatabaseProviderToolbarProvider : DomainManagerToolbarProvider
    {
        #region Variables

        /// <summary>
        /// Holds the built tree. It stays null until the first read of MonitorFunctionsBranch and
        /// is never cleared afterwards.
        /// </summary>
        private MenuListNode monitorFunctionsBranch = null;

        /// <summary>
        /// Private lock object, so that no outside code can lock on the same object and block the
        /// first build.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion Variables

        #region Construction methods

        public DatabaseProviderToolbarProvider()
        {
        } // ctor()

        #endregion Construction methods

        #region Attributes

        /// <summary>
        /// Returns the monitor tree, building it on first access. Because the check and the build
        /// run inside the lock, two threads reading it at once cannot build two trees, and both get
        /// the same node.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (monitorFunctionsBranch == null)
                    {
                        this.BuildMonitorFunctionsBranch();
                    }

                    return
                        (this.monitorFunctionsBranch);
                }
            }
        } // MonitorFunctionsBranch()

        #endregion Attributes

        #region Methods

        /// <summary>
        /// Builds the submenu for external source 1 or 2 of one main monitor. The first child is an
        /// item that selects the external input itself. It is followed by four page nodes that each
        /// hold six numbered selections.
        /// </summary>
        private MenuListNode CreateExternalSourceNode(string sectionName, int monitor, int externalIndex)
        {
            MenuListNode externalNode = UpdateVector("Ext" + externalIndex.ToString());
            // The trailing string is the section name followed by the external index, for example
            // "Main Monitor 1: Ext2". It is passed in the tenth constructor position, after two
            // nulls.
            SoftKeyFunctionMenuItem externalItem = new SoftKeyFunctionMenuItem("External " + externalIndex.ToString(), "MonitorSectionMainMonitorSource.Ext" + externalIndex.ToString(), AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, sectionName + ": Ext" + externalIndex.ToString());
            externalNode.AddChild(new FunctionMenuListNode(externalItem));

            // Pages are computed as first = group * 6 + 1 and last = first + 5. Group 2, for
            // example, gives 13 to 18 and the label "Ext1: 13-18". Over groups 0 to 3 this covers
            // 1 to 24 with no gaps or overlaps.
            for (int group = 0; group < 4; group++)
            {
                int first = group * 6 + 1;
                int last = first + 5;
                MenuListNode groupNode = UpdateVector("Ext" + externalIndex.ToString() + ": " + first.ToString() + "-" + last.ToString());

                for (int index = first; index <= last; index++)
                {
                    // The selection number is encoded into the function name, as in
                    // "MonitorSectionExternal1Select.13", while the fifth argument stays 0.
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Ext" + externalIndex.ToString() + ": " + index.ToString(), "MonitorSectionExternal" + externalIndex.ToString() + "Select." + index.ToString(), AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, sectionName + ": Ext" + externalIndex.ToString() + "-" + index.ToString());
                    groupNode.AddChild(new FunctionMenuListNode(item));
                }

                externalNode.AddChild(groupNode);
            }

            return
                (externalNode);
        } // CreateExternalSourceNode()

        /// <summary>
        /// Builds the sum submenu for one external input. It uses the same four pages of six
        /// entries as the source submenu, but every item uses one shared function name.
        /// </summary>
        private MenuListNode CreateExternalSumNode(string sectionName, int monitor, int externalIndex)
        {
            MenuListNode sumNode = UpdateVector("Ext" + externalIndex.ToString() + " Sum");

            for (int group = 0; group < 4; group++)
            {
                int first = group * 6 + 1;
                int last = first + 5;
                MenuListNode groupNode = UpdateVector("Sum: " + first.ToString() + "-" + last.ToString());

                for (int index = first; index <= last; index++)
                {
                    // Unlike the source selections, the function name is the same for all 24
                    // items. The entry is told apart by the fifth argument, index - 1, so "Sum: 1"
                    // passes 0 and "Sum: 24" passes 23.
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Sum: " + index.ToString(), "MonitorSectionExt" + externalIndex.ToString() + "SumSelect", AssignerRegularity.MonitorSection, monitor, index - 1, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, sectionName + ": Ext" + externalIndex.ToString() + " Sum-" + index.ToString());
                    groupNode.AddChild(new FunctionMenuListNode(item));
                }

                sumNode.AddChild(groupNode);
            }

            return
                (sumNode);
        } // CreateExternalSumNode()

        /// <summary>
        /// Builds the "Source" submenu for one studio monitor: four pages holding sources 1 to 24,
        /// in the same six-per-page layout as the main monitor submenus.
        /// </summary>
        private MenuListNode CreateStudioSourceNode(string sectionName, int studioMonitor)
        {
            MenuListNode sourceNode = UpdateVector("Source");

            for (int group = 0; group < 4; group++)
            {
                int first = group * 6 + 1;
                int last = first + 5;
                MenuListNode groupNode = UpdateVector("Source: " + first.ToString() + "-" + last.ToString());

                for (int index = first; index <= last; index++)
                {
                    // The source number is carried in the function name, as in
                    // "StudioMonitorMonitorSourceSelect.7". The section name goes in the eighth
                    // constructor position, not in the later position used by the main monitor
                    // items.
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem("Source: " + index.ToString(), "StudioMonitorMonitorSourceSelect." + index.ToString(), AssignerRegularity.StudioMonitorSection, studioMonitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, sectionName);
                    groupNode.AddChild(new FunctionMenuListNode(item));
                }

                sourceNode.AddChild(groupNode);
            }

            return
                (sourceNode);
        } // CreateStudioSourceNode()

        /// <summary>
        /// Fills monitorFunctionsBranch: first one node per main monitor section, then one per
        /// studio monitor section, in the order returned by AllRegulars. It takes no lock itself,
        /// so it relies on being called from inside the property's lock.
        /// </summary>
        private void BuildMonitorFunctionsBranch()
        {
            // If the tree already exists, the call does nothing, so a repeat call cannot add a
            // second set of monitor nodes.
            if (monitorFunctionsBranch == null)
            {
                monitorFunctionsBranch = UpdateVector("Monitor Functions");

                // Every item in this node targets the MonitorSection regularity and passes the
                // current monitor number in the fourth argument.
                foreach (int monitor in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorSection))
                {
                    string monitorName = "Main Monitor " + monitor.ToString();
                    MenuListNode monitorNode = UpdateVector(monitorName);

                    // Cut and Dim pass the monitor name in the eighth position. The later items
                    // pass null, null and a "name: suffix" string instead.
                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, monitorName);
                    monitorNode.AddChild(new FunctionMenuListNode(cutItem));

                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, monitorName);
                    monitorNode.AddChild(new FunctionMenuListNode(dimItem));

                    // Children are added in a fixed order: Cut, Dim, Ext1, Ext2, then the optional
                    // sum submenu, then the insert, alternate and recall items.
                    monitorNode.AddChild(this.CreateExternalSourceNode(monitorName, monitor, 1));
                    monitorNode.AddChild(this.CreateExternalSourceNode(monitorName, monitor, 2));
                    // Only the lowest-numbered main monitor gets the Ext1 sum submenu. Every other
                    // monitor node skips it.
                    if (monitor == AssignerRegularityHelper.Min(AssignerRegularity.MonitorSection))
                    {
                        monitorNode.AddChild(this.CreateExternalSumNode(monitorName, monitor, 1));
                    }

                    // Each of the items that follow has a distinct suffix after the monitor name,
                    // for example "Main Monitor 1: InsertA".
                    SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, monitorName + ": InsertA");
                    monitorNode.AddChild(new FunctionMenuListNode(insertAItem));

                    SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, monitorName + ": InsertB");
                    monitorNode.AddChild(new FunctionMenuListNode(insertBItem));

                    SoftKeyFunctionMenuItem altReturnItem = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, monitorName + ": AltReturn");
                    monitorNode.AddChild(new FunctionMenuListNode(altReturnItem));

                    SoftKeyFunctionMenuItem altInputItem = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, monitorName + ": AltInput");
                    monitorNode.AddChild(new FunctionMenuListNode(altInputItem));

                    // The Ext1 Sum enable item follows the same lowest-numbered monitor rule as
                    // the sum submenu. It is the only item here whose fifth argument is 1 rather
                    // than 0.
                    if (monitor == AssignerRegularityHelper.Min(AssignerRegularity.MonitorSection))
                    {
                        SoftKeyFunctionMenuItem ext1SumItem = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.MonitorSection, monitor, 1, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, monitorName + ": Ext1Sum");
                        monitorNode.AddChild(new FunctionMenuListNode(ext1SumItem));
                    }

                    SoftKeyFunctionMenuItem recallMainLevelItem = new SoftKeyFunctionMenuItem("Recall Main Level Preset", "MonitorSectionMainLevel.RecallPresetLevel", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, monitorName + ": RecallMainLevel");
                    monitorNode.AddChild(new FunctionMenuListNode(recallMainLevelItem));

                    SoftKeyFunctionMenuItem recallAltTrimLevelItem = new SoftKeyFunctionMenuItem("Recall Alt Trim Level Preset", "MonitorSectionAltTrim.RecallPresetLevel", AssignerRegularity.MonitorSection, monitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, null, null, monitorName + ": RecallAltTrimLevel");
                    monitorNode.AddChild(new FunctionMenuListNode(recallAltTrimLevelItem));

                    monitorFunctionsBranch.AddChild(monitorNode);
                }

                // Studio monitors are added after all main monitors. Their items use the
                // StudioMonitorSection regularity with the studio monitor number.
                foreach (int studioMonitor in AssignerRegularityHelper.AllRegulars(AssignerRegularity.StudioMonitorSection))
                {
                    string studioMonitorName = "Studio Monitor " + studioMonitor.ToString();
                    MenuListNode studioMonitorNode = UpdateVector(studioMonitorName);

                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.StudioMonitorSection, studioMonitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, studioMonitorName);
                    studioMonitorNode.AddChild(new FunctionMenuListNode(cutItem));

                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.StudioMonitorSection, studioMonitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, studioMonitorName);
                    studioMonitorNode.AddChild(new FunctionMenuListNode(dimItem));

                    SoftKeyFunctionMenuItem talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.StudioMonitorSection, studioMonitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, studioMonitorName);
                    studioMonitorNode.AddChild(new FunctionMenuListNode(talkbackItem));

                    SoftKeyFunctionMenuItem soloItem = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.StudioMonitorSection, studioMonitor, 0, AssignerFunctionLocation.NormalMenuControlSection5, true, studioMonitorName);
                    studioMonitorNode.AddChild(new FunctionMenuListNode(soloItem));

                    // The source submenu comes last, after the Cut, Dim, Talkback and Solo items.
                    studioMonitorNode.AddChild(this.CreateStudioSourceNode(studioMonitorName, studioMonitor));

                    monitorFunctionsBranch.AddChild(studioMonitorNode);
                }
            }
        } // BuildMonitorFunctionsBranch()

        #endregion Methods

    } // class DatabaseProviderToolbarProvider
} // namespace ViewModel
