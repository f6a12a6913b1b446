/*
 * Builds a 'Monitor Functions' menu tree of soft-key function items for main and studio monitors,
 * once and on demand, and hands it out through MonitorFunctionsBranch. The property getter takes a
 * lock and calls ProcessPartition only while the cached root is null, so the tree is built on the
 * first read and the same node is returned afterwards. ProcessPartition adds one branch per main
 * monitor and one per studio monitor. Each main branch gets two external-input sub-branches from
 * LoadDeployment, and each studio branch gets a source sub-branch from RebuildAspect. Both helpers
 * split 24 inputs into four groups of six.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal sealed class ConfigSiteMemoryResolver : MenuItemAttributeMemoryResolver
    {
#region éåéå

        /// <summary>
        /// Root of the built tree. It is null until the first read of MonitorFunctionsBranch, then
        /// kept for the life of the object and never rebuilt.
        /// </summary>
        private PRIRORA.UIFramework.MenuListNode currentWindow;
        /// <summary>
        /// Private lock object guarding currentWindow, so two concurrent first reads do not both
        /// build the tree.
        /// </summary>
        private readonly object activeCancel = new object();

#endregion


#region úâî˙

        public ConfigSiteMemoryResolver() { }

#endregion


        /// <summary>
        /// 'Monitor Functions' menu branch.
        /// </summary>
        public PRIRORA.UIFramework.MenuListNode MonitorFunctionsBranch
        {
            get
            {
                // The lock is held across the check, the build and the return, so a second caller
                // waits until the whole tree is built rather than seeing the root before its
                // children are added.
                lock (activeCancel)
                {
                    if (currentWindow == null)
                        ProcessPartition();

                    return currentWindow;
                }
            }
        }

#region úJu╗»

        /// <summary>
        /// Returns the branch for external input number generatorCache (1 or 2 as called here) for
        /// the monitor numbered urlInstance. previousKeywords is the parent branch text and is
        /// prefixed to each item's last argument, for example 'Main Monitor 1: Ext2-9'.
        /// </summary>
        private PRIRORA.UIFramework.MenuListNode LoadDeployment(string previousKeywords, int urlInstance, int generatorCache)
        {
            PRIRORA.UIFramework.MenuListNode cipherUrl = DisposeBitmap("Ext" + generatorCache);

            // The first child is a single select item for the whole external input, placed ahead
            // of the grouped per-input items.
            SoftKeyFunctionMenuItem extSelectName = new SoftKeyFunctionMenuItem(
                     "External " + generatorCache,
                    "MonitorSectionMainMonitorSource.Ext" + generatorCache,
                    AssignerRegularity.REGULARITY_1,
                    urlInstance,
                    0,
                    AssignerFunctionLocation.LOC_64x64,
                    true,
                    null,
                    null,
                    previousKeywords + ": Ext" + generatorCache);

            cipherUrl.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(extSelectName));


            // Four groups of six: rank 0 gives 1-6, rank 1 gives 7-12 and rank 3 gives 19-24, so
            // inputs 1 through 24 each appear exactly once.
            for (int rank = 0; rank < 4; ++rank)
            {
                int firmwareUrl = rank * 6 + 1;
                // packModStandard is the inclusive upper bound; with firmwareUrl 7 it is 12, and
                // the group text becomes 'Ext1: 7-12' for external 1.
                int packModStandard = firmwareUrl + 5;
                PRIRORA.UIFramework.MenuListNode framework = DisposeBitmap("Ext" + generatorCache + ": " + firmwareUrl + "-" + packModStandard);

                for (int templateRelative = firmwareUrl; templateRelative <= packModStandard; ++templateRelative)
                {
                    // The function text carries the input number after a dot, for example
                    // 'MonitorSectionExternal1Select.7' for input 7 of external 1.
                    SoftKeyFunctionMenuItem extInputName = new SoftKeyFunctionMenuItem(
                         "Ext" + generatorCache + ": " + templateRelative,
                        "MonitorSectionExternal" + generatorCache + "Select." + templateRelative,
                        AssignerRegularity.REGULARITY_1,
                        urlInstance,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        null,
                        null,
                        previousKeywords + ": Ext" + generatorCache + "-" + templateRelative);

                    framework.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(extInputName));
                }

                cipherUrl.AddChild(framework);
            }

            return cipherUrl;
        }


        /// <summary>
        /// Uses the same four-by-six grouping as LoadDeployment, but for a studio monitor's
        /// sources: one 'Source' node with groups 'Source: 1-6' through 'Source: 19-24'. Unlike
        /// LoadDeployment it has no leading whole-branch item, and it passes previousKeywords
        /// unchanged as the eighth argument instead of building a per-item suffix.
        /// </summary>
        private PRIRORA.UIFramework.MenuListNode RebuildAspect(string previousKeywords, int urlInstance)
        {
            PRIRORA.UIFramework.MenuListNode editorHash = DisposeBitmap("Source");

            for (int rank = 0; rank < 4; ++rank)
            {
                int firmwareUrl = rank * 6 + 1;
                int packModStandard = firmwareUrl + 5;
                PRIRORA.UIFramework.MenuListNode framework = DisposeBitmap("Source: " + firmwareUrl + "-" + packModStandard);

                for (int relative = firmwareUrl; relative <= packModStandard; ++relative)
                {
                    // Items use REGULARITY_64x64 and the eight-argument constructor, which matches
                    // the studio monitor items built in ProcessPartition.
                    SoftKeyFunctionMenuItem sourceSelect = new SoftKeyFunctionMenuItem(
                        "Source: " + relative,
                        "StudioMonitorMonitorSourceSelect." + relative,
                        AssignerRegularity.REGULARITY_64x64,
                        urlInstance,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        previousKeywords);

                    framework.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(sourceSelect));
                }

                editorHash.AddChild(framework);
            }

            return editorHash;
        }

#endregion

        /// <summary>
        /// Called only from the getter while the lock is held. The inner null check repeats the
        /// getter's test, so a second call cannot add a second set of branches.
        /// </summary>
        private void ProcessPartition()
        {
            if (currentWindow == null)
            {
                // structureUrl holds the current monitor's branch text. Both loops reuse it as the
                // node text and as the parent text passed to each item.
                string structureUrl;

                // The root is assigned before its children are added. Readers still see only the
                // finished tree because the getter holds the lock until this method returns.
                currentWindow = DisposeBitmap("Monitor Functions");

                // Adds one 'Main Monitor N' branch for each value AllRegulars yields for
                // REGULARITY_1. That value is also passed to each item and helper as the monitor
                // number.
                foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.REGULARITY_1))
                {
                    structureUrl = "Main Monitor " + regular;

                    PRIRORA.UIFramework.MenuListNode fHost = DisposeBitmap(structureUrl);


                    SoftKeyFunctionMenuItem cut = new SoftKeyFunctionMenuItem(
                        "Cut",
                        "MonitorSectionMainCutState",
                        AssignerRegularity.REGULARITY_1,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        structureUrl);


                    fHost.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(cut));


                    SoftKeyFunctionMenuItem dim = new SoftKeyFunctionMenuItem(
                        "Dim",
                        "MonitorSectionMainDimState",
                        AssignerRegularity.REGULARITY_1,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        structureUrl);


                    fHost.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(dim));


                    
                    // Two external-input branches, Ext1 then Ext2, sit between Dim and Insert A.
                    // With Cut, Dim and the four items below, each main monitor branch has eight
                    // children in this order.
                    fHost.AddChild(LoadDeployment(structureUrl, regular, 1));

                    fHost.AddChild(LoadDeployment(structureUrl, regular, 2));


                    // From here on, the main monitor items use the ten-argument form with a suffix
                    // such as 'Main Monitor 1: InsertA', while Cut and Dim above pass only
                    // structureUrl.
                    SoftKeyFunctionMenuItem insertA = new SoftKeyFunctionMenuItem(
                        "Insert A",
                        "MonitorSectionMainInsertA",
                        AssignerRegularity.REGULARITY_1,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        null,
                        null,
                        structureUrl + ": InsertA");


                    fHost.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(insertA));


                    SoftKeyFunctionMenuItem insertB = new SoftKeyFunctionMenuItem(
                        "Insert B",
                        "MonitorSectionMainInsertB",
                        AssignerRegularity.REGULARITY_1,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        null,
                        null,
                        structureUrl + ": InsertB");


                    fHost.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(insertB));


                    SoftKeyFunctionMenuItem returnAlt = new SoftKeyFunctionMenuItem(
                        "Alt Return",
                        "MonitorSectionAltStereoReturn",
                        AssignerRegularity.REGULARITY_1,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        null,
                        null,
                        structureUrl + ": AltReturn");


                    fHost.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(returnAlt));


                    SoftKeyFunctionMenuItem monitorAlt = new SoftKeyFunctionMenuItem(
                        "Alt Input",
                        "MonitorSectionAltMonitor",
                        AssignerRegularity.REGULARITY_1,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        null,
                        null,
                        structureUrl + ": AltInput");


                    fHost.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(monitorAlt));


                    // Each branch is attached to the root only after all of its children have been
                    // added.
                    currentWindow.AddChild(fHost);
                }


                // Adds one 'Studio Monitor N' branch for each value AllRegulars yields for
                // REGULARITY_64x64. Each branch gets five children: Cut, Dim, Talkback, Solo and a
                // Source sub-branch.
                foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.REGULARITY_64x64))
                {
                    structureUrl = "Studio Monitor " + regular;

                    PRIRORA.UIFramework.MenuListNode editorHash = DisposeBitmap(structureUrl);

                    SoftKeyFunctionMenuItem cut = new SoftKeyFunctionMenuItem(
                        "Cut",
                        "StudioMonitorCutState",
                        AssignerRegularity.REGULARITY_64x64,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        structureUrl);

                    editorHash.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(cut));

                    SoftKeyFunctionMenuItem dim = new SoftKeyFunctionMenuItem(
                        "Dim",
                        "StudioMonitorDimState",
                        AssignerRegularity.REGULARITY_64x64,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        structureUrl);

                    editorHash.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(dim));

                    SoftKeyFunctionMenuItem talkback = new SoftKeyFunctionMenuItem(
                        "Talkback",
                        "StudioMonitorTalkbackState",
                        AssignerRegularity.REGULARITY_64x64,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        structureUrl);

                    editorHash.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(talkback));

                    SoftKeyFunctionMenuItem solo = new SoftKeyFunctionMenuItem(
                        "Solo",
                        "StudioMonitorSoloState",
                        AssignerRegularity.REGULARITY_64x64,
                        regular,
                        0,
                        AssignerFunctionLocation.LOC_64x64,
                        true,
                        structureUrl);

                    editorHash.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(solo));

                    // The source branch receives this studio monitor's text and number, so its
                    // items carry the same parent text as Cut through Solo.
                    editorHash.AddChild(RebuildAspect(structureUrl, regular));

                    currentWindow.AddChild(editorHash);
                }
            }
        }
    }
}
