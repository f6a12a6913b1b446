/*
 * Builds the Monitor Functions menu tree once per instance and hands it out through
 * MonitorFunctionsBranch. The property takes the instance lock and, while parentLog is null, calls
 * DeleteForm, which fills parentLog with one branch per main monitor and one per studio monitor.
 * SplitStub, BuildView and ListProcess each return a sub-branch of numbered selection items that
 * DeleteForm attaches; each item gets the monitor number as its fifth argument and the monitor
 * branch name in its eighth, so it carries the number and name of the monitor branch it is added
 * to.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using ViewModel.AssignerUIUtils;

namespace ViewModel {
    internal sealed class StoreConverterBookmarkConverter : ContextFactoryBookmarkConverter {
        public StoreConverterBookmarkConverter() {
        }
        public MenuListNode MonitorFunctionsBranch {
            get {
                // DeleteForm assigns parentLog before it adds the children, so holding the lock is
                // what stops another caller from receiving the tree while it is still half built.
                lock (userDataSet) {
                    if (parentLog == null)
                        DeleteForm();
                    return parentLog;
                }
            }
        }

        /// <summary>
        /// Builds one external input branch, Ext1 or Ext2 depending on containerDisposed, with an
        /// item that selects that Ext as the main monitor source followed by four sub-branches of
        /// six numbered selects.
        /// </summary>
        private MenuListNode SplitStub(string parentUri, int cancelAvailable, int containerDisposed) {
            var ext = PublishAssembly("Ext" + containerDisposed);
            var extSelect = new SoftKeyFunctionMenuItem(
                "Ext" + containerDisposed, "MonitorSectionMainMonitorSource.Ext" + containerDisposed,
                AssignerRegularity.MainMonitors, cancelAvailable, 0, AssignerFunctionLocation.Bank,
                true, parentUri, null, null
            );
            ext.AddChild(new FunctionMenuListNode(extSelect));
            // tens runs from 0 to 3, so start is 1, 7, 13 and 19 and end is start plus 5, giving
            // branches 1-6, 7-12, 13-18 and 19-24 and 24 items in all; changing the 4 or the 6
            // changes both the branch labels and the total count.
            for (var tens = 0; tens < 4; tens++) {
                var start = tens*6 + 1;
                var end = start + 5;
                var branch = PublishAssembly("Ext" + containerDisposed + ": " + start + "-" + end);
                for (var i = start; i <= end; i++) {
                    // The selection number is part of the function id, for example
                    // MonitorSectionExternal2Select.7 for Ext2 item 7, and the sixth argument
                    // stays 0.
                    var selItem = new SoftKeyFunctionMenuItem(
                        "Ext" + containerDisposed + ": " + i,
                        "MonitorSectionExternal" + containerDisposed + "Select." + i,
                        AssignerRegularity.MainMonitors, cancelAvailable, 0, AssignerFunctionLocation.Bank,
                        true, parentUri, null, null
                    );
                    branch.AddChild(new FunctionMenuListNode(selItem));
                }
                ext.AddChild(branch);
            }
            return ext;
        }

        /// <summary>
        /// Builds the Sum sub-branch for an Ext input with the same 1-24 grouping as SplitStub, but
        /// it numbers its items differently.
        /// </summary>
        private MenuListNode BuildView(string parentUri, int cancelAvailable, int containerDisposed) {
            var sums = PublishAssembly("Ext" + containerDisposed + " Sum");
            for (var tens = 0; tens < 4; tens++) {
                var start = tens*6 + 1;
                var end = start + 5;
                var branch = PublishAssembly("Sum: " + start + "-" + end);
                for (var i = start; i <= end; i++) {
                    // All 24 items share one function id, such as MonitorSectionExt1SumSelect, and
                    // the selection is carried by the sixth argument, i minus 1: Sum: 1 passes 0
                    // and Sum: 24 passes 23. The eighth argument appends the Ext name to the
                    // monitor branch name.
                    var selItem = new SoftKeyFunctionMenuItem(
                        "Sum: " + i,
                        "MonitorSectionExt" + containerDisposed + "SumSelect",
                        AssignerRegularity.MainMonitors, cancelAvailable, i - 1, AssignerFunctionLocation.Bank,
                        true, parentUri + " Ext" + containerDisposed, null, null
                    );
                    branch.AddChild(new FunctionMenuListNode(selItem));
                }
                sums.AddChild(branch);
            }
            return sums;
        }

        /// <summary>
        /// Builds the 24 studio monitor source selects in the same four groups of six, with the
        /// number in the function id as in SplitStub.
        /// </summary>
        private MenuListNode ListProcess(string parentUri, int cancelAvailable) {
            var source = PublishAssembly("Source");
            for (var tens = 0; tens < 4; tens++) {
                var start = tens*6 + 1;
                var end = start + 5;
                var branch = PublishAssembly("Source: " + start + "-" + end);
                for (var i = start; i <= end; i++) {
                    var selItem = new SoftKeyFunctionMenuItem(
                        "Source: " + i, "StudioMonitorMonitorSourceSelect." + i,
                        AssignerRegularity.StudioMonitors, cancelAvailable, 0, AssignerFunctionLocation.Bank,
                        true, parentUri, null, null
                    );
                    branch.AddChild(new FunctionMenuListNode(selItem));
                }
                source.AddChild(branch);
            }
            return source;
        }

        private void DeleteForm() {
            // This second null check makes the method do nothing when parentLog is already built,
            // so a repeat call neither replaces nor duplicates the tree.
            if (parentLog == null) {
                parentLog = PublishAssembly("Monitor Functions");
                // Each main monitor branch gets, in order, Cut, Dim, Ext1, Ext2, the Ext1 Sum
                // branch, Insert A, Insert B, Alt Return, Alt Input and the Ext1 Sum enable item,
                // and the two Sum entries are added only for the value equal to
                // MainMonitors.Min().
                foreach (var i in AssignerRegularity.MainMonitors.AllRegulars()) {
                    var name = "Main Monitor " + i;
                    var monitorModuleBranch = PublishAssembly(name);
                    var cutSwitch = new SoftKeyFunctionMenuItem(
                        "Cut", "MonitorSectionMainCutState",
                        AssignerRegularity.MainMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(cutSwitch));
                    var dimSwitch = new SoftKeyFunctionMenuItem(
                        "Dim", "MonitorSectionMainDimState",
                        AssignerRegularity.MainMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(dimSwitch));
                    monitorModuleBranch.AddChild(SplitStub(name, i, 1));
                    monitorModuleBranch.AddChild(SplitStub(name, i, 2));
                    if (i == AssignerRegularity.MainMonitors.Min())
                        monitorModuleBranch.AddChild(BuildView(name, i, 1));
                    var insertA = new SoftKeyFunctionMenuItem(
                        "Insert A", "MonitorSectionMainInsertA",
                        AssignerRegularity.MainMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(insertA));
                    var insertB = new SoftKeyFunctionMenuItem(
                        "Insert B", "MonitorSectionMainInsertB",
                        AssignerRegularity.MainMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(insertB));
                    var altStereoReturn = new SoftKeyFunctionMenuItem(
                        "Alt Return", "MonitorSectionAltStereoReturn",
                        AssignerRegularity.MainMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(altStereoReturn));
                    var altMonitorSelect = new SoftKeyFunctionMenuItem(
                        "Alt Input", "MonitorSectionAltMonitor",
                        AssignerRegularity.MainMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(altMonitorSelect));
                    if (i == AssignerRegularity.MainMonitors.Min()) {
                        // Unlike the other main monitor switches, this item passes 1 as its sixth
                        // argument.
                        var ext1SumEnable = new SoftKeyFunctionMenuItem(
                            "Ext1 Sum", "MonitorSectionExternalSumEnable",
                            AssignerRegularity.MainMonitors, i, 1, AssignerFunctionLocation.Bank,
                            true, name, null, null
                        );
                        monitorModuleBranch.AddChild(new FunctionMenuListNode(ext1SumEnable));
                    }
                    parentLog.AddChild(monitorModuleBranch);
                }
                // Studio monitors get Cut, Dim, Talkback and Solo switches and a Source branch
                // from ListProcess, with no Ext or Sum entries.
                foreach (var i in AssignerRegularity.StudioMonitors.AllRegulars()) {
                    var name = "Studio Monitor " + i;
                    var monitorModuleBranch = PublishAssembly(name);
                    var cutSwitch = new SoftKeyFunctionMenuItem(
                        "Cut", "StudioMonitorCutState",
                        AssignerRegularity.StudioMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(cutSwitch));
                    var dimSwitch = new SoftKeyFunctionMenuItem(
                        "Dim", "StudioMonitorDimState",
                        AssignerRegularity.StudioMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(dimSwitch));
                    var talkbackSwitch = new SoftKeyFunctionMenuItem(
                        "Talkback", "StudioMonitorTalkbackState",
                        AssignerRegularity.StudioMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(talkbackSwitch));
                    var soloSwitch = new SoftKeyFunctionMenuItem(
                        "Solo", "StudioMonitorSoloState",
                        AssignerRegularity.StudioMonitors, i, 0, AssignerFunctionLocation.Bank,
                        true, name, null, null
                    );
                    monitorModuleBranch.AddChild(new FunctionMenuListNode(soloSwitch));
                    monitorModuleBranch.AddChild(ListProcess(name, i));
                    parentLog.AddChild(monitorModuleBranch);
                }
            }
        }
        private readonly object userDataSet = new object();
        /// <summary>
        /// Null until the first read of MonitorFunctionsBranch, then holds the built tree for the
        /// life of the instance.
        /// </summary>
        private MenuListNode parentLog;
    }
}
