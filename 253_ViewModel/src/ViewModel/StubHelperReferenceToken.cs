/*
 * Builds the "Monitor Functions" menu tree, with one branch per control-room main monitor and one
 * per studio monitor, each holding cut, dim and source-selection soft-key items.
 * MonitorFunctionsBranch builds the tree lazily under a lock through DisconnectStore and then
 * keeps returning the cached node. DisconnectStore fills each monitor branch by calling
 * CheckTreeNode for the two external inputs, UnregisterXmlFile for the external summing selector
 * and RebuildTemplate for the studio sources. Those three helpers share one layout: 24 numbered
 * entries split into four sub-branches of six.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal sealed class StubHelperReferenceToken : ConditionEditorReferenceToken
    {
        private readonly object idCollection = new object();

        public StubHelperReferenceToken()
        {
        }

        private MenuListNode addressInitialized;

        /// <summary>
        /// The lock makes concurrent first reads build the tree only once. The null check inside
        /// DisconnectStore is then a second guard rather than the only one.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                // lock the object resource
                lock (idCollection)
                {
                    if (null == addressInitialized)
                        DisconnectStore();
                    // and return
                    return addressInitialized;
                }
            }
        }
        /// <summary>
        /// Builds the branch for external input previousLine (1 or 2 as DisconnectStore calls it)
        /// on main monitor childWrapper. It holds one item that selects that input as the monitor
        /// source, followed by the input's 24 selectable sources, and every item receives
        /// outputCollection as its last constructor argument.
        /// </summary>
        private MenuListNode CheckTreeNode(string outputCollection, int childWrapper, int previousLine)
        {
            var node = SaveIcon("Ext" + previousLine);
            node.AddChild(
                new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Ext" + previousLine,
                    string.Format("MonitorSectionMainMonitorSource.Ext{0}", previousLine),
                    AssignerRegularity.ControlRegulars, childWrapper, 0,
                    AssignerFunctionLocation.OpenParamControl, true, outputCollection)));
            for (int count = 0; count < 4; count++)
            {
                // Each pass covers six consecutive sources, so count 0 gives 1-6 and count 3 gives
                // 19-24. For count 2 with previousLine 1, the sub-branch is "Ext1: 13-18" and its
                // first item sends MonitorSectionExternal1Select.13.
                var first = (count*6) + 1;
                var restore = first + 5;
                var setOffset = SaveIcon(string.Format("Ext{0}: {1}-{2}", previousLine, first, restore));
                for (int source = first; source <= restore; source++)
                    setOffset.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        string.Format("Ext{0}: {1}", previousLine, source),
                        string.Format("MonitorSectionExternal{0}Select.{1}", previousLine, source),
                        AssignerRegularity.ControlRegulars, childWrapper, 0, AssignerFunctionLocation.OpenParamControl,
                        true, outputCollection)));
                node.AddChild(setOffset);
            }
            return node;
        }

        /// <summary>
        /// Builds the summing selector for external input previousLine. Unlike CheckTreeNode, every
        /// item sends the same command and carries the source as a zero-based index in the fifth
        /// constructor argument, so Sum: 1 passes 0 and Sum: 24 passes 23.
        /// </summary>
        private MenuListNode UnregisterXmlFile(string outputCollection, int childWrapper, int previousLine)
        {
            var node = SaveIcon("Ext" + previousLine + " Sum");
            for (int count = 0; count < 4; count++)
            {
                var first = (count * 6) + 1;
                var restore = first + 5;
                // The labels carry no Ext number, so each item's context string gets " Ext" plus
                // previousLine appended, giving for example Main Monitor 1 Ext1.
                var setOffset = SaveIcon(string.Format("Sum: {0}-{1}", first, restore));
                for (int source = first; source <= restore; source++)
                    setOffset.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Sum: " + source,
                        string.Format("MonitorSectionExt{0}SumSelect", previousLine),
                        AssignerRegularity.ControlRegulars, childWrapper, source - 1,
                        AssignerFunctionLocation.OpenParamControl, true, outputCollection + " Ext" + previousLine)));
                node.AddChild(setOffset);
            }
            return node;
        }

        /// <summary>
        /// Builds the 24-entry source selector for studio monitor childWrapper, using the same
        /// six-per-group split, studio regulars and StudioMonitorMonitorSourceSelect.N commands.
        /// </summary>
        private MenuListNode RebuildTemplate(string outputCollection, int childWrapper)
        {
            var node = SaveIcon("Source");
            for (int count = 0; count < 4; count++)
            {
                var first = (count * 6) + 1;
                var restore = first + 5;
                var setOffset = SaveIcon(string.Format("Source: {0}-{1}", first, restore));
                for (int source = first; source <= restore; source++)
                    setOffset.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "Source: " + source,
                        "StudioMonitorMonitorSourceSelect." + source,
                        AssignerRegularity.StudioRegulars, childWrapper, 0,
                        AssignerFunctionLocation.OpenParamControl, true, outputCollection)));
                node.AddChild(setOffset);
            }
            return node;
        }

        /// <summary>
        /// Does nothing once the tree exists. Otherwise it creates the root and appends one branch
        /// per control regular, then one per studio regular, so main monitors always come before
        /// studio monitors.
        /// </summary>
        private void DisconnectStore()
        {
            if (null == addressInitialized)
            {
                addressInitialized = SaveIcon("Monitor Functions");
                foreach (var i in AssignerRegularity.ControlRegulars.AllRegulars())
                {
                    // The branch title also serves as the context string on each item, tying every
                    // entry to this monitor number.
                    var regularityName = "Main Monitor " + i;
                    var node = SaveIcon(regularityName);
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Cut",
                        "MonitorSectionMainCutState", AssignerRegularity.ControlRegulars, i, 0,
                        AssignerFunctionLocation.OpenParamControl, true, regularityName)));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Dim",
                        "MonitorSectionMainDimState", AssignerRegularity.ControlRegulars,
                        i, 0, AssignerFunctionLocation.OpenParamControl, true,
                        regularityName)));
                    node.AddChild(CheckTreeNode(regularityName, i, 1));
                    node.AddChild(CheckTreeNode(regularityName, i, 2));
                    // Only the main monitor that equals ControlRegulars.Min() gets the Ext1
                    // summing selector, and only for external input 1.
                    if (i == AssignerRegularity.ControlRegulars.Min())
                        node.AddChild(UnregisterXmlFile(regularityName, i, 1));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Insert A",
                        "MonitorSectionMainInsertA", AssignerRegularity.ControlRegulars, i, 0,
                        AssignerFunctionLocation.OpenParamControl, true,
                        regularityName)));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Insert B",
                        "MonitorSectionMainInsertB", AssignerRegularity.ControlRegulars, i, 0,
                        AssignerFunctionLocation.OpenParamControl, true,
                        regularityName)));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt Return",
                        "MonitorSectionAltStereoReturn", AssignerRegularity.ControlRegulars, i, 0,
                        AssignerFunctionLocation.OpenParamControl, true, regularityName)));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Alt Input",
                        "MonitorSectionAltMonitor", AssignerRegularity.ControlRegulars, i, 0,
                        AssignerFunctionLocation.OpenParamControl, true,
                        regularityName)));
                    // The same restriction applies here. This enable item, which carries 1 in its
                    // fifth argument, is appended last and only on that one main monitor.
                    if (i == AssignerRegularity.ControlRegulars.Min())
                        node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                            "Ext1 Sum", "MonitorSectionExternalSumEnable",
                            AssignerRegularity.ControlRegulars, i, 1, AssignerFunctionLocation.OpenParamControl,
                            true, regularityName)));
                    addressInitialized.AddChild(node);
                }

                // Studio branches get cut, dim, talkback and solo items plus a source selector,
                // but no external inputs or inserts.
                foreach (var i in AssignerRegularity.StudioRegulars.AllRegulars())
                {
                    var regularityName = "Studio Monitor " + i;
                    var node = SaveIcon(regularityName);
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Cut",
                        "StudioMonitorCutState", AssignerRegularity.StudioRegulars, i,
                        0, AssignerFunctionLocation.OpenParamControl, true,
                        regularityName)));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Dim",
                        "StudioMonitorDimState", AssignerRegularity.StudioRegulars, i,
                        0,
                        AssignerFunctionLocation.OpenParamControl,
                        true, regularityName)));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Talkback",
                        "StudioMonitorTalkbackState", AssignerRegularity.StudioRegulars, i,
                        0, AssignerFunctionLocation.OpenParamControl,
                        true, regularityName)));
                    node.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Solo",
                        "StudioMonitorSoloState", AssignerRegularity.StudioRegulars, i, 0,
                        AssignerFunctionLocation.OpenParamControl, true,
                        regularityName)));
                    node.AddChild(RebuildTemplate(regularityName, i));
                    addressInitialized.AddChild(node);
                }
            }
        }
    }
}
