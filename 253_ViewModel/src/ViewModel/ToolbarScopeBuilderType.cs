/*
 * Builds a "Monitor Functions" tree on first use and caches it. The tree has one branch per main
 * monitor and one per studio monitor. A main monitor branch gets Cut, Dim, Ext1 and Ext2
 * sub-branches from HideContext, two insert items and two alt items. A studio monitor branch gets
 * Cut, Dim, Talkback, Solo and a Source sub-branch from ConnectDeployment. Both helpers split 24
 * sources into four groups of six. The monitor index is the first numeric argument of every item,
 * and the final string is the parent name plus the item, e.g. "Main Monitor 1: Dim".
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class ToolbarScopeBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Cached root; null until MonitorFunctionsBranch is first read.
        /// </summary>
        private MenuListNode _instance;

        public ToolbarScopeBuilderType()
            : base()
        {
        }

        /// <summary>
        /// Runs InitializationPass when the root is null and returns the same node on every later
        /// read.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                if (_instance == null)
                {
                    InitializationPass();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Builds the "Ext{i}" branch for external input i of one main monitor. It holds a top
        /// "External i" item followed by four group branches of six items each, 24 source items in
        /// all. parentName only feeds the final string argument of each item.
        /// </summary>
        private MenuListNode HideContext(string parentName, int monitor, int i)
        {
            var hide = SortCondition("Ext" + i);
            {
                SoftKeyFunctionMenuItem external = new SoftKeyFunctionMenuItem("External " + i, "MonitorSectionMainMonitorSource.Ext" + i, AssignerRegularity.MonitorExtMute, monitor, 0, AssignerFunctionLocation.Both, true, parentName + ": Ext" + i);
                hide.AddChild(new FunctionMenuListNode(external));
                // For j = 0..3, start = j * 6 + 1 and end = start + 5, giving groups 1-6, 7-12,
                // 13-18 and 19-24.
                for (int j = 0; j < 4; ++j)
                {
                    int start = (j * 6) + 1;
                    int end = start + 5;
                    var ntuple = SortCondition("Ext" + i + ": " + start + "-" + end);
                    for (int k = start; k <= end; ++k)
                    {
                        string label = "Ext" + i + ": " + k;
                        // The callback encodes both the external number and the source number; for
                        // example, i = 2 and k = 9 give "MonitorSectionExternal2Select.9".
                        string callBack = "MonitorSectionExternal" + i + "Select." + k;
                        SoftKeyFunctionMenuItem source = new SoftKeyFunctionMenuItem(label, callBack, AssignerRegularity.MonitorExtMute, monitor, 0, AssignerFunctionLocation.Both, true, parentName + ": Ext" + i + "-" + k);
                        ntuple.AddChild(new FunctionMenuListNode(source));
                    }
                    hide.AddChild(ntuple);
                }
            }
            return hide;
        }
        /// <summary>
        /// Builds the "Source" branch of one studio monitor: four groups of six items, sources 1 to
        /// 24. Each item uses the StudioMon category with speakerTag as its first numeric argument.
        /// </summary>
        private MenuListNode ConnectDeployment(string parentName, int speakerTag)
        {
            MenuListNode dimension = SortCondition("Source");
            for(int i = 0; i < 4; ++i)
            {
                int start = (i * 6) + 1;
                int end = start + 5;
                var family = SortCondition("Source: " + start + "-" + end);
                for (int j = start; j <= end; ++j)
                {
                    {
                        // For example, source 13 lands in the group "Source: 13-18" with callback
                        // "StudioMonitorMonitorSourceSelect.13".
                        var slot = new SoftKeyFunctionMenuItem("Source: " + j, "StudioMonitorMonitorSourceSelect." + j, AssignerRegularity.StudioMon, speakerTag, 0, AssignerFunctionLocation.Both, true, parentName + ": Source " + j);
                        family.AddChild(new FunctionMenuListNode(slot));
                    }
                }
                dimension.AddChild(family);
            }
            return dimension;
        }

        private void InitializationPass()
        {
            // This repeats the getter's null check, so an extra call leaves the existing tree
            // untouched.
            if (_instance == null)
            {
                _instance = SortCondition("Monitor Functions");
                {
                    // Adds one branch per index that the helper lists for MonitorExtMute; the same
                    // index is then the first numeric argument of every item below.
                    foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MonitorExtMute))
                    {
                        var element = "Main Monitor " + i;
                        var movetof = SortCondition(element);
                        {
                            SoftKeyFunctionMenuItem Mute = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.MonitorExtMute, i, 0, AssignerFunctionLocation.Both, true, element + ": Cut");
                            movetof.AddChild(new FunctionMenuListNode(Mute));
                            SoftKeyFunctionMenuItem Dim = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.MonitorExtMute, i, 0, AssignerFunctionLocation.Both, true, element + ": Dim");
                            movetof.AddChild(new FunctionMenuListNode(Dim));
                            // The Ext1 and Ext2 branches are placed after Cut and Dim and before
                            // the insert items.
                            movetof.AddChild(HideContext(element, i, 1));
                            movetof.AddChild(HideContext(element, i, 2));
                            SoftKeyFunctionMenuItem main_a = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.MonitorExtMute, i, 0, AssignerFunctionLocation.Both, true, element + ": InsertA");
                            movetof.AddChild(new FunctionMenuListNode(main_a));
                            SoftKeyFunctionMenuItem main_b = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.MonitorExtMute, i, 0, AssignerFunctionLocation.Both, true, element + ": InsertB");
                            movetof.AddChild(new FunctionMenuListNode(main_b));
                            SoftKeyFunctionMenuItem alt_return = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.MonitorExtMute, i, 0, AssignerFunctionLocation.Both, true, element + ": AltReturn");
                            movetof.AddChild(new FunctionMenuListNode(alt_return));
                            SoftKeyFunctionMenuItem alt_input = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.MonitorExtMute, i, 0, AssignerFunctionLocation.Both, true, element + ": AltInput");
                            movetof.AddChild(new FunctionMenuListNode(alt_input));
                        }
                        _instance.AddChild(movetof);
                    }
                    // All studio monitor branches come after all main monitor branches under the
                    // same root.
                    foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.StudioMon))
                    {
                        var element = "Studio Monitor " + i;
                        var studiotf = SortCondition(element);
                        {
                            SoftKeyFunctionMenuItem Mute = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.StudioMon, i, 0, AssignerFunctionLocation.Both, true, element + ": Cut");
                            studiotf.AddChild(new FunctionMenuListNode(Mute));
                            SoftKeyFunctionMenuItem Dim = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.StudioMon, i, 0, AssignerFunctionLocation.Both, true, element + ": Dim");
                            studiotf.AddChild(new FunctionMenuListNode(Dim));
                            SoftKeyFunctionMenuItem Talkback = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.StudioMon, i, 0, AssignerFunctionLocation.Both, true, element + ": Talkback");
                            studiotf.AddChild(new FunctionMenuListNode(Talkback));
                            SoftKeyFunctionMenuItem Solo = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.StudioMon, i, 0, AssignerFunctionLocation.Both, true, element + ": Solo");
                            studiotf.AddChild(new FunctionMenuListNode(Solo));
                            // The Source sub-branch is added last, after the four state items.
                            studiotf.AddChild(ConnectDeployment(element, i));
                        }
                        _instance.AddChild(studiotf);
                    }
                }
            }
        }
        
    }
}
