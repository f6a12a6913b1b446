/*
 * Builds, once per editor instance, a "Monitor Functions" menu with one branch per main-monitor
 * instance and one per studio-monitor instance. The MonitorFunctionsBranch getter runs Format
 * under a lock on first access and returns the cached node after that. Format fills each
 * main-monitor branch with cut, dim, insert and alternate items plus Ext1 and Ext2 branches from
 * GeneratePath, and only the lowest instance also gets the Ext1 Sum branch from DeleteForm and the
 * Ext1 Sum enable item. Each studio-monitor branch gets cut, dim, talkback, solo and a Source
 * branch from PowerCommand. All three helpers split channels 1 to 24 into four submenus of six.
 */
namespace ViewModel
{
    using System;

    using PRIRORA.UIFramework;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;

    using PRIRORA.UtilsLib;

    internal sealed class PluginDesignerDatabaseEditor : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Root of the monitor menu; Format sets it, and it is null until the first read of
        /// MonitorFunctionsBranch.
        /// </summary>
        private MenuListNode monitorRow = null;
        /// <summary>
        /// Lock object held for the whole lazy build.
        /// </summary>
        private readonly Object colorLength = new Object();

        public PluginDesignerDatabaseEditor()
            : base() { }

        /// <summary>
        /// Format assigns monitorRow before adding its children, so this lock keeps another thread
        /// from getting a half-built tree; a second caller waits until the build finishes and then
        /// sees the completed node.
        /// </summary>
        public MenuListNode MonitorFunctionsBranch
        {
            get
            {
                lock (colorLength)
                {
                    if (monitorRow == null)
                    {
                        Format();
                    }

                    return monitorRow;
                }
            }
        }

        /// <summary>
        /// Builds the "Ext&lt;extId&gt;" branch for one main monitor: a source-select item first,
        /// then four channel-select groups. outputId becomes the OutputID of every item, and
        /// regularTransport is the instance index passed to each SoftKeyFunctionMenuItem.
        /// </summary>
        private MenuListNode GeneratePath(string outputId, Int32 regularTransport, Int32 extId)
        {
            var root = IncreaseAssembly("Ext" + extId);

            {
                var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Ext" + extId, "MonitorSectionMainMonitorSource.Ext" + extId, AssignerRegularity.STUDIO_AND_MONITOR, regularTransport, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                root.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
            }

            // Ext channel select buttons.
            for (int it = 0; it < 4; ++it)
            {
                // Group it covers channels it*6+1 to it*6+6, e.g. it 2 gives 13 and 18, labelled
                // "Ext1: 13-18" for extId 1, and it 3 ends the range at 24.
                var lowerBoundTransport = it * 6 + 1;
                var upperBoundTransport = lowerBoundTransport + 6 - 1;
                var partitionCountDatabase = IncreaseAssembly("Ext" + extId + ": " + lowerBoundTransport + "-" + upperBoundTransport);

                for (int partitionTransport = lowerBoundTransport; partitionTransport <= upperBoundTransport; ++partitionTransport)
                {
                    // Each channel gets its own function name, e.g.
                    // "MonitorSectionExternal1Select.13" for extId 1 and channel 13.
                    var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Ext" + extId + ": " + partitionTransport, "MonitorSectionExternal" + extId + "Select." + partitionTransport, AssignerRegularity.STUDIO_AND_MONITOR, regularTransport, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                    partitionCountDatabase.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
                }

                root.AddChild(partitionCountDatabase);
            }

            return root;
        }

        /// <summary>
        /// Builds the "Ext&lt;extId&gt; Sum" branch: 24 items in four groups of six, all sharing
        /// one function name.
        /// </summary>
        private MenuListNode DeleteForm(string outputId, Int32 regularTransport, Int32 extId)
        {
            var root = IncreaseAssembly("Ext" + extId + " Sum");

            for (int it = 0; it < 4; ++it)
            {
                var lowerBoundTransport = it * 6 + 1;
                var upperBoundTransport = lowerBoundTransport + 6 - 1;
                var branch = IncreaseAssembly("Sum: " + lowerBoundTransport + "-" + upperBoundTransport);

                for (int transportIt = lowerBoundTransport; transportIt <= upperBoundTransport; ++transportIt)
                {
                    // The function name has no channel suffix, so the items differ in the fifth
                    // argument, the zero-based channel ("Sum: 1" passes 0 and "Sum: 24" passes
                    // 23); OutputID appends " Ext" + extId, e.g. "Main Monitor 1 Ext1" for
                    // outputId "Main Monitor 1".
                    var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Sum: " + transportIt, "MonitorSectionExt" + extId + "SumSelect", AssignerRegularity.STUDIO_AND_MONITOR, regularTransport, transportIt - 1, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId + " Ext" + extId };
                    branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
                }

                root.AddChild(branch);
            }

            return root;
        }

