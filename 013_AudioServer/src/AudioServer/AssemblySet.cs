/*
 * Builds the whole set of PathLive setting blocks: one per-console block that acts as the PathLive
 * system, plus optional per-channel and per-monitor-section blocks parented to it. A null provider
 * skips that kind of block entirely, so callers pass only the providers they need. AddCommand
 * hands back the blocks as a new array.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A helper class for constructing a number of similar setting blocks.
    /// </summary>
    class AssemblySet
    {
        private readonly HashSet<StreamSet> settingBlocks = new HashSet<StreamSet>();

        /// <summary>
        /// Constructor, builds all the relevant setting blocks.
        /// </summary>
        public AssemblySet(QueueScope sourceProvider = null, PathConverter monitorSectionProvider = null)
        {
            // Only this block gets true as its last argument and null as its parent; every block
            // created below receives it as parent and false.
            var pathLiveSettingBlock = new StreamSet(AssignerRegularity.PerConsole, 0, new DialogProvider(AssignerRegularity.PerConsole, 0),
                                                    new TransmissionModeSettingsHandler(AssignerRegularity.PerConsole, 0), AutoSection.PathLive, null, true);
            settingBlocks.Add(pathLiveSettingBlock);

            if (sourceProvider != null)
            {
                AssignerRegularity regularity = AssignerRegularity.PerChan;
                foreach (int regularInstance in AssignerRegularityHelper.AllRegulars(regularity))
                    settingBlocks.Add(new StreamSet(regularity, regularInstance, new DialogProvider(regularity, regularInstance),
                        new AddinSet(regularity, regularInstance, sourceProvider.SortVector(regularInstance)), AutoSection.PathLive, pathLiveSettingBlock, false));
            }
                   
            if (monitorSectionProvider != null)
            {
                AssignerRegularity regularity = AssignerRegularity.PerMonitorSection;
                foreach (int regularInstance in AssignerRegularityHelper.AllRegulars(regularity))
                    settingBlocks.Add(new StreamSet(regularity, regularInstance, new DialogProvider(regularity, regularInstance),
                                    new ToolbarManager(regularity, regularInstance, monitorSectionProvider.DisposeGroup(regularInstance)), AutoSection.PathLive, pathLiveSettingBlock, false)); 
            }
        }

        /// <summary>
        /// A fresh array on each read; its order follows HashSet enumeration and is not guaranteed
        /// to match construction order.
        /// </summary>
        public StreamSet[] AddCommand => settingBlocks.ToArray();
    }
}
