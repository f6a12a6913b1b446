/*
 * An on/off switch for the section's FeedLfeOnly parameter starts off and uses the feed-LFE-only
 * legends. It is grouped through a boolean relative master-slave grouping.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class ToolbarTable : AssemblyScope
    {
        private static readonly BoolValueEventArgs Initial = BoolValueEventArgs.GetBoolValueEventArgs(false);

        public ToolbarTable(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection)
            : base(panSection, PanParameter.FeedLfeOnly, Initial)
        {
            var onOff = new SwitchGenericAssignerFunction(name, regularity, primaryIndex, secondaryIndex, PanFeedLfeOnlyLegends, this);
            // Outside the control-room core family, this uses plain snapshot storage rather than
            // the offset snapshot storage used by the real-valued pan controls.
            GenericStorage genericStorage = Options.Options.IsControlRoomCoreFamily ? (GenericStorage)new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.GlobalNonOrientation) : new SnapshotStorageGenericStorage(this, panSection.AutoSection);

            // A boolean relative grouping is used because this value is a bool, not a real number.
            GenericGrouping genericGrouping = new BoolRelativeMasterSlaveGenericGrouping(this);

            this.SetFunctions(onOff, genericStorage, genericGrouping);
        }
    }
}
