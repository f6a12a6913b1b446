/*
 * Builds the "Monitor Functions" soft-key menu tree for main and studio monitors once, when it is
 * first asked for, and returns it through MonitorFunctionsBranch. The getter takes a lock, calls
 * RebuildNetwork while the root is still null, and returns the stored root from then on.
 * RebuildNetwork makes one branch for each main-monitor number and one for each studio-monitor
 * number. It fills each branch with toggle items and with source-selection subtrees built by
 * NavigateAssistant, SaveComponent and SortPage. All three helpers share one layout: 24 numbered
 * entries split into four sub-branches of six.
 */
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace ViewModel
{
  sealed class CommandTreeLineContext : ConditionServiceLineContext
  {
    /// <summary>
    /// Root of the tree. It is null until the first read of MonitorFunctionsBranch, and
    /// RebuildNetwork then sets it.
    /// </summary>
    MenuListNode rootData;
    /// <summary>
    /// Lock target that keeps the null test and the tree build together as one step across threads.
    /// </summary>
    readonly object valuesList = new object();
        
    public CommandTreeLineContext()
    {
    }

    public MenuListNode MonitorFunctionsBranch
    {
        get
        {
            // A caller that arrives while another thread is building waits here, then receives the
            // finished root instead of starting a second build.
            lock (valuesList)
            {
                if (rootData == null)
                {
                    RebuildNetwork();
                }

                return this.rootData;
            }
        }
    }

    /// <summary>
    /// Builds the "Ext{rootLog}" branch. Its first child is a single "External n" item, followed by
    /// four sub-branches of six numbered entries each. The monitor number firstAddress goes into
    /// every item, and captionID forms the prefix of each item's last argument.
    /// </summary>
    MenuListNode NavigateAssistant(string captionID, int firstAddress, int rootLog)
    {
        var extHandle = RegisterTextFile("Ext" + rootLog);
        var extItem = new SoftKeyFunctionMenuItem(
                "External " + rootLog,
                $"MonitorSectionMainMonitorSource.Ext{rootLog}",
                AssignerRegularity.Regular,
                firstAddress,
                0,
                AssignerFunctionLocation.MonitorSource,
                true,
                null,
                null,
                captionID + ": Ext" + rootLog);
        extHandle.AddChild(new FunctionMenuListNode(extItem));

        // Each pass i covers entries start to end, six at a time: i=0 gives 1-6, i=1 gives 7-12,
        // i=2 gives 13-18 and i=3 gives 19-24, which makes 24 entries in all.
        for (int i = 0; i < 4; i++)
	    {
            int start = i * 6 + 1;
            int end = start + 5;
		    var extSubHandle = RegisterTextFile($"Ext{rootLog}: {start}-{end}");

            for (int j = start; j <= end; j++)
            {
                // The entry number is built into the function id. For example, captionID "Main
                // Monitor 1", rootLog 2 and j=7 give the caption "Ext2: 7", the id
                // "MonitorSectionExternal2Select.7" and the last argument "Main Monitor 1:
                // Ext2-7".
                var extSubhandleEntry = new SoftKeyFunctionMenuItem(
                "Ext" + rootLog + ": " + j,
                $"MonitorSectionExternal{rootLog}Select.{j}",
                AssignerRegularity.Regular,
                firstAddress,
                0,
                AssignerFunctionLocation.MonitorSource,
                true,
                null,
                null,
                captionID + ": Ext" + rootLog + "-" + j);

                extSubHandle.AddChild(new FunctionMenuListNode(extSubhandleEntry));
            }
            extHandle.AddChild(extSubHandle);
        }		
        return extHandle;
    }

    /// <summary>
    /// Builds the "Ext{rootLog} Sum" branch with the same four-by-six grouping. Its sub-branch
    /// captions ("Sum: 1-6" and so on) do not include rootLog.
    /// </summary>
    MenuListNode SaveComponent(string captionID, int firstAddress, int rootLog)
    {
        var sumHandle = RegisterTextFile("Ext" + rootLog + " Sum");
        
        for (int i = 0; i < 4; i++)
	    {
            int start = i * 6 + 1;
            int end = start + 5;
		    var sumSubHandle = RegisterTextFile($"Sum: {start}-{end}");

            for (int j = start; j <= end; j++)
            {
                // Here every entry shares one function id, and the selection is carried as j - 1
                // in the fifth argument: j=1 passes 0 and j=24 passes 23.
                var sumSubhandleEntry = new SoftKeyFunctionMenuItem(
                    "Sum: " + j,
                    $"MonitorSectionExt{rootLog}SumSelect",
                    AssignerRegularity.Regular,
                    firstAddress,
                    j - 1,
                    AssignerFunctionLocation.MonitorSource,
                    true,
                    null,
                    null,
                    captionID + ": Ext" + rootLog + " Sum-" + j);
                sumSubHandle.AddChild(new FunctionMenuListNode(sumSubhandleEntry));
            }
            sumHandle.AddChild(sumSubHandle);
        }
        return sumHandle;
    }

    /// <summary>
    /// Builds a studio monitor's "Source" branch with the same four-by-six grouping. Entries use
    /// Regular2, carry j in the function id and pass captionID in the eighth argument, leaving the
    /// last one null.
    /// </summary>
    MenuListNode SortPage(string captionID, int firstAddress)
    {
        var thisHandle = RegisterTextFile("Source");

        for (int i = 0; i < 4; i++)
	    {
            int start = i * 6 + 1;
            int end = start + 5;
		    var subHandle = RegisterTextFile($"Source: {start}-{end}");

            for (int j = start; j <= end; j++)
            {
                var subhandleEntry = new SoftKeyFunctionMenuItem(
                    "Source: " + j,
                    $"StudioMonitorMonitorSourceSelect.{j}",
                    AssignerRegularity.Regular2,
                    firstAddress,
                    0,
                    AssignerFunctionLocation.MonitorSource,
                    true,
                    captionID,
                    null,
                    null);

                subHandle.AddChild(new FunctionMenuListNode(subhandleEntry));
            }
        thisHandle.AddChild(subHandle);
        }
        return thisHandle;
    }

    /// <summary>
    /// Fills rootData in two passes, first the main monitors and then the studio monitors, so every
    /// main-monitor branch comes before any studio branch.
    /// </summary>
    void RebuildNetwork()
    {
        // Repeats the getter's null test, so a second call leaves an existing tree unchanged.
        if (rootData == null)
        {
            rootData = RegisterTextFile("Monitor Functions");

            // One branch is built for each number that AllRegulars yields for Regular. That number
            // is used both in the caption and as the fourth item argument.
            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Regular))
		    {
                // The title is reused. Cut and Dim pass it bare in the eighth argument, while the
                // later items pass it with a suffix in the last argument.
                string diskText = "Main Monitor " + i;
                var mainMonitorHandle = RegisterTextFile(diskText);
                // Cut
                SoftKeyFunctionMenuItem mainMonitorCut = new SoftKeyFunctionMenuItem(
                         "Cut",
                         "MonitorSectionMainCutState",
                         AssignerRegularity.Regular,
                         i,
                         0,
                         AssignerFunctionLocation.MonitorSource,
                         true,
                         diskText,
                         null,
                         null);
                mainMonitorHandle.AddChild(new FunctionMenuListNode(mainMonitorCut));
                // Dim
                SoftKeyFunctionMenuItem mainMonitorDim = new SoftKeyFunctionMenuItem(
                         "Dim",
                         "MonitorSectionMainDimState",
                         AssignerRegularity.Regular,
                         i,
                         0,
                         AssignerFunctionLocation.MonitorSource,
                         true,
                         diskText,
                         null,
                         null);
                mainMonitorHandle.AddChild(new FunctionMenuListNode(mainMonitorDim));
                // Both external-source branches, Ext1 and Ext2, are added for every main monitor.
                mainMonitorHandle.AddChild(NavigateAssistant(diskText, i, 1));
				mainMonitorHandle.AddChild(NavigateAssistant(diskText, i, 2));
				// Save
                if (i == AssignerRegularityHelper.Min(AssignerRegularity.Regular))
                {
                    mainMonitorHandle.AddChild(SaveComponent(diskText, i, 1));
                }
                // For example, for i=1 the last argument becomes "Main Monitor 1: InsertA".
                var insertAHandle = new SoftKeyFunctionMenuItem(
                    "Insert A",
                    "MonitorSectionMainInsertA",
                    AssignerRegularity.Regular,
                    i,
                    0,
                    AssignerFunctionLocation.MonitorSource,
                    true,
                    null,
                    null,
                    diskText + ": InsertA");
                mainMonitorHandle.AddChild(new FunctionMenuListNode(insertAHandle));
                var insertBHandle = new SoftKeyFunctionMenuItem(
                        "Insert B",
                        "MonitorSectionMainInsertB",
                        AssignerRegularity.Regular,
                        i,
                        0,
                        AssignerFunctionLocation.MonitorSource,
                        true,
                        null,
                        null,
                        diskText + ": InsertB");
                mainMonitorHandle.AddChild(new FunctionMenuListNode(insertBHandle));
                var altReturnHandle = new SoftKeyFunctionMenuItem(
                        "Alt Return",
                        "MonitorSectionAltStereoReturn",
                        AssignerRegularity.Regular,
                        i,
                        0,
                        AssignerFunctionLocation.MonitorSource,
                        true,
                        null,
                        null,
                        diskText + ": AltReturn");
                mainMonitorHandle.AddChild(new FunctionMenuListNode(altReturnHandle));
                var altInputHandle = new SoftKeyFunctionMenuItem(
                        "Alt Input",
                        "MonitorSectionAltMonitor",
                        AssignerRegularity.Regular,
                        i,
                        0,
                        AssignerFunctionLocation.MonitorSource,
                        true,
                        null,
                        null,
                        diskText + ": AltInput");
                mainMonitorHandle.AddChild(new FunctionMenuListNode(altInputHandle));
                    
                // The same minimum-number test as above, so the Ext1 Sum enable item appears only
                // alongside the Ext1 Sum branch.
                if (i == AssignerRegularityHelper.Min(AssignerRegularity.Regular))
                {
                    // Unlike the other main-monitor items, this one passes 1 rather than 0 in the
                    // fifth argument.
                    var ext1sumHandle = new SoftKeyFunctionMenuItem(
                        "Ext1 Sum",
                        "MonitorSectionExternalSumEnable",
                        AssignerRegularity.Regular,
                        i,
                        1,
                        AssignerFunctionLocation.MonitorSource,
                        true,
                        null,
                        null,
                        diskText + ": Ext1Sum");
                    mainMonitorHandle.AddChild(new FunctionMenuListNode(ext1sumHandle));
                }
                rootData.AddChild(mainMonitorHandle);
            }

            // Studio monitors follow the same pattern, using Regular2 numbers and state items Cut,
            // Dim, Talkback and Solo.
            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Regular2))
            {
                string monitorTitle = "Studio Monitor " + i;
                MenuListNode studtioMonitorHandle = RegisterTextFile(monitorTitle);
                // Cut
                SoftKeyFunctionMenuItem studioMonitorCut = new SoftKeyFunctionMenuItem(
                        "Cut",
                        "StudioMonitorCutState",
                        AssignerRegularity.Regular2,
                        i,
                        0,
                        AssignerFunctionLocation.MonitorSource,
                        true,
                        monitorTitle,
                        null,
                        null);
                studtioMonitorHandle.AddChild(
                    new FunctionMenuListNode(studioMonitorCut));

                // Dim
                SoftKeyFunctionMenuItem studioMonitorDim = new SoftKeyFunctionMenuItem(
                    "Dim",
                    "StudioMonitorDimState",
                    AssignerRegularity.Regular2,
                    i,
                    0,
                    AssignerFunctionLocation.MonitorSource,
                    true,
                    monitorTitle,
                    null,
                    null);
                studtioMonitorHandle.AddChild(
                    new FunctionMenuListNode(studioMonitorDim));

                // Talkback

                SoftKeyFunctionMenuItem studioMonitorTalkback = new SoftKeyFunctionMenuItem(
                    "Talkback",
                    "StudioMonitorTalkbackState",
                    AssignerRegularity.Regular2,
                    i,
                    0,
                    AssignerFunctionLocation.MonitorSource,
                    true,
                    monitorTitle,
                    null,
                    null);
                studtioMonitorHandle.AddChild(
                    new FunctionMenuListNode(studioMonitorTalkback));

                // Solo
                SoftKeyFunctionMenuItem studioMonitorSolo = new SoftKeyFunctionMenuItem(
                    "Solo",
                    "StudioMonitorSoloState",
                    AssignerRegularity.Regular2,
                    i,
                    0,
                    AssignerFunctionLocation.MonitorSource,
                    true,
                    monitorTitle,
                    null,
                    null);
                studtioMonitorHandle.AddChild(
                    new FunctionMenuListNode(studioMonitorSolo));

                // The Source branch is added last, after the four state items.
                studtioMonitorHandle.AddChild(SortPage(monitorTitle, i));
                rootData.AddChild(studtioMonitorHandle);
            }
        }
    }
  }
}