        /// <summary>
        /// Builds the "Source" branch for one studio monitor, with the same four groups of six
        /// channels as GeneratePath but using AssignerRegularity.STUDIO.
        /// </summary>
        private MenuListNode PowerCommand(string outputId, Int32 regularTransport)
        {
            var root = IncreaseAssembly("Source");

            for (int it = 0; it < 4; ++it)
            {
                var lowerBoundTransport = it * 6 + 1;
                var upperBoundTransport = lowerBoundTransport + 6 - 1;
                var branch = IncreaseAssembly("Source: " + lowerBoundTransport + "-" + upperBoundTransport);

                for (int transportIt = lowerBoundTransport; transportIt <= upperBoundTransport; ++transportIt)
                {
                    // The channel is appended to the function name, e.g.
                    // "StudioMonitorMonitorSourceSelect.7" for channel 7.
                    var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Source: " + transportIt, "StudioMonitorMonitorSourceSelect." + transportIt, AssignerRegularity.STUDIO, regularTransport, 0, AssignerFunctionLocation.Tools)  { PowerFeature = true, OutputID = outputId };
                    branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
                }

                root.AddChild(branch);
            }

            return root;
        }

        /// <summary>
        /// Called from the MonitorFunctionsBranch getter inside its lock; the null check stops a
        /// rebuild if Format is reached again after monitorRow has been set.
        /// </summary>
        private void Format()
        {
            if (monitorRow == null)
            {
                monitorRow = IncreaseAssembly("Monitor Functions");

                // Main Monitor.
                {
                    var regulars = AssignerRegularityHelper.AllRegulars(AssignerRegularity.STUDIO_AND_MONITOR);
                    foreach (var it in regulars)
                    {
                        // The branch label is also the OutputID of every item in this branch.
                        var outputId = "Main Monitor " + it;
                        var branch = IncreaseAssembly(outputId);

                        var softKeyFunctionMenuItem1 = new SoftKeyFunctionMenuItem("Cut", "MonitorSectionMainCutState", AssignerRegularity.STUDIO_AND_MONITOR, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem1));


                        var softKeyFunctionMenuItem2 = new SoftKeyFunctionMenuItem("Dim", "MonitorSectionMainDimState", AssignerRegularity.STUDIO_AND_MONITOR, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem2));

                        // Each main monitor gets both the Ext1 and Ext2 branches, in that order,
                        // between Dim and the Insert items.
                        branch.AddChild(GeneratePath(outputId, it, 1));
                        branch.AddChild(GeneratePath(outputId, it, 2));
                        // Only the instance equal to AssignerRegularityHelper.Min for
                        // STUDIO_AND_MONITOR gets the Ext1 Sum branch, and the other instances
                        // skip it.
                        if (it == AssignerRegularityHelper.Min(AssignerRegularity.STUDIO_AND_MONITOR))
                        {
                            branch.AddChild(DeleteForm(outputId, it, 1));
                        }

                        var softKeyFunctionMenuItem3 = new SoftKeyFunctionMenuItem("Insert A", "MonitorSectionMainInsertA", AssignerRegularity.STUDIO_AND_MONITOR, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem3));


                        var softKeyFunctionMenuItem4 = new SoftKeyFunctionMenuItem("Insert B", "MonitorSectionMainInsertB", AssignerRegularity.STUDIO_AND_MONITOR, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem4));

                        var softKeyFunctionMenuItem5 = new SoftKeyFunctionMenuItem("Alt Return", "MonitorSectionAltStereoReturn", AssignerRegularity.STUDIO_AND_MONITOR, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem5));


                        var softKeyFunctionMenuItem6 = new SoftKeyFunctionMenuItem("Alt Input", "MonitorSectionAltMonitor", AssignerRegularity.STUDIO_AND_MONITOR, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem6));

                        if (it == AssignerRegularityHelper.Min(AssignerRegularity.STUDIO_AND_MONITOR))
                        {
                            // This item is also limited to the lowest instance, and unlike the
                            // other items in this branch it passes 1 rather than 0 as the fifth
                            // argument.
                            var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Ext1 Sum", "MonitorSectionExternalSumEnable", AssignerRegularity.STUDIO_AND_MONITOR, it, 1, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                            branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
                        }

                        monitorRow.AddChild(branch);
                    }
                }

                // Studio Monitor.
                {
                    // Studio monitors use AssignerRegularity.STUDIO, so their instances come from
                    // a different set than the main monitors above.
                    var regulars = AssignerRegularityHelper.AllRegulars(AssignerRegularity.STUDIO);
                    foreach (var it in regulars)
                    {
                        var outputId = "Studio Monitor " + it;
                        var branch = IncreaseAssembly(outputId);

                        var softKeyFunctionMenuItem1 = new SoftKeyFunctionMenuItem("Cut", "StudioMonitorCutState", AssignerRegularity.STUDIO, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem1));


                        var softKeyFunctionMenuItem2 = new SoftKeyFunctionMenuItem("Dim", "StudioMonitorDimState", AssignerRegularity.STUDIO, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem2));


                        var softKeyFunctionMenuItem3 = new SoftKeyFunctionMenuItem("Talkback", "StudioMonitorTalkbackState", AssignerRegularity.STUDIO, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem3));


                        var softKeyFunctionMenuItem4 = new SoftKeyFunctionMenuItem("Solo", "StudioMonitorSoloState", AssignerRegularity.STUDIO, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = true, OutputID = outputId };
                        branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem4));

                        // The Source branch is added last, after the four state items.
                        branch.AddChild(PowerCommand(outputId, it));

                        monitorRow.AddChild(branch);
                    }
                }
            }
        } 
    }
}
