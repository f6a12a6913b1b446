/*
 * Builds the Feed LFE Only switch for a pan section, off by default. A switch assigner with the
 * Feed LFE Only legends drives the FeedLfeOnly parameter. Values are stored as snapshots of the
 * section's automation section outside the control-room core family, or as Pan file storage inside
 * it. Grouping is a bool-relative master/slave grouping.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer.Common {
    /// <summary>
    /// Special mapping for Feed LFE Only with <see cref="PanSection"/>.
    /// </summary>
    internal class OutlineContext : DockingPaneQueue {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.GetBoolValueEventArgs(false);

        public OutlineContext(String name, AssignerRegularity regularity, int index, int subIndex, PanSection panSection)
            : base(panSection, PanParameter.FeedLfeOnly, defaultValue) {
            var gcf = new SwitchGenericAssignerFunction(name, regularity, index, subIndex, StandardLegends.PanFeedLfeOnlyLegends, this);

            GenericStorage storage;
            // Unlike the real-valued pan knobs, this uses plain snapshot storage rather than the
            // offset variant.
            if (!Options.Options.IsControlRoomCoreFamily) {
                storage = new SnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Pan);
            }

            this.SetFunctions(gcf, storage,
                               new BoolRelativeMasterSlaveGenericGrouping(this));
        }
    }
}
