/*
 * Builds the "Monitor Functions" tree of monitor soft-key items once per instance and hands it out
 * through a locked, lazily filled property. The first read of MonitorFunctionsBranch calls
 * AddActivity, which adds one branch per main monitor number and then one per studio monitor
 * number. Each main monitor gets Cut, Dim, two external-source branches, insert and alternate
 * items, and, for the lowest number only, an Ext1 sum branch and enable item. Each studio monitor
 * gets Cut, Dim, Talkback, Solo and a source branch. The three helpers each split 24 numbered
 * choices into four groups of six.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class StubCollectionConditionSet : FunctionCollectionConditionSet
    {
        /// <summary>
        /// Root of the tree. It is null until the first read of MonitorFunctionsBranch, then set
        /// once and kept.
        /// </summary>
        MenuListNode partitionListItem;
        /// <summary>
        /// Private lock target guarding the lazy build of partitionListItem.
        /// </summary>
        readonly object childWindow = new object();

        public StubCollectionConditionSet()
        {

        }

        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                // The null check and the build run under the lock, so concurrent first reads build
                // one tree and no reader gets it half-filled.
                lock (this.childWindow)
                {
                    if (this.partitionListItem == null)
                    {
                        this.AddActivity();
                    }
                    return this.partitionListItem;
                }
            }
        }

        /// <summary>
        /// Builds the "Ext{n}" branch for one main monitor. typeName is the monitor label,
        /// numericLabel its number, and layoutPriority is the n used in every Ext label and
        /// function name. The branch holds one main-source item first, then four range branches of
        /// six numbered source items each.
        /// </summary>
        MenuListNode SaveXmlFile(string typeName, int numericLabel, int layoutPriority)
        {
            MenuListNode _extBranch = FunctionCollectionConditionSet.AttachStub("Ext" + layoutPriority);

            // The function name is MonitorSectionMainMonitorSource.Ext{n}. For typeName "Main
            // Monitor 1" and n 2, the last argument is "Main Monitor 1: Ext2".
            SoftKeyFunctionMenuItem _mm5Item = new SoftKeyFunctionMenuItem(
                "External " + layoutPriority,
                "MonitorSectionMainMonitorSource.Ext" + layoutPriority, AssignerRegularity.MonitorRouting,
                numericLabel, 0, AssignerFunctionLocation.FunctionsDisplay, true,
                null, null, typeName + ": Ext" + layoutPriority);
            _extBranch.AddChild(new FunctionMenuListNode(_mm5Item));

            // Four groups of six give choices 1 to 24: _source 0 yields 1-6, 1 yields 7-12, 2
            // yields 13-18 and 3 yields 19-24. The end is start plus 5 because the inner loop
            // includes it.
            for (int _source = 0; _source < 4; _source++)
            {
                int _startRange = _source * 6 + 1;
                int _endRange = _startRange + 5;

                MenuListNode _rangeBranch =
                    FunctionCollectionConditionSet.AttachStub("Ext" + layoutPriority + ": " + _startRange + "-"
                    +
                    _endRange);
                for (int _extRange = _startRange; _extRange <= _endRange; _extRange++)
                {
                    // The choice number goes into the function name,
                    // MonitorSectionExternal{n}Select.{k}, while the fifth argument stays 0. For n
                    // 1 and k 8, the label is "Ext1: 8" and the last argument is "Main Monitor 1:
                    // Ext1-8".
                    SoftKeyFunctionMenuItem _extSource = new SoftKeyFunctionMenuItem(
                        "Ext" + layoutPriority + ": "
                        +
                        _extRange, "MonitorSectionExternal" + layoutPriority + "Select." + _extRange,
                        AssignerRegularity.MonitorRouting, numericLabel, 0, AssignerFunctionLocation.FunctionsDisplay, true,
                        null, null, typeName + ": Ext" + layoutPriority + "-" + _extRange);
                    _rangeBranch.AddChild(new FunctionMenuListNode(_extSource));
                }

                _extBranch.AddChild(_rangeBranch);
            }

            return _extBranch;
        }



        /// <summary>
        /// Builds the "Ext{n} Sum" branch: four range branches, Sum: 1-6 up to Sum: 19-24, of six
        /// items each. All 24 items share the single function name MonitorSectionExt{n}SumSelect.
        /// </summary>
        MenuListNode GenerateImage(string typeName, int numericLabel, int layoutPriority)
        {
            MenuListNode _extSumBranch =
                FunctionCollectionConditionSet.AttachStub("Ext" + layoutPriority + " Sum");

            for (int _source = 0; _source < 4; _source++)
            {
                int _startRange = _source * 6 + 1;
                int _endRange = _startRange + 5;

                MenuListNode _sumRangeBranch =
                    FunctionCollectionConditionSet.AttachStub("Sum: " + _startRange + "-" + _endRange);
                for (int _extSumRange = _startRange; _extSumRange <= _endRange; _extSumRange++)
                {
                    // Unlike SaveXmlFile, the choice goes into the fifth argument as a zero-based
                    // value, _extSumRange - 1. "Sum: 1" passes 0 and "Sum: 24" passes 23.
                    SoftKeyFunctionMenuItem _extSumSource = new SoftKeyFunctionMenuItem(
                        "Sum: " + _extSumRange, "MonitorSectionExt" + layoutPriority
                        +
                        "SumSelect", AssignerRegularity.MonitorRouting, numericLabel, _extSumRange - 1,
                        AssignerFunctionLocation.FunctionsDisplay, true, null, null, typeName + ": Ext" + layoutPriority + " Sum-" + _extSumRange);
                    _sumRangeBranch.AddChild(new FunctionMenuListNode(_extSumSource));
                }

                _extSumBranch.AddChild(_sumRangeBranch);
            }

            return _extSumBranch;
        }

        /// <summary>
        /// Builds a studio monitor's "Source" branch with the same four ranges of six, using
        /// function names StudioMonitorMonitorSourceSelect.{k} and the StudioMonitorSource
        /// regularity.
        /// </summary>
        MenuListNode DeletePartition(string typeName, int numericLabel)
        {
            MenuListNode _source = FunctionCollectionConditionSet.AttachStub("Source");

            for (int _dapStage = 0; _dapStage < 4; _dapStage++)
            {
                int _startRange = _dapStage * 6 + 1;
                int _endRange = _startRange + 5;

                MenuListNode _sourceRange =
                    FunctionCollectionConditionSet.AttachStub("Source: " + _startRange + "-" + _endRange);
                for (int _dapSource = _startRange; _dapSource <= _endRange; _dapSource++)
                {
                    // typeName goes into the eighth argument with the last two left null. This is
                    // the same slot the Cut and Dim items use, while the Ext and Sum items put
                    // their label in the tenth.
                    SoftKeyFunctionMenuItem _monStudSource =
                        new SoftKeyFunctionMenuItem(
                            "Source: " + _dapSource, "StudioMonitorMonitorSourceSelect." + _dapSource,
                            AssignerRegularity.StudioMonitorSource, numericLabel, 0, AssignerFunctionLocation.FunctionsDisplay,
                            true, typeName, null, null);
                    _sourceRange.AddChild(new FunctionMenuListNode(_monStudSource));
                }

                _source.AddChild(_sourceRange);
            }

            return _source;
        }

        /// <summary>
        /// Fills partitionListItem and expects to run under the lock taken in
        /// MonitorFunctionsBranch. Main monitors are added before studio monitors, and each group
        /// follows the order in which AllRegulars yields the numbers.
        /// </summary>
        void AddActivity()
        {
            // The repeated null check means a second call leaves an existing tree untouched
            // instead of rebuilding it.
            if (this.partitionListItem == null)
            {
                this.partitionListItem = FunctionCollectionConditionSet.AttachStub("Monitor Functions");

                //Main Monitor
                foreach (int i in AssignerRegularityHelper.AllRegulars (AssignerRegularity.MonitorRouting))
                {
                    // The label, such as "Main Monitor 2", names the branch and is passed into
                    // every item and helper below, so each one's strings carry the monitor.
                    string _mon = "Main Monitor " + i;
                    MenuListNode _monBranch = FunctionCollectionConditionSet.AttachStub(_mon);

                    // Cut and Dim use the shorter constructor whose last argument is the monitor
                    // label. Every item in this loop passes i as the fourth argument and
                    // FunctionsDisplay as the location.
                    SoftKeyFunctionMenuItem _monitorCut = new SoftKeyFunctionMenuItem("Cut",
                                                                                      "MonitorSectionMainCutState",
                                                                                      AssignerRegularity.MonitorRouting,
                                                                                      i, 0,
                                                                                      AssignerFunctionLocation.FunctionsDisplay,
                                                                                      true,
                                                                                      _mon);
                    _monBranch.AddChild(new FunctionMenuListNode(_monitorCut));

                    SoftKeyFunctionMenuItem monitorDim = new SoftKeyFunctionMenuItem("Dim",
                                                                                     "MonitorSectionMainDimState",
                                                                                     AssignerRegularity.MonitorRouting, i, 0,
                                                                                     AssignerFunctionLocation.FunctionsDisplay,
                                                                                     true, _mon);
                    _monBranch.AddChild(new FunctionMenuListNode(monitorDim));

                    // Each monitor gets two external branches, Ext1 then Ext2, in that order.
                    _monBranch.AddChild(this.SaveXmlFile(_mon, i, 1));
                    _monBranch.AddChild(this.SaveXmlFile(_mon, i, 2));

                    // Only the lowest monitor-routing number gets the Ext1 Sum branch. With
                    // monitors 1 to 3, only Main Monitor 1 has it.
                    if (i == AssignerRegularityHelper.Min(AssignerRegularity.MonitorRouting))
                    {
                        _monBranch.AddChild(this.GenerateImage(_mon, i, 1));
                    }

                    // The insert and alternate items put the monitor label plus a suffix, such as
                    // "Main Monitor 1: InsertA", in the tenth argument instead of the eighth.
                    SoftKeyFunctionMenuItem _mainInsertA =
                        new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA",
                                                    AssignerRegularity.MonitorRouting, i, 0,
                                                    AssignerFunctionLocation.FunctionsDisplay, true, null,
                                                    null, _mon + ": InsertA");
                    _monBranch.AddChild(new FunctionMenuListNode(_mainInsertA));

                    SoftKeyFunctionMenuItem _mainInsertB =
                        new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB",
                                                    AssignerRegularity.MonitorRouting, i, 0,
                                                    AssignerFunctionLocation.FunctionsDisplay, true, null,
                                                    null, _mon + ": InsertB");
                    _monBranch.AddChild(new FunctionMenuListNode(_mainInsertB));

                    SoftKeyFunctionMenuItem _mainAltReturn =
                        new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn",
                                                    AssignerRegularity.MonitorRouting, i, 0,
                                                    AssignerFunctionLocation.FunctionsDisplay, true, null,
                                                    null, _mon + ": AltReturn");
                    _monBranch.AddChild(new FunctionMenuListNode(_mainAltReturn));

                    SoftKeyFunctionMenuItem _mainAltInput =
                        new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor",
                                                    AssignerRegularity.MonitorRouting, i, 0,
                                                    AssignerFunctionLocation.FunctionsDisplay, true, null,
                                                    null, _mon + ": AltInput");
                    _monBranch.AddChild(new FunctionMenuListNode(_mainAltInput));

                    // Same lowest-number test as above. This enable item sits beside the Sum
                    // branch and passes 1 as its fifth argument, where the other items pass 0.
                    if (i == AssignerRegularityHelper.Min(AssignerRegularity.MonitorRouting))
                    {
                        SoftKeyFunctionMenuItem _extSum = new SoftKeyFunctionMenuItem("Ext1 Sum",
                            "MonitorSectionExternalSumEnable",
                            AssignerRegularity.MonitorRouting, i, 1, AssignerFunctionLocation.FunctionsDisplay, true, null,
                            null, _mon + ": Ext1Sum");

                        _monBranch.AddChild(new FunctionMenuListNode(_extSum));
                    }

                    // Each finished monitor branch is appended to the root, so the root's children
                    // follow the loop order.
                    this.partitionListItem.AddChild(_monBranch);
                }

                //Studio Monitor
                foreach (int i in AssignerRegularityHelper.AllRegulars (AssignerRegularity.StudioMonitorSource))
                {
                    // Studio monitor numbers come from the StudioMonitorSource range, separate
                    // from the main monitor range, so the two counts can differ.
                    string monitorNumberString = "Studio Monitor " + i;
                    MenuListNode monitorNumberGroup = FunctionCollectionConditionSet.AttachStub(monitorNumberString);

                    // Cut, Dim, Talkback and Solo all use the short constructor with the studio
                    // monitor label last.
                    SoftKeyFunctionMenuItem _monStudCut = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState",
                                                                                      AssignerRegularity.
                                                                                          StudioMonitorSource,
                                                                                      i, 0,
                                                                                      AssignerFunctionLocation.FunctionsDisplay,
                                                                                      true,
                                                                                      monitorNumberString);
                    monitorNumberGroup.AddChild(new FunctionMenuListNode(_monStudCut));

                    SoftKeyFunctionMenuItem _monStudDim =
                        new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState",
                                                    AssignerRegularity.StudioMonitorSource, i, 0,
                                                    AssignerFunctionLocation.FunctionsDisplay, true, monitorNumberString);
                    monitorNumberGroup.AddChild(new FunctionMenuListNode(_monStudDim));

                    SoftKeyFunctionMenuItem _monStudTb =
                        new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState",
                                                    AssignerRegularity.StudioMonitorSource, i, 0,
                                                    AssignerFunctionLocation.FunctionsDisplay, true, monitorNumberString);
                    monitorNumberGroup.AddChild(new FunctionMenuListNode(_monStudTb));

                    SoftKeyFunctionMenuItem monitorSolo = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState",
                                                                                      AssignerRegularity.
                                                                                          StudioMonitorSource,
                                                                                      i, 0,
                                                                                      AssignerFunctionLocation.FunctionsDisplay,
                                                                                      true,
                                                                                      monitorNumberString);
                    monitorNumberGroup.AddChild(new FunctionMenuListNode(monitorSolo));

                    // The source branch is added last, after the four state items.
                    monitorNumberGroup.AddChild(this.DeletePartition(monitorNumberString, i));

                    this.partitionListItem.AddChild(monitorNumberGroup);
                }
            }
        }
    }
}
